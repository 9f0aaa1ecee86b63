/*
 * Wraps a `ContactService` from the Avaya client SDK and shares one lazily created manager. It
 * keeps static lists of directory contacts and search results, and turns SDK callbacks into plain
 * .NET events. `SetContactServiceInstance` must run before any instance method touches the
 * service, and `RegisterForContactServiceEvents` creates the retrieval watcher that `GetContacts`
 * hands to the service. When retrieval finishes, the snapshot fills `ContactList`, and later
 * incremental changes are applied to it under a lock. Searches reuse one `SearchContactsWatcher`,
 * fill `ContactSearchList` and start presence on the results. Add, update and delete write only
 * fields whose write capability is allowed, then report through `UpdateContactUIEvent` or the
 * logger.
 */
using Avaya.ClientServices;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

namespace AuraPlugin.Shared.Classes
{
    /// <summary>
    /// The lists, selected contact, service and search watcher are static, so every instance of
    /// this class reads and writes the same data.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class ContactManager
    {
        /// <summary>
        /// Filled lazily by `GetInstance`; being public and writable, other code can also replace
        /// or clear it.
        /// </summary>
        public static ContactManager ContactManagerInstance;// instance for other classes to use the contact manager


        /// <summary>
        /// Set only by `RegisterForContactServiceEvents`, which first detaches the handlers of any
        /// earlier watcher before creating a new one.
        /// </summary>
        public ContactRetrievalWatcher ContactRetrievalWatcherInstance;
        /// <summary>
        /// Static and null until `SetContactServiceInstance` is called, so any instance method that
        /// reaches the service before then throws a `NullReferenceException`.
        /// </summary>
        static ContactService ContactServiceInstance;          //The ContactService object created by the application.

        /// <summary>
        /// Replaced wholesale when a retrieval finishes, then kept current by collection-change
        /// callbacks; the presence and change-listening loops walk whatever it holds at call time.
        /// </summary>
        public static List<Contact> ContactList = new List<Contact>();
        /// <summary>
        /// Replaced by each finished search; the search presence methods operate on it.
        /// </summary>
        public static List<Contact> ContactSearchList = new List<Contact>();
        /// <summary>
        /// Created on the first search and reused for every later one.
        /// </summary>
        public static SearchContactsWatcher searchContactsWatcher;

        /// <summary>
        /// Target of `UpdateContact` and `DeleteContact`; it is set by other code.
        /// </summary>
        public static Contact SelectedContact;
        /// <summary>
        /// Starts at `DateTime.MinValue`, so the first throttled fetch always goes through.
        /// </summary>
        private static DateTime LastFetchedAt;
        /// <summary>
        /// Minimum gap, in seconds, between fetches made through `GetContactThrottle`.
        /// </summary>
        public static double ThrottleTimeForGetContacts = 5;

        // Contact events

        // Event to notify when the contact service becomes available.
        public event EventHandler ContactServiceAvailableEvent;
        /// <summary>
        /// Raised by `ContactServicesCapabilitiesChanged` with this manager as sender.
        /// </summary>
        public event EventHandler ContactServicesCapabilitiesChangedEvent;

        // Event to notify when contact is retreived from Avaya Services.
        public event EventHandler GetContactDoneEvent;

        // Event to notify on Updating Contact UI.
        public event EventHandler UpdateContactUIEvent;

        // Event to notify contact search is completed.
        public event EventHandler SearchContactDoneEvent;

        // Event to notify contact search has failed.
        public event EventHandler SearchContactFailedEvent;

        // Event to notify contact info is updated
        public event EventHandler<ContactChangedEventArgs> OnContactChangedEvent;
        /// <summary>
        /// Re-raised after `ContactList` has been updated, with the watcher kept as the sender.
        /// </summary>
        public event EventHandler<DataCollectionChangedEventArgs<Avaya.ClientServices.Contact>> OnContactsCollectionChanged;


        /**
       * Function to get contact manager instance to use
       * @return    : contact manager instance
       */
        public static ContactManager GetInstance()
        {
            // Lazy creation with no locking: the first caller creates the instance, and later
            // calls return that same one.
            if (ContactManagerInstance == null)
            {
                ContactManagerInstance = new ContactManager();
            }
            return ContactManagerInstance;
        }

        /**
        * Function to set contact service
        * @return    : void
        */
        public static void SetContactServiceInstance(ContactService contactServiceInstance)
        {
            // Static, so it sets the service for every manager; call it before registering events
            // or fetching.
            ContactServiceInstance = contactServiceInstance;
        }

        /**
         * Function to get Contacts
         * @return    : void
         */
        public void GetContacts()
        {
            // Results arrive asynchronously on the watcher's events, not as a return value.
            ContactServiceInstance.GetContacts(ContactRetrievalWatcherInstance, ContactSourceType.AllDirectories);
        }

        /**
         * Function to get Contacts, at most once per throttle interval
         * @return    : void
         */
        public void GetContactThrottle()
        {
            // Strict comparison with the default of 5: a call 3 seconds after the last fetch gives
            // 3 > 5, false, and is skipped; a call at 6 seconds fetches. Exactly 5 seconds is
            // still skipped.
            if ((DateTime.Now - LastFetchedAt).TotalSeconds > ThrottleTimeForGetContacts)
            {
                // The timestamp is taken before the fetch, so a fetch that fails or runs slowly
                // still starts the interval.
                LastFetchedAt = DateTime.Now;
                GetContacts();
            }
        }

        /**
        * Function to add Contact Event
        * @return    : void
        */
        public void AddContactRetrievalWatcherEvents()
        {
            // The collection-changed handler is not attached here; `ContactDataRetrievalDone`
            // attaches it once the first snapshot exists.
            ContactRetrievalWatcherInstance.DataRetrievalDone += ContactDataRetrievalDone;
            ContactRetrievalWatcherInstance.DataRetrievalError += ContactDataRetrievalError;
            ContactRetrievalWatcherInstance.DataRetrievalProgress += ContactDataRetrievalProgress;
        }

        /**
        * Function to RemoveContact Event handler
        * @return    : void
        */
        public void RemoveContactRetrievalWatcherEvents()
        {
            // Also detaches collection-changed; removing a handler that was never added does
            // nothing in C#, so this is safe to call at any stage.
            ContactRetrievalWatcherInstance.DataRetrievalDone -= ContactDataRetrievalDone;
            ContactRetrievalWatcherInstance.DataRetrievalError -= ContactDataRetrievalError;
            ContactRetrievalWatcherInstance.DataRetrievalProgress -= ContactDataRetrievalProgress;
            ContactRetrievalWatcherInstance.DataRetrievalCollectionChanged -= ContactDataRetrievalCollectionChanged;
        }

        /**
        * Event handler invoked when there is any change in the Contact data retrieval operation
        * @return    : void
        */
        private void ContactDataRetrievalProgress(object sender, DataRetrievalEventArgs<Avaya.ClientServices.Contact> e)
        {
            // Contact Retrieval in progress
            SharedFactoryObject.logger.LogError("Contact Retrieval in progress");
        }

        /**
        * Event handler invoked when Contact Error
        * @return    : void
        */
        private void ContactDataRetrievalError(object sender, ContactErrorEventArgs e)
        {
            SharedFactoryObject.logger.LogError("Contact Retrieval Error");
        }

        /**
        * Event handler invoked when Contact Data retrieval done
        * @return    : void
        */
        private void ContactDataRetrievalDone(object sender, EventArgs e)
        {

            // The snapshot replaces the whole list, so contacts held in the old list no longer get
            // collection-change updates applied to them.
            ContactList = (sender as ContactRetrievalWatcher).GetSnapshot();
            SharedFactoryObject.logger.LogInfo(string.Format("ContactDataRetrievalDone. Have found {0} contacts", ContactList.Count));
            // Removing before adding keeps exactly one subscription even when retrieval-done fires
            // more than once.
            ContactRetrievalWatcherInstance.DataRetrievalCollectionChanged -= ContactDataRetrievalCollectionChanged;
            ContactRetrievalWatcherInstance.DataRetrievalCollectionChanged += ContactDataRetrievalCollectionChanged;
            // Raised after `ContactList` holds the snapshot, so subscribers can read it right
            // away.
            GetContactDoneEvent?.Invoke(this, EventArgs.Empty);
        }

        /**
        * Event handler invoked when Contact Data retrieval collection changes
        * @return    : void
        */
        private void ContactDataRetrievalCollectionChanged(object sender, DataCollectionChangedEventArgs<Avaya.ClientServices.Contact> e)
        {
            // Contacts are matched by `UniqueAddressForMatching`, not by reference; the ids are
            // collected before the lock is taken.
            string[] ids = e.ChangedItems.Select(c => c.UniqueAddressForMatching).ToArray();
            // Locks on this instance so that concurrent collection-change callbacks apply their
            // edits to `ContactList` one at a time.
            lock (this)
            {
                switch (e.ChangeType)
                {
                    case DataCollectionChangeType.Added:
                        ContactList.AddRange(e.ChangedItems);
                        break;
                    // Removes every entry whose address matches, including duplicates.
                    case DataCollectionChangeType.Deleted:
                        ContactList.RemoveAll(c => ids.Contains(c.UniqueAddressForMatching));
                        break;
                    // Example: the list holds [A, B] and B' arrives with B's address; `RemoveAll`
                    // leaves [A], then `AddRange` gives [A, B'].
                    case DataCollectionChangeType.Changed:
                        ContactList.RemoveAll(c => ids.Contains(c.UniqueAddressForMatching));
                        ContactList.AddRange(e.ChangedItems);
                        break;
                    // Empties the list in place instead of replacing it.
                    case DataCollectionChangeType.Cleared:
                        ContactList.Clear();
                        break;
                    // Other change types leave the list unchanged, but the event below is still
                    // raised.
                    default:
                        break;
                }
            }

            // Raised outside the lock, so handlers run without holding it.
            OnContactsCollectionChanged?.Invoke(sender, e);
        }

        /**
        * Function to start ContactChanged eventhandler on all contacts
        * @return    : void
        */
        public void StartListeningContactChange()
        {
            // Subscribes only contacts present right now; contacts added later need another call,
            // and calling twice subscribes twice because nothing is removed first.
            foreach (var contact in ContactList)
            {
                contact.ContactChanged += Contact_ContactChanged;
            }
            SharedFactoryObject.logger.LogInfo($"Started listening ContactChanged event on {ContactList.Count} contacts.");
        }

        /**
        * Function to stop ContactChanged eventhandler on all contacts
        * @return    : void
        */
        public void StopListeningContactChange()
        {
            // Unsubscribes only contacts still in the list; contacts dropped by a snapshot or a
            // deletion keep their handler.
            foreach (var contact in ContactList)
            {
                contact.ContactChanged -= Contact_ContactChanged;
            }
            SharedFactoryObject.logger.LogInfo($"Stopped listening ContactChanged event on {ContactList.Count} contacts.");
        }

        /**
        * Contact eventhandler invoked when contact has changed
        * @return    : void
        */
        private void Contact_ContactChanged(object sender, ContactChangedEventArgs e)
        {
            SharedFactoryObject.logger.LogInfo($"Contact Event - 'ContactChanged'");
            // Forwards with the changed contact as sender rather than this manager.
            OnContactChangedEvent?.Invoke(sender, e);
        }

        /**
        * Add ContactService EventHandler
        * Create the contact retrieval watcher
        * @return    : void
        */
        public void RegisterForContactServiceEvents()
        {
            // Needs `ContactServiceInstance` set; calling this twice adds these service handlers
            // twice.
            ContactServiceInstance.ContactServiceAvailable += ContactServiceAvailable;
            ContactServiceInstance.ContactLoadingComplete += ContactLoadingComplete;
            ContactServiceInstance.ContactServicesCapabilitiesChanged += ContactServicesCapabilitiesChanged;

            // The old watcher's handlers are detached first, so a watcher that is still running no
            // longer feeds this manager.
            if (ContactRetrievalWatcherInstance != null)
            {
                RemoveContactRetrievalWatcherEvents();
                ContactRetrievalWatcherInstance = null;
            }
            // A fresh watcher means a `GetContacts` call made before this point passed whatever
            // watcher existed then.
            ContactRetrievalWatcherInstance = new ContactRetrievalWatcher();
            AddContactRetrievalWatcherEvents();
        }

        /**
       * Remove ContactService EventHandler
       * @return    : void
       */
        public void UnregisterFromContactServiceEvents()
        {
            // Only the service handlers are removed; the retrieval watcher and its handlers stay
            // in place.
            ContactServiceInstance.ContactServiceAvailable -= ContactServiceAvailable;
            ContactServiceInstance.ContactLoadingComplete -= ContactLoadingComplete;
            ContactServiceInstance.ContactServicesCapabilitiesChanged -= ContactServicesCapabilitiesChanged;
        }

        /**
         * Notify that the ContactService is available
         * @return    : void
         */
        public void ContactServiceAvailable(object sender, EventArgs e)
        {
            // Re-raised with this manager as sender, so subscribers do not see the SDK object.
            ContactServiceAvailableEvent?.Invoke(this, EventArgs.Empty);
        }

        /**
         * Notify that the ContactService capabilities have changed
         * @return    : void
         */
        public void ContactServicesCapabilitiesChanged(object sender, EventArgs e)
        {
            ContactServicesCapabilitiesChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /**
        * Event handler invoked when contact loading is complete
        * @return    : void
        */
        public static void ContactLoadingComplete(object sender, EventArgs e)
        {
        }

        /**
         * Function to Add Contact on this number
         * @return    : void
         */
        public void AddContact(string firstname, string lastname, string number, string email)
        {
            //Check Add Contact capability here.
            if (!ContactServiceInstance.AddContactCapability.Allowed)
            {
                // Without the capability, the method returns before any contact is created or
                // sent.
                Console.Write("Add contact capability denied.");
                return;
            }

            ///Create a new contact using parameter.
            EditableContact contact = ContactServiceInstance.CreateEditableContact();
            // A null editable contact stops the operation before any field is set.
            if (contact == null)
            {
                Console.Write("Contact can not be properly created. Operation rejected.");
                return;
            }

            //Set contact first name and last name
            if (contact.FirstName.WriteCapability.Allowed)
            {
                // Each field is set only when its write capability allows it; otherwise it is
                // silently left empty.
                contact.FirstName.Value = firstname;
            }

            if (contact.LastName.WriteCapability.Allowed)
            {
                contact.LastName.Value = lastname;
            }

            //Set contact email address
            if (contact.EmailAddresses.WriteCapability.Allowed)
            {
                // The email is added as a Work address with an empty label.
                EditableContactEmailAddressField emailField = new EditableContactEmailAddressField();
                emailField.Address = email;
                emailField.Type = ContactEmailAddressType.Work;
                emailField.Label = "";
                contact.EmailAddresses.Values.Add(emailField);
            }

            //Set contact number
            if (contact.PhoneNumbers.WriteCapability.Allowed)
            {
                // The phone number is added as the default Work number.
                EditableContactPhoneField phoneField = new EditableContactPhoneField();
                phoneField.IsDefault = true;
                phoneField.Type = ContactPhoneNumberType.Work;
                phoneField.PhoneNumber = number;
                contact.PhoneNumbers.Values.Add(phoneField);
            }

            //Call ContactService to add the contact
            ContactServiceInstance.AddContact(contact,
                addContactEventArgs =>
                {
                    // The callback runs when the service responds; success is judged by
                    // `NewContact` being non-null, and on failure the SDK error is logged.
                    if (addContactEventArgs.NewContact != null)
                    {
                        //notify the UI to refresh contact list
                        UpdateContactUIEvent?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        SharedFactoryObject.logger.LogError($"Add Contact failed :{addContactEventArgs.Error.ToString()}");
                    }
                });
        }

        /// Edit Contact capability
        public void UpdateContact(string firstname, string lastname, string number, string email)
        {
            // Three nested checks must pass, in order: a contact is selected, its update
            // capability is allowed, and an editable copy can be made.
            if (SelectedContact != null)
            {
                if (SelectedContact.UpdateContactCapability.Allowed)
                {
                    Console.Write("Sending request to update contact");
                    // Edits go to an editable copy, and the service applies them through
                    // `UpdateContact` below.
                    EditableContact contact =
                        ContactServiceInstance.CreateEditableContactFromContact(SelectedContact);

                    if (contact != null)
                    {
                        if (contact.FirstName.WriteCapability.Allowed)
                        {
                            contact.FirstName.Value = firstname;
                        }

                        if (contact.LastName.WriteCapability.Allowed)
                        {
                            contact.LastName.Value = lastname;
                        }

                        if (contact.EmailAddresses.WriteCapability.Allowed)
                        {
                            // Only the first Work email is considered; if none exists, the new
                            // address is not added.
                            foreach (ContactEmailAddressField field in contact.EmailAddresses.Values)
                            {
                                if (field.Type == ContactEmailAddressType.Work)
                                {
                                    if (!field.Address.Equals(email))
                                    {
                                        // Swaps the old entry for a new Work entry carrying the
                                        // new address.
                                        contact.EmailAddresses.Values.Remove(field as EditableContactEmailAddressField);
                                        EditableContactEmailAddressField emailField = new EditableContactEmailAddressField();
                                        emailField.Address = email;
                                        emailField.Type = ContactEmailAddressType.Work;
                                        contact.EmailAddresses.Values.Add(emailField);
                                    }
                                    // The loop ends right after `Values` is changed, so the
                                    // enumeration never continues over a modified collection.
                                    break;
                                }
                            }
                        }

                        if (contact.PhoneNumbers.WriteCapability.Allowed)
                        {
                            // The loop variable's type casts each phone entry to
                            // `EditableContactPhoneField`. As with email, only the first Work
                            // number is replaced, and a contact without one gets no number added.
                            foreach (EditableContactPhoneField field in contact.PhoneNumbers.Values)
                            {
                                if (field.Type == ContactPhoneNumberType.Work)
                                {
                                    if (!field.PhoneNumber.Equals(number))
                                    {
                                        contact.PhoneNumbers.Values.Remove(field);
                                        EditableContactPhoneField phoneField = new EditableContactPhoneField();
                                        phoneField.IsDefault = true;
                                        phoneField.Type = ContactPhoneNumberType.Work;
                                        phoneField.PhoneNumber = number;
                                        contact.PhoneNumbers.Values.Add(phoneField);
                                    }

                                    break;
                                }
                            }
                        }
                        // Asynchronous; success is judged by `UpdatedContact` being non-null.
                        ContactServiceInstance.UpdateContact(
                           contact,
                           updateContactEventArgs =>
                            {
                                if (updateContactEventArgs.UpdatedContact != null)
                                {
                                    // notify the UI to refresh contact list
                                    UpdateContactUIEvent?.Invoke(this, EventArgs.Empty);
                                }
                                else
                                {
                                   SharedFactoryObject.logger.LogError($"Update contact failed :{updateContactEventArgs.Error.ToString()}");
                                }
                            });
                    }

                    else
                    {
                        // The UI event is raised here even though nothing was updated.
                        SharedFactoryObject.logger.LogError($"Can't edit contact. Cannot create editable contact.");
                        // notify the UI to refresh contact list
                        UpdateContactUIEvent?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    SharedFactoryObject.logger.LogWarning($"Can't edit contact . Capability not allowed.");
                }
            }
            else
            {
                SharedFactoryObject.logger.LogWarning($"Can't update contact, got it as NULL");
            }
        }


        /// Delete Contact Capability
        public void DeleteContact()
        {
            // `SelectedContact` is passed without a null check; a null `Error` in the callback is
            // treated as success.
            ContactServiceInstance.DeleteContact(SelectedContact,
                contactErrorEventArgs =>
                    {
                        if (contactErrorEventArgs.Error == null)
                        {
                            // notify the UI to refresh contact list
                            UpdateContactUIEvent?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            SharedFactoryObject.logger.LogError($"Delete contact failed :{contactErrorEventArgs.Error.ToString()}");
                        }
                    });
        }

        /// Starts monitoring the presence for all contacts.
        public void StartContactPresence()
        {
            // Each contact gets the presence handler and a presence start that automatically
            // allows access.
            foreach (var contact in ContactList)
            {
                contact.PresenceChanged += OnContactPresenceChanged;
                contact.StartPresence(AccessControlBehavior.AutomaticallyAllow,
                   error =>
                   {
                       // This callback runs when the start attempt reports back; it logs the
                       // contact's matching address.
                       SharedFactoryObject.logger.LogInfo("Contact presense changed - $" + contact.UniqueAddressForMatching);
                   });
            }
        }

        /// Presence change event handler for StartContactPresence Function. Invoked whenever contact changes his/her presence state.
        private void OnContactPresenceChanged(object sender, ContactPresenceChangedEventArgs e)
        {
            // A contact that is not a buddy has presence stopped, and its handler is detached only
            // once the stop completes. `IsBuddy.Value` is cast to `bool`, so it must hold a value
            // here.
            var contactInfo = e.ContactInfo;
            bool? value = contactInfo.IsBuddy.Value;
            if (!(bool)value)
            {
                contactInfo.StopPresence(
                arg =>
                {
                    contactInfo.PresenceChanged -= OnContactPresenceChanged;
                });
            }

            // Raised on every presence change, buddy or not, reusing the retrieval-done event as a
            // refresh signal.
            GetContactDoneEvent?.Invoke(this, EventArgs.Empty);
        }

        /// Stops monitoring the presence of all contacts.
        public void StopContactPresence()
        {
            // Stop results are ignored by the empty callback.
            foreach (var contact in ContactList)
            {
                contact.PresenceChanged -= OnContactPresenceChanged;
                contact.StopPresence(
                   error =>
                   {
                     
                   });
            }
        }

        // Searching Contact

        public void SearchContactWithSearchString(string searchString)
        {
            // Fixed limits passed straight to `SearchContacts`.
            uint MaxResults = 300;
            uint ContinueFindAfterCount = 50;
            SearchScopeType searchScope = SearchScopeType.Enterprise;
            SearchSourceType searchSource = SearchSourceType.AllDirectories;

            // Created once and shared by every later search.
            if (searchContactsWatcher == null)
            {
                searchContactsWatcher = new SearchContactsWatcher();
            }
            // Removing before adding leaves exactly one subscription per event, including after
            // the error handler detached them.
            RemoveSearchContactsWatcherEvents();
            AddSearchContactsWatcherEvents();

            // The search is asynchronous; results come back through the watcher handlers attached
            // above.
            ContactServiceInstance.SearchContacts(
            searchContactsWatcher,
            searchString,
            searchScope,
            searchSource,
            MaxResults,
            ContinueFindAfterCount);
        }

        /// Stops the in-progress search
        public void StopSearchContact()
        {
            // Cancels the shared watcher but leaves its handlers attached.
            if (searchContactsWatcher != null)
            {
                searchContactsWatcher.Cancel();
            }
        }

        /// Add event handler for search watcher dataretrieval event
        public void AddSearchContactsWatcherEvents()
        {
            //Add event handler for search watcher dataretrieval event
            searchContactsWatcher.DataRetrievalCollectionChanged += this.WatcherDataRetrievalCollectionChanged;
            // Attached by `SearchContactWithSearchString`; calling this directly again would
            // subscribe twice.
            searchContactsWatcher.DataRetrievalDone += this.WatcherDataRetrievalDone;
            searchContactsWatcher.DataRetrievalError += this.WatcherDataRetrievalError;
            searchContactsWatcher.DataRetrievalProgress += this.WatcherDataRetrievalProgress;
        }

        /// Remove event handler for search watcher dataretrieval event
        public void RemoveSearchContactsWatcherEvents()
        {
            // Also called by the error handler, so a failed search stops reporting to this manager
            // until the next search reattaches.
            searchContactsWatcher.DataRetrievalCollectionChanged -= this.WatcherDataRetrievalCollectionChanged;
            searchContactsWatcher.DataRetrievalDone -= this.WatcherDataRetrievalDone;
            searchContactsWatcher.DataRetrievalError -= this.WatcherDataRetrievalError;
            searchContactsWatcher.DataRetrievalProgress -= this.WatcherDataRetrievalProgress;
        }

        /// Handles the Contact retrieval change event.
        public void WatcherDataRetrievalCollectionChanged(Object sender, EventArgs e)
        {

        }

        /// Event handler for Contact retrieval done event.
        public void WatcherDataRetrievalDone(object sender, EventArgs e)
        {
            // The list is replaced first and presence started next, so subscribers to
            // `SearchContactDoneEvent` see the new results with presence already requested.
            ContactSearchList = (sender as SearchContactsWatcher).GetSnapshot();
            StartContactSearchPresence();
            SearchContactDoneEvent?.Invoke(this, EventArgs.Empty);
        }

        /// Error event handler for Contact retrieval error event.
        public void WatcherDataRetrievalError(object sender, DirectorySearchFailureEventArgs e)
        {
            // The failure is logged and announced, then the handlers are detached;
            // `ContactSearchList` keeps the previous results.
            SharedFactoryObject.logger.LogError("Contact search failed : " + e.Error.ToString());
            SearchContactFailedEvent?.Invoke(this, EventArgs.Empty);
            RemoveSearchContactsWatcherEvents();
        }

        /// Handles the Contact retrieval progress event.
        public void WatcherDataRetrievalProgress(object sender, DataRetrievalEventArgs<Avaya.ClientServices.Contact> e)
        {

        }

        /// Starts monitoring the presence for all searched contacts.
        public void StartContactSearchPresence()
        {
            // Removing before adding avoids stacking handlers on a contact that appears in several
            // searches.
            foreach (var contact in ContactSearchList)
            {
                contact.PresenceChanged -= OnContactSearchPresenceChanged;
                contact.PresenceChanged += OnContactSearchPresenceChanged;
                contact.StartPresence(AccessControlBehavior.AutomaticallyAllow,
                   presenceFailureEventArgs =>
                   {
                   });
            }
        }

        /// Presence change event handler for StartContactSearchPresence Function. Invoked whenever contact changes his/her presence state.
        private void OnContactSearchPresenceChanged(object sender, ContactPresenceChangedEventArgs e)
        {
            // As for directory contacts, a non-buddy search result has presence stopped and its
            // handler removed once the stop completes; the value is cast to `bool` here too.
            var contactInfo = e.ContactInfo;
            bool? value = contactInfo.IsBuddy.Value;
            if (!(bool)value)
            {

                contactInfo.StopPresence(
                arg =>
                {
                    contactInfo.PresenceChanged -= OnContactSearchPresenceChanged;
                });
            }
        }

        /// Stops monitoring the presence of all searched contacts.
        public void StopContactSearchPresence()
        {
            // With an empty list the loop would do nothing anyway; the check only skips it.
            if (ContactSearchList.Count > 0)
            {
                foreach (var contact in ContactSearchList)
                {
                    contact.PresenceChanged -= OnContactSearchPresenceChanged;
                    contact.StopPresence(
                       presenceFailureEventArgs =>
                       {
                       });
                }
            }
        }
    }
}

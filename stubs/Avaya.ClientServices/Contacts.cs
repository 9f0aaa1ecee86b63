// Stand-in for the Avaya Client SDK and the Aura servers behind it: the contact service. The PPM server's
// contacts are those of server.json (see Server.cs), loaded when the user registers and again when the
// file changes while the user is registered; contacts added, updated or deleted through the service change
// that list until then.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Avaya.ClientServices
{
    public class ContactField<T>
    {
        internal ContactField(T value, bool writable)
        {
            Value = value;
            WriteCapability = writable ? Capability.Allow() : Capability.NotSupported();
        }

        public T Value { get; set; }
        public Capability WriteCapability { get; }
    }

    public class ContactFieldList<T>
    {
        internal ContactFieldList(IEnumerable<T> values, bool writable)
        {
            Values = values.ToList();
            WriteCapability = writable ? Capability.Allow() : Capability.NotSupported();
        }

        public List<T> Values { get; }
        public Capability WriteCapability { get; }
    }

    public class ContactPhoneField
    {
        public string PhoneNumber { get; set; }
        public bool IsDefault { get; set; }
        public ContactPhoneNumberType Type { get; set; }
        public string Category => Type.ToString().ToLowerInvariant();
    }

    public class EditableContactPhoneField : ContactPhoneField
    {
    }

    public class ContactEmailAddressField
    {
        public string Address { get; set; }
        public string Label { get; set; }
        public ContactEmailAddressType Type { get; set; }
    }

    public class EditableContactEmailAddressField : ContactEmailAddressField
    {
    }

    public class ContactChangedEventArgs : EventArgs
    {
    }

    public class ContactPresenceChangedEventArgs : EventArgs
    {
        public Contact ContactInfo { get; internal set; }
    }

    public class ContactErrorEventArgs : EventArgs
    {
        internal ContactErrorEventArgs(ContactError? error)
        {
            Error = error;
        }

        public ContactError? Error { get; }
    }

    public class DirectorySearchFailureEventArgs : EventArgs
    {
        public ContactError? Error { get; internal set; }
    }

    public class AddContactEventArgs : EventArgs
    {
        internal AddContactEventArgs(Contact newContact, ContactError? error)
        {
            NewContact = newContact;
            Error = error;
        }

        public Contact NewContact { get; }
        public ContactError? Error { get; }
    }

    public class UpdateContactEventArgs : EventArgs
    {
        internal UpdateContactEventArgs(Contact updatedContact, ContactError? error)
        {
            UpdatedContact = updatedContact;
            Error = error;
        }

        public Contact UpdatedContact { get; }
        public ContactError? Error { get; }
    }

    public class Contact
    {
        internal Contact(ContactData data)
        {
            FirstName = Text(data.FirstName);
            MiddleName = Text(data.MiddleName);
            LastName = Text(data.LastName);
            DisplayName = Text(string.IsNullOrWhiteSpace(data.DisplayName)
                ? $"{data.FirstName} {data.LastName}".Trim()
                : data.DisplayName);
            PhoneNumbers = new ContactFieldList<ContactPhoneField>(
                (data.Phones ?? new List<string>()).Where(p => !string.IsNullOrWhiteSpace(p)).Select((p, i) =>
                    new ContactPhoneField { PhoneNumber = p.Trim(), IsDefault = i == 0, Type = ContactPhoneNumberType.Work }), false);
            EmailAddresses = new ContactFieldList<ContactEmailAddressField>(
                (data.Emails ?? new List<string>()).Where(e => !string.IsNullOrWhiteSpace(e)).Select(e =>
                    new ContactEmailAddressField { Address = e.Trim(), Label = string.Empty, Type = ContactEmailAddressType.Work }), false);
            Title = Text(data.Title);
            Manager = Text(data.Manager);
            Department = Text(data.Department);
            Company = Text(data.Company);
            Location = Text(data.Location);
            StreetAddress = Text(data.StreetAddress);
            City = Text(data.City);
            State = Text(data.State);
            Country = Text(data.Country);
            PostalCode = Text(data.PostalCode);
            Notes = Text(data.Notes);
            IsFavorite = new ContactField<bool>(data.IsFavorite, false);
            IsVip = new ContactField<bool>(data.IsVip, false);
        }

        public event EventHandler<ContactChangedEventArgs> ContactChanged;
        // Events that callers subscribe to but that this server never has cause to raise (no video, no presence server).
#pragma warning disable CS0067
        public event EventHandler<ContactPresenceChangedEventArgs> PresenceChanged;
#pragma warning restore CS0067

        /// <summary>The contact's first e-mail address, else its first phone number, else its name.</summary>
        public string UniqueAddressForMatching =>
            EmailAddresses.Values.Select(e => e.Address).Concat(PhoneNumbers.Values.Select(p => p.PhoneNumber)).FirstOrDefault()
            ?? DisplayName.Value;

        public ContactField<string> DisplayName { get; }
        public ContactField<string> FirstName { get; }
        public ContactField<string> MiddleName { get; }
        public ContactField<string> LastName { get; }
        public ContactFieldList<ContactPhoneField> PhoneNumbers { get; }
        public ContactFieldList<ContactEmailAddressField> EmailAddresses { get; }
        public ContactField<string> Title { get; }
        public ContactField<string> Manager { get; }
        public ContactField<string> Department { get; }
        public ContactField<string> Company { get; }
        public ContactField<string> Location { get; }
        public ContactField<string> StreetAddress { get; }
        public ContactField<string> City { get; }
        public ContactField<string> State { get; }
        public ContactField<string> Country { get; }
        public ContactField<string> PostalCode { get; }
        public ContactField<string> Notes { get; }
        public ContactField<bool> IsFavorite { get; }
        public ContactField<bool> IsVip { get; }

        /// <summary>No presence server: no contact is a buddy.</summary>
        public ContactField<bool> IsBuddy { get; } = new ContactField<bool>(false, false);

        public IList<ContactSourceType> ContactSources { get; } = new List<ContactSourceType> { ContactSourceType.Enterprise };

        public Capability UpdateContactCapability => Capability.Allow();

        /// <summary>Presence is accepted, but no presence server ever reports a change.</summary>
        public void StartPresence(AccessControlBehavior behavior, Action<ContactErrorEventArgs> completion)
        {
            Notifier.Run(() => completion?.Invoke(null));
        }

        public void StopPresence(Action<ContactErrorEventArgs> completion)
        {
            Notifier.Run(() => completion?.Invoke(null));
        }

        /// <summary>The contact's values in one string, to tell whether it changed.</summary>
        internal string Signature => string.Join("|", new[]
            {
                DisplayName.Value, FirstName.Value, MiddleName.Value, LastName.Value, Title.Value, Manager.Value, Department.Value,
                Company.Value, Location.Value, StreetAddress.Value, City.Value, State.Value, Country.Value, PostalCode.Value,
                Notes.Value, IsFavorite.Value.ToString(), IsVip.Value.ToString()
            }
            .Concat(PhoneNumbers.Values.Select(p => p.PhoneNumber))
            .Concat(EmailAddresses.Values.Select(e => e.Address)));

        internal bool HasNumber(string address)
        {
            string number = Switch.Normalize(address);
            return number.Length > 0 && PhoneNumbers.Values.Any(p => Switch.Normalize(p.PhoneNumber) == number);
        }

        internal bool Matches(string text)
        {
            string wanted = text?.Trim() ?? string.Empty;
            return new[] { DisplayName.Value, FirstName.Value, LastName.Value, MiddleName.Value }
                .Concat(PhoneNumbers.Values.Select(p => p.PhoneNumber))
                .Concat(EmailAddresses.Values.Select(e => e.Address))
                .Any(v => v != null && v.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>Takes the editable contact's values (under the lock).</summary>
        internal void Update(EditableContact edited, Notifier notifier)
        {
            FirstName.Value = edited.FirstName.Value;
            LastName.Value = edited.LastName.Value;
            DisplayName.Value = $"{edited.FirstName.Value} {edited.LastName.Value}".Trim();
            PhoneNumbers.Values.Clear();
            PhoneNumbers.Values.AddRange(edited.PhoneNumbers.Values.Select(p =>
                new ContactPhoneField { PhoneNumber = p.PhoneNumber, IsDefault = p.IsDefault, Type = p.Type }));
            EmailAddresses.Values.Clear();
            EmailAddresses.Values.AddRange(edited.EmailAddresses.Values.Select(e =>
                new ContactEmailAddressField { Address = e.Address, Label = e.Label, Type = e.Type }));
            notifier.Add(() => ContactChanged?.Invoke(this, new ContactChangedEventArgs()));
        }

        private static ContactField<string> Text(string value) => new ContactField<string>(value ?? string.Empty, false);
    }

    public class EditableContact
    {
        internal EditableContact(Contact source)
        {
            Source = source;
            FirstName = new ContactField<string>(source?.FirstName.Value ?? string.Empty, true);
            LastName = new ContactField<string>(source?.LastName.Value ?? string.Empty, true);
            PhoneNumbers = new ContactFieldList<EditableContactPhoneField>(
                source?.PhoneNumbers.Values.Select(p => new EditableContactPhoneField { PhoneNumber = p.PhoneNumber, IsDefault = p.IsDefault, Type = p.Type })
                ?? Enumerable.Empty<EditableContactPhoneField>(), true);
            EmailAddresses = new ContactFieldList<EditableContactEmailAddressField>(
                source?.EmailAddresses.Values.Select(e => new EditableContactEmailAddressField { Address = e.Address, Label = e.Label, Type = e.Type })
                ?? Enumerable.Empty<EditableContactEmailAddressField>(), true);
        }

        public ContactField<string> FirstName { get; }
        public ContactField<string> LastName { get; }
        public ContactFieldList<EditableContactPhoneField> PhoneNumbers { get; }
        public ContactFieldList<EditableContactEmailAddressField> EmailAddresses { get; }

        internal Contact Source { get; }

        internal ContactData ToData() => new ContactData
        {
            FirstName = FirstName.Value,
            LastName = LastName.Value,
            Phones = PhoneNumbers.Values.Select(p => p.PhoneNumber).ToList(),
            Emails = EmailAddresses.Values.Select(e => e.Address).ToList()
        };
    }

    /// <summary>What a watcher has been handed: the snapshot, and whether it has had one.</summary>
    internal sealed class ContactSnapshot
    {
        public List<Contact> Items { get; set; } = new List<Contact>();
        public bool Delivered { get; set; }
    }

    public class ContactRetrievalWatcher
    {
        private readonly ContactSnapshot snapshot = new ContactSnapshot();

        public event EventHandler DataRetrievalDone;
        // Events that callers subscribe to but that this server never has cause to raise (no video, no presence server).
#pragma warning disable CS0067
        public event EventHandler<ContactErrorEventArgs> DataRetrievalError;
#pragma warning restore CS0067
        public event EventHandler<DataRetrievalEventArgs<Contact>> DataRetrievalProgress;
        public event EventHandler<DataCollectionChangedEventArgs<Contact>> DataRetrievalCollectionChanged;

        public List<Contact> GetSnapshot()
        {
            lock (Switch.Gate)
            {
                return snapshot.Items.ToList();
            }
        }

        /// <summary>Hands the contacts over (under the lock); a later hand-over reports what changed since.</summary>
        internal void Deliver(List<Contact> contacts, Notifier notifier)
        {
            List<Contact> before = snapshot.Items;
            bool again = snapshot.Delivered;
            snapshot.Items = contacts.ToList();
            snapshot.Delivered = true;
            notifier.Add(() => DataRetrievalProgress?.Invoke(this, new DataRetrievalEventArgs<Contact>()));
            if (again)
            {
                List<Contact> deleted = before.Where(c => !contacts.Any(n => n.UniqueAddressForMatching == c.UniqueAddressForMatching)).ToList();
                List<Contact> added = contacts.Where(c => !before.Any(o => o.UniqueAddressForMatching == c.UniqueAddressForMatching)).ToList();
                List<Contact> changed = contacts.Where(c => before.Any(o => o.UniqueAddressForMatching == c.UniqueAddressForMatching
                    && o.Signature != c.Signature)).ToList();
                Changed(DataCollectionChangeType.Deleted, deleted, notifier);
                Changed(DataCollectionChangeType.Added, added, notifier);
                Changed(DataCollectionChangeType.Changed, changed, notifier);
            }
            notifier.Add(() => DataRetrievalDone?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>A contact was added, updated (in place, or instead of another) or deleted on the server (under the lock).</summary>
        internal void Apply(DataCollectionChangeType change, Contact contact, Notifier notifier, Contact replaced = null)
        {
            if (!snapshot.Delivered)
            {
                return;
            }
            snapshot.Items.Remove(replaced ?? contact);
            if (change != DataCollectionChangeType.Deleted)
            {
                snapshot.Items.Add(contact);
            }
            Changed(change, new List<Contact> { contact }, notifier);
        }

        private void Changed(DataCollectionChangeType change, List<Contact> contacts, Notifier notifier)
        {
            if (contacts.Count > 0)
            {
                notifier.Add(() => DataRetrievalCollectionChanged?.Invoke(this, new DataCollectionChangedEventArgs<Contact>(change, contacts)));
            }
        }
    }

    public class SearchContactsWatcher
    {
        private readonly ContactSnapshot snapshot = new ContactSnapshot();
        private bool cancelled;

        public event EventHandler DataRetrievalDone;
        // Events that callers subscribe to but that this server never has cause to raise (no video, no presence server).
#pragma warning disable CS0067
        public event EventHandler<DirectorySearchFailureEventArgs> DataRetrievalError;
#pragma warning restore CS0067
        public event EventHandler<DataRetrievalEventArgs<Contact>> DataRetrievalProgress;
        public event EventHandler<DataCollectionChangedEventArgs<Contact>> DataRetrievalCollectionChanged;

        public List<Contact> GetSnapshot()
        {
            lock (Switch.Gate)
            {
                return snapshot.Items.ToList();
            }
        }

        /// <summary>Stops the search: nothing more is reported for it.</summary>
        public void Cancel()
        {
            lock (Switch.Gate)
            {
                cancelled = true;
            }
        }

        internal void Start()
        {
            cancelled = false;
        }

        /// <summary>Hands the search results over (under the lock).</summary>
        internal void Deliver(List<Contact> found, Notifier notifier)
        {
            snapshot.Items = found.ToList();
            snapshot.Delivered = true;
            notifier.Add(() =>
            {
                if (!IsCancelled)
                {
                    DataRetrievalProgress?.Invoke(this, new DataRetrievalEventArgs<Contact>());
                }
            });
            notifier.Add(() =>
            {
                if (!IsCancelled && found.Count > 0)
                {
                    DataRetrievalCollectionChanged?.Invoke(this, new DataCollectionChangedEventArgs<Contact>(DataCollectionChangeType.Added, found));
                }
            });
            notifier.Add(() =>
            {
                if (!IsCancelled)
                {
                    DataRetrievalDone?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        private bool IsCancelled
        {
            get
            {
                lock (Switch.Gate)
                {
                    return cancelled;
                }
            }
        }
    }

    public class ContactService
    {
        private readonly User user;
        private readonly List<Contact> contacts = new List<Contact>();
        private readonly List<ContactRetrievalWatcher> watchers = new List<ContactRetrievalWatcher>();

        internal ContactService(User user)
        {
            this.user = user;
        }

        public event EventHandler ContactServiceAvailable;
        public event EventHandler ContactLoadingComplete;
        public event EventHandler ContactServicesCapabilitiesChanged;

        public Capability AddContactCapability => Capability.When(user.IsRegistered);

        /// <summary>Hands the server's contacts to the watcher: DataRetrievalProgress, then DataRetrievalDone.</summary>
        public void GetContacts(ContactRetrievalWatcher watcher, ContactSourceType source)
        {
            if (watcher == null)
            {
                return;
            }
            var notifier = new Notifier();
            lock (Switch.Gate)
            {
                if (!watchers.Contains(watcher))
                {
                    watchers.Add(watcher);
                }
                watcher.Deliver(contacts.ToList(), notifier);
            }
            notifier.Raise();
        }

        /// <summary>Hands the contacts whose name, number or e-mail address contains the text to the watcher.</summary>
        public void SearchContacts(SearchContactsWatcher watcher, string text, SearchScopeType scope, SearchSourceType source,
            uint maxResults, uint continueAfter)
        {
            if (watcher == null)
            {
                return;
            }
            var notifier = new Notifier();
            lock (Switch.Gate)
            {
                watcher.Start();
                // Only the contacts already loaded into this stub are searched, by a
                // case-insensitive substring test; scope, source and continueAfter are not used.
                // The Avaya Client SDK's search instead queries the enterprise directory.
                List<Contact> found = contacts.Where(c => c.Matches(text)).ToList();
                watcher.Deliver(maxResults > 0 ? found.Take((int)Math.Min(maxResults, int.MaxValue)).ToList() : found, notifier);
            }
            notifier.Raise();
        }

        public EditableContact CreateEditableContact() => new EditableContact(null);

        public EditableContact CreateEditableContactFromContact(Contact contact)
        {
            lock (Switch.Gate)
            {
                return contact == null ? null : new EditableContact(contact);
            }
        }

        public void AddContact(EditableContact contact, Action<AddContactEventArgs> completion)
        {
            var notifier = new Notifier();
            Contact added = null;
            ContactError? error = null;
            lock (Switch.Gate)
            {
                if (!user.IsRegistered || contact == null)
                {
                    error = ContactError.NotAllowed;
                }
                else
                {
                    added = new Contact(contact.ToData());
                    contacts.Add(added);
                    watchers.ForEach(w => w.Apply(DataCollectionChangeType.Added, added, notifier));
                }
            }
            notifier.Add(() => completion?.Invoke(new AddContactEventArgs(added, error)));
            notifier.Raise();
        }

        public void UpdateContact(EditableContact contact, Action<UpdateContactEventArgs> completion)
        {
            var notifier = new Notifier();
            Contact updated = null;
            ContactError? error = null;
            lock (Switch.Gate)
            {
                if (!user.IsRegistered || contact == null)
                {
                    error = ContactError.NotAllowed;
                }
                else if (contact.Source == null || !contacts.Contains(contact.Source))
                {
                    error = ContactError.NotFound;
                }
                else
                {
                    updated = contact.Source;
                    updated.Update(contact, notifier);
                    watchers.ForEach(w => w.Apply(DataCollectionChangeType.Changed, updated, notifier));
                }
            }
            notifier.Add(() => completion?.Invoke(new UpdateContactEventArgs(updated, error)));
            notifier.Raise();
        }

        public void DeleteContact(Contact contact, Action<ContactErrorEventArgs> completion)
        {
            var notifier = new Notifier();
            ContactError? error = null;
            lock (Switch.Gate)
            {
                if (!user.IsRegistered)
                {
                    error = ContactError.NotAllowed;
                }
                else if (contact == null || !contacts.Remove(contact))
                {
                    error = ContactError.NotFound;
                }
                else
                {
                    watchers.ForEach(w => w.Apply(DataCollectionChangeType.Deleted, contact, notifier));
                }
            }
            notifier.Add(() => completion?.Invoke(new ContactErrorEventArgs(error)));
            notifier.Raise();
        }

        /// <summary>The server's contacts, from server.json.</summary>
        internal void Load(IEnumerable<ContactData> data)
        {
            List<Contact> loaded = data.Select(d => new Contact(d)).ToList();
            lock (Switch.Gate)
            {
                contacts.Clear();
                contacts.AddRange(loaded);
            }
        }

        /// <summary>server.json changed: its contacts replace the server's; the watchers hear each one deleted, added or changed.</summary>
        internal void Reload(IEnumerable<ContactData> data, Notifier notifier)
        {
            List<Contact> loaded = data.Select(d => new Contact(d)).ToList();
            lock (Switch.Gate)
            {
                foreach (Contact old in contacts.Where(c => !loaded.Any(n => n.UniqueAddressForMatching == c.UniqueAddressForMatching)).ToList())
                {
                    contacts.Remove(old);
                    watchers.ForEach(w => w.Apply(DataCollectionChangeType.Deleted, old, notifier));
                }
                foreach (Contact contact in loaded)
                {
                    Contact old = contacts.FirstOrDefault(c => c.UniqueAddressForMatching == contact.UniqueAddressForMatching);
                    if (old == null || old.Signature != contact.Signature)
                    {
                        contacts.Remove(old);
                        contacts.Add(contact);
                        watchers.ForEach(w => w.Apply(old == null ? DataCollectionChangeType.Added : DataCollectionChangeType.Changed, contact, notifier, old));
                    }
                }
            }
        }

        internal Contact FindByNumber(string address)
        {
            lock (Switch.Gate)
            {
                return contacts.FirstOrDefault(c => c.HasNumber(address));
            }
        }

        internal void Announce(Notifier notifier)
        {
            notifier.Add(() => ContactServiceAvailable?.Invoke(this, EventArgs.Empty));
            notifier.Add(() => ContactServicesCapabilitiesChanged?.Invoke(this, EventArgs.Empty));
            notifier.Add(() => ContactLoadingComplete?.Invoke(this, EventArgs.Empty));
        }
    }
}

/*
 * Turns a contact list delivered with a contact event into a WebSocket reply for the client.
 * AppContactEventArgs holds the list and produces a name-sorted list of basic contact details. The
 * add, remove, update and load handlers each match one response type by exact string comparison.
 * In HandleEvent each one casts the event args to AppContactEventArgs, takes that sorted list and
 * sends it through the reply callback with success set to true. The four handlers differ only in
 * the response type they match and put on the reply.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    public class AppContactEventArgs : EventArgs
    {
        /// <summary>
        /// Set only through the constructor, which stores the list reference as passed, so the
        /// caller's later changes to that list show up in the next sort.
        /// </summary>
        public List<AppContact> Contacts { get; private set; }

         public AppContactEventArgs(List<AppContact> contacts) 
        { 
            Contacts = contacts;
        }

        /// <summary>
        /// Orders by first name, then by last name among equal first names, and maps each contact
        /// to its basic detail object; e.g. Ann Lee, Zed Ray, Ann Bay becomes Ann Bay, Ann Lee, Zed
        /// Ray. Contacts must not be null.
        /// </summary>
        public List<object> SortedBasicContactDetails()
        {
            return Contacts.OrderBy(c => c.FirstName).ThenBy(c => c.LastName).Select(c => c.BasicContactDetail()).ToList();
        }
    }

    /// <summary>
    /// User has requested to add a contact.
    /// </summary>
    public class ContactAddHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.ContactAdd;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            // Expects e to be an AppContactEventArgs, because the as-cast result is used directly
            // and any other type gives null here.
            var contactEventArgs = e as AppContactEventArgs;
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new { success = true, contacts = contactEventArgs.SortedBasicContactDetails()}, ResponseType));
        }
    }

    /// <summary>
    /// Handles a response type where the contact remove event args type will be used.
    /// </summary>
    public class ContactRemoveHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.ContactRemove;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var contactEventArgs = e as AppContactEventArgs;
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new { success = true, contacts = contactEventArgs.SortedBasicContactDetails() }, ResponseType));
        }
    }

    /// <summary>
    /// User requested to update contact.
    /// </summary>
    public class ContactUpdateHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.ContactUpdate;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var contactEventArgs = e as AppContactEventArgs;
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new { success = true, contacts = contactEventArgs.SortedBasicContactDetails() }, ResponseType));
        }
    }

    /// <summary>
    /// Handles a response type where the contact load event args type will be used.
    /// </summary>
    public class ContactLoadHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.ContactLoad;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var contactEventArgs = e as AppContactEventArgs;
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new { success = true, contacts = contactEventArgs.SortedBasicContactDetails() },ResponseType));
        }


    }
}

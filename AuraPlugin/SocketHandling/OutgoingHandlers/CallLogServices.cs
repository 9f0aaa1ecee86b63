using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    /// <summary>
    /// Handles a response type where the call log update event args type will be used.
    /// </summary>
    public class CallLogUpdateHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallLogUpdate;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            // e must be a CallLogEventArgs. The as cast gives null for any other type.
            var callLogEventArgs = e as CallLogEventArgs;
            // Newest first: items are ordered by StartTime descending before projection, so a call
            // that started at 10:05 is listed before one that started at 09:30.
            var callLogs = callLogEventArgs.CallLogItems.OrderByDescending(c => c.StartTime).Select(c => c.BasicCallLogDetail()).ToList();
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
            {
                success = true,
                callLogs = callLogs
            }, ResponseType));
        }
    }

    /// <summary>
    /// Handles a response type where the call log remove event args type will be used.
    /// </summary>
    public class CallLogRemoveHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallLogRemove;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var callLogEventArgs = e as CallLogEventArgs;
            // Uses the same ordering and payload as the update handler, so all call log events
            // give clients one shape.
            var callLogs = callLogEventArgs.CallLogItems.OrderByDescending(c => c.StartTime).Select(c => c.BasicCallLogDetail()).ToList();
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
            {
                success = true,
                callLogs = callLogs
            }, ResponseType));
        }
    }


    /// <summary>
    /// Event args carrying a list of call log items.
    /// </summary>
    public class CallLogEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor. The list reference is stored as given, so later changes to
        /// that list are seen by the handlers.
        /// </summary>
        public List<AppCallLogItem> CallLogItems { get; private set; }

        public CallLogEventArgs(List<AppCallLogItem> callLogs) 
        { 
            CallLogItems = callLogs;
        }
    }


    /// <summary>
    /// Handles a response type where the call log add event args type will be used.
    /// </summary>
    public class CallLogAddHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallLogAdd;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var callLogEventArgs = e as CallLogEventArgs;
            // Uses the same newest-first ordering and payload as the other call log events.
            var callLogs = callLogEventArgs.CallLogItems.OrderByDescending(c => c.StartTime).Select(c => c.BasicCallLogDetail()).ToList();
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
            {
                success = true,
                callLogs = callLogs
            }, ResponseType));
        }
    }

    /// <summary>
    /// Handles a response type where the call log load event args type will be used.
    /// </summary>
    public class CallLogLoadHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.CallLogLoad;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var callLogEventArgs = e as CallLogEventArgs;
            // Uses the same newest-first ordering and payload as the other call log events.
            var callLogs = callLogEventArgs.CallLogItems.OrderByDescending(c => c.StartTime).Select(c => c.BasicCallLogDetail()).ToList();
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
            {
                success = true,
                callLogs = callLogs
            }, ResponseType));
        }
    }


}

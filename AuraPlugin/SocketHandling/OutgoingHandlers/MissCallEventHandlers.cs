/*
 * Sends a missed incoming call to the client: MissCallEventArgs carries the AppCall, and the
 * handler replies with its basic call detail under call.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using System;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    public class MissCallEventArgs : EventArgs
    {
        public AppCall missedCall { get; private set; }
        public MissCallEventArgs(AppCall missedCall) {
            this.missedCall = missedCall;
        }
    }
    public class MissCallHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.MissIncomingCall;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            // There is no null check here, so e must be a MissCallEventArgs and missedCall must be
            // set.
            var missCallEventArgs = e as MissCallEventArgs;
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new { call = missCallEventArgs.missedCall.BasicCallDetail()}, ResponseType));
        }
    }
}

/*
 * Pushes an incoming-call event to the socket client. The event arguments are converted to
 * IncomingCallEventArgs, and the call's basic details are sent under the ReceiveIncomingCall
 * response type.
 */
using System;
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    public class IncomingCallHandler : IResponseTypeHandler
    {
        public string ResponseType { get; } = ResponseTypes.ReceiveIncomingCall;

        public bool IsMatchingHandler(string responseEventType)
        {
            return this.ResponseType == responseEventType;
        }

        public void HandleEvent(Action<WebSocketResponse> reply, EventArgs e)
        {
            var incomingCallEventArgs = e as IncomingCallEventArgs;
            // The request id is null because this message answers no client request.
            reply(WebSocketResponse.WithDynamicDataNoCode(null, new { data = incomingCallEventArgs.incomingCall.BasicCallDetail() }, ResponseType));
        }
    }
}

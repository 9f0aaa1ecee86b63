/*
 * Marks a call as ignored for a socket request after resolving the callId through sdkCallHandling;
 * an unknown id gets a NotFound reply.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class IgnoreHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.IgnoreCall;

        public ISdkCallFeature sdkCallHandling { get; set; }

        public bool IsMatchingHandler(WebSocketRequest request) => request.type == RequestType;

        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = (int)request.data.callId;
            var call = sdkCallHandling.GetCallFromCallId(callId);
            if (call != null)
            {
                // Repeating the request is harmless: an already-ignored call still gets success
                // true with a different message, so a client can resend without receiving an
                // error.
                if (call.IsIgnored == false)
                {
                    // Ignore takes no callback, so the reply reports success right after the call
                    // returns rather than after any confirmation from the call.
                    call.Ignore();
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, true, "Call ignored.", WebSocketResponseStatusCode.OK));
                }
                else
                {
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, true, "Call already ignored.", WebSocketResponseStatusCode.OK));
                }
            }
            else
            {
                reply(
                    WebSocketResponse.WithSuccessAndMessage(
                        request.requestId,
                        false,
                        $"No call found with id: {callId}",
                        WebSocketResponseStatusCode.OK
                    ).WithCode(WebSocketResponseStatusCode.NotFound)
                );
            }
        }
    }
}

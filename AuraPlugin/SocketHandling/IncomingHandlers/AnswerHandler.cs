/*
 * Answers a call for a socket request: the callId from the request data is resolved through
 * sdkCallHandling, the call is accepted, and one reply tagged with the request's requestId is
 * sent; an unknown id gets a NotFound reply instead.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class AnswerHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.AnswerCall;

        /// <summary>
        /// Has to be set before HandleRequest runs, since each request dereferences it to look up
        /// the call.
        /// </summary>
        public ISdkCallFeature sdkCallHandling { get; set; }

        public bool IsMatchingHandler(WebSocketRequest request) => request.type == RequestType;

        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = (int)request.data.callId;
            var call = sdkCallHandling.GetCallFromCallId(callId);
            if (call != null)
            {
                // Accept takes no callback, so success is reported right after it returns.
                call.Accept();
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, true, "Call answered.", WebSocketResponseStatusCode.OK));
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

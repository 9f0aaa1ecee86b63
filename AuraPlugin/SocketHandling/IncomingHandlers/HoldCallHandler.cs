/*
 * Puts a call on hold for a socket request. The callId is resolved through sdkCallHandling; if the
 * call's HoldCapability allows it, Hold is started and the reply is sent from its completion
 * callback, otherwise a Forbidden reply names the denial reason. An unknown id gets a NotFound
 * reply, and each path replies once under the request's requestId.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class HoldCallHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.HoldCall;

        public ISdkCallFeature sdkCallHandling { get; set; }

        public bool IsMatchingHandler(WebSocketRequest request) => request.type == RequestType;

        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = (int)request.data.callId;
            var call = sdkCallHandling.GetCallFromCallId(callId);
            if (call != null)
            {
                // No already-held check comes first, unlike the already-muted branch for muting,
                // so a hold request is gated only by the capability.
                if (call.HoldCapability.Allowed)
                {
                    // The reply is sent only when this callback runs, so HandleRequest can return
                    // before any response goes out; request and reply are captured for that later
                    // call.
                    call.Hold(err =>
                    {
                        var message = "Call holded.";
                        if (err != null)
                        {
                            message = err.Message;
                        }

                        // success follows err == null, the error's own message replaces the
                        // default text, and err is handed to WithCodeIfError.
                        reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, err == null, message, WebSocketResponseStatusCode.OK).WithCodeIfError(err));
                    });
                }
                else
                {
                    reply(
                        WebSocketResponse.WithSuccessAndMessage(
                            request.requestId, 
                            false, 
                            $"Hold is not allowed: {call.HoldCapability.DenialReason}", 
                            WebSocketResponseStatusCode.OK
                        ).WithCode(WebSocketResponseStatusCode.Forbidden)
                    );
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

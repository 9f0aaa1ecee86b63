/*
 * Handles an end-call socket request: it looks up the call by the id in the request data, ends it
 * if one is found, and replies with success or with a NotFound code.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class EndCallHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.EndCall;
        public ISdkCallFeature sdkCallHandling { get; set; }
        
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // The id is cast straight from the request data with no check here, so a missing or
            // non-numeric callId is not turned into a friendly reply.
            int callId = (int)request.data.callId;
            AppCall call = sdkCallHandling.GetCallFromCallId(callId);
            if (call != null)
            {
                call.End();
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, true, "Call ended.", WebSocketResponseStatusCode.OK));
            } else
            {
                // The reply is built with OK and then given NotFound through WithCode, with
                // success false and the unknown id in the message.
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, $"No call found with id: {callId}", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

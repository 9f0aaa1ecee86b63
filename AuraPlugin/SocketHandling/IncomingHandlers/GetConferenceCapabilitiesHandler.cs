/*
 * Returns the conference capabilities of a call to the WebSocket client. HandleRequest looks up
 * the call by callId through sdkCallHandling and requires that call to have a Conference. It asks
 * that conference for capabilities relative to the call looked up from the optional toCallId. A
 * missing call and a call without a conference each get a NotFound reply with success false.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using System;
using System.Linq;
using Enums = AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetConferenceCapabilitiesHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.GetConferenceCapabilities;

        /// <summary>
        /// Call handling SDK feature
        /// </summary>
        public ISdkCallFeature sdkCallHandling { get; set; }

        /// <summary>
        /// Check if the request is to get conference capabilities.
        /// return true if so
        /// </summary>
        /// <param name="request">WebSocketRequest</param>
        /// <returns>bool</returns>
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        /// <summary>
        /// Handle webSocket request.
        /// </summary>
        /// <param name="reply"></param>
        /// <param name="request"></param>
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        { 
            int callId = (int)request.data.callId;
            // toCallId is read as int?, so it may be null, while callId is cast to int and must be
            // present.
            int? toCallId = (int?)request.data.toCallId;

            // Get the call object based on the call id from request
            var call = sdkCallHandling.GetCallFromCallId(callId);
            if(call != null)
            {
                // A call that is found but is not in a conference gets a different message from an
                // unknown callId, though both replies use NotFound.
                if(call.Conference != null)
                {
                    // The result of the second lookup is passed straight through and is not
                    // null-checked, unlike the first.
                    var confCapabilities = 
                        call.Conference.GetConferenceCapabilities(
                            sdkCallHandling.GetCallFromCallId(toCallId));

                    // The capabilities object goes into the anonymous payload unchanged, next to
                    // success and message.
                    reply(WebSocketResponse.WithDynamicDataAndOK(
                        request.requestId,
                        new {
                            success = true,
                            message = "Call conference capabilities.",
                            capabilities = confCapabilities
                        }
                    ));
                }
                else
                {
                    reply(
                        WebSocketResponse.WithSuccessAndMessage(
                            request.requestId, false, $"No conference found, but call found: {callId}",
                            Enums.WebSocketResponseStatusCode.OK
                        ).WithCode(Enums.WebSocketResponseStatusCode.NotFound)
                    );
                }
            }
            else
            {
                reply(
                    WebSocketResponse.WithSuccessAndMessage(
                        request.requestId, false, $"No call found with id: {callId}",
                        Enums.WebSocketResponseStatusCode.OK
                    ).WithCode(Enums.WebSocketResponseStatusCode.NotFound)
                );
            }
        }
    }
}

/*
 * Reports the voice messaging status from sdkVmFeature to the WebSocket client. A null status
 * becomes a NotFound reply with success false, and any other status is returned under
 * vmCallsStatus with OK.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using Newtonsoft.Json;
using System;
using Enums = AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetVoiceMessagingStatusHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.GetVoiceMessagingStatus;

        /// <summary>
        /// SDK vm handling feature
        /// </summary>
        public ISdkVoicemailFeature sdkVmFeature { get; set; }

        /// <summary>
        /// Check if the request is to get voice messaging status.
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
            // sdkVmFeature must be assigned before a request arrives, and the status is read
            // afresh on each request rather than kept here.
            var vmStatus = sdkVmFeature.GetVoiceMessagingStatus();

            if (vmStatus == null)
            {
                // Only null counts as missing. A status object with empty or default contents is
                // still sent as found.
                reply(
                    WebSocketResponse.WithSuccessAndMessage(
                        request.requestId, false, $"No voice messaging status found.",
                        Enums.WebSocketResponseStatusCode.OK
                    ).WithCode(Enums.WebSocketResponseStatusCode.NotFound)
                );
            }
            else
            {
                // The status object is placed unchanged in the anonymous payload, so the reply
                // carries success, message and vmCallsStatus.
                reply(WebSocketResponse.WithDynamicDataAndOK(
                    request.requestId,
                    new
                    {
                        success = true,
                        message = "Voice messaging status found.",
                        vmCallsStatus = vmStatus
                    }
                ));
            }
        }
    }
}

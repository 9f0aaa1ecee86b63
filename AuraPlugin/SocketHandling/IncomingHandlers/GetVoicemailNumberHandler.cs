/*
 * Looks up the voicemail number through sdkVmFeature and replies to the WebSocket client with it.
 * When there is no number, it replies with a NotFound failure instead.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using System;
using Enums = AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetVoicemailNumberHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.GetVoicemailNumber;

        /// <summary>
        /// SDK vm handling feature
        /// </summary>
        public ISdkVoicemailFeature sdkVmFeature { get; set; }

        /// <summary>
        /// Check if the request is to get vm number.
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
            // The number is fetched afresh on each request, and sdkVmFeature must be assigned
            // before HandleRequest is called.
            var vmNumber = sdkVmFeature.GetVoicemailNumber();

            // Both null and "" count as no number. An unset number therefore gets success false
            // and NotFound rather than an empty voicemailNumber.
            if (string.IsNullOrEmpty(vmNumber))
            {
                reply(
                    WebSocketResponse.WithSuccessAndMessage(
                        request.requestId, false, $"No voicemail number found.",
                        Enums.WebSocketResponseStatusCode.OK
                    ).WithCode(Enums.WebSocketResponseStatusCode.NotFound)
                );
            }
            else
            {
                // The number appears twice in the reply: once inside the message text and once as
                // the separate voicemailNumber field.
                reply(WebSocketResponse.WithDynamicDataAndOK(
                    request.requestId,
                    new
                    {
                        success = true,
                        message = $"Voicemail number found : {vmNumber}",
                        voicemailNumber = vmNumber
                    }
                ));
            }
        }
    }
}

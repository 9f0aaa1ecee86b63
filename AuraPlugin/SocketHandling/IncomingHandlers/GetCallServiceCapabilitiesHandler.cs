using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using Newtonsoft.Json;
using System;
using Enums = AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    /// <summary>
    /// Handler for "get_call_service_capabilities" request type.
    /// </summary>
    public class GetCallServiceCapabilitiesHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.GetCallServiceCapabilities;

        /// <summary>
        /// SDK wrapper instance.
        /// </summary>
        public ISdkWrapper sdkWrapper { get; set; }

        /// <summary>
        /// Check if the request is to get call service capabilities.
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
        /// <param name="reply">WebSocket Response</param>
        /// <param name="request">Request</param>
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // Both the user and its CallService must be present. Either one being null answers
            // NotFound.
            var user = sdkWrapper.GetUserInstance();
            if (user != null && user.CallService != null)
            {
                // Capabilities are read from the call service on every request rather than cached.
                reply(WebSocketResponse.WithDynamicDataAndOK(
                    request.requestId,
                    new {
                        success = true,
                        message = "'Call Service' capabilities.",
                        capabilities = user.CallService.GetCallServiceCapabilities()
                    }
                ));
            }
            else
            {
                reply(
                    WebSocketResponse.WithSuccessAndMessage(
                        request.requestId, false, $"Call service is not available.", Enums.WebSocketResponseStatusCode.OK
                    ).WithCode(Enums.WebSocketResponseStatusCode.NotFound)
                );
            }
        }
    }
}

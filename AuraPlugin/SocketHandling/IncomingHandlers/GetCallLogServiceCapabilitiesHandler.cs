using System;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Newtonsoft.Json;
using Enums = AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    /// <summary>
    /// Handler for "get_call_log_service_capabilities" request type.
    /// </summary>
    public class GetCallLogServiceCapabilitiesHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.GetCallLogServiceCapabilities;

        /// <summary>
        /// Call services SDK handling instance.
        /// </summary>
        public ISdkCallServices sdkCallService { get; set; }

        /// <summary>
        /// Check if the request is to get call log service capabilities.
        /// return true if so
        /// </summary>
        /// <param name="request">WebSocketRequest</param>
        /// <returns>bool</returns>
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            // This is an ordinal, case-sensitive string match, so a request with a null type never
            // matches.
            return request.type == RequestType;
        }

        /// <summary>
        /// Handle webSocket request.
        /// </summary>
        /// <param name="reply">WebSocket Response</param>
        /// <param name="request">Request</param>
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // sdkCallService must be assigned before any request arrives; if it is null, this line
            // throws instead of replying.
            var callLogService = sdkCallService.GetCallLogService();
            // A missing service is not treated as a fault. The client still gets exactly one
            // reply, with success false and a NotFound code set through WithCode.
            if(callLogService != null)
            {
                // Capabilities are read on each request, so the reply reflects the service at the
                // moment of the call.
                reply(WebSocketResponse.WithDynamicDataAndOK(
                        request.requestId,
                        new {
                            success = true,
                            message = "'Call Log Service' capabilities.",
                            capabilities = callLogService.GetCallLogServiceCurrentCapabilities()
                        }
                    ));
            }
            else
            {
                reply(
                    WebSocketResponse.WithSuccessAndMessage(
                        request.requestId, false, $"Call log service is not available.", 
                        Enums.WebSocketResponseStatusCode.OK
                    ).WithCode(Enums.WebSocketResponseStatusCode.NotFound)
                );
            }
        }
    }
}

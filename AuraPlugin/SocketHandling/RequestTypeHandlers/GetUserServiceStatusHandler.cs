/*
 * Answers a request for the user's service status by taking the user instance from the injected
 * SDK wrapper. The reply lists the call service and call log service, each with its status and
 * capabilities.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;
using System.Collections.Generic;

namespace AuraPlugin.SocketHandling.RequestTypeHandlers
{


    public class GetUserServiceStatusHandler : IRequestTypeHandler
    {

        public ISdkWrapper sdkWrapper { get; set; }
        public string RequestType { get; } = RequestTypes.GetUserServicesStatus;

        /// <summary>
        /// Matching uses C# string equality, which is ordinal and case-sensitive.
        /// </summary>
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }


        public void HandleRequest(Action<Types.Cls.WebSocketResponse> reply, WebSocketRequest request)
        { 
            bool success = true;
            string message = "User services capabilities.";
            List<object> capabilities = new List<object>();
            WebSocketResponseStatusCode code = WebSocketResponseStatusCode.OK;

            var user = sdkWrapper.GetUserInstance();
            // With a user, capabilities gets exactly two entries in this order; without one it
            // stays empty and the reply reports failure with NotFound.
            if (user != null) {
                var callService = user.CallService;
                capabilities.Add(new { 
                    name = "callService", 
                    status = user.CallServiceStatus.ServiceStatusToEnabledDenied(), 
                    capabilities = callService.GetCallServiceCapabilities() 
                });

                var callLogService = user.CallLogService;
                capabilities.Add(new {
                    name = "callLogService",
                    status = user.CallLogServiceStatus.ServiceStatusToEnabledDenied(),
                    capabilities = callLogService.GetCallLogServiceCurrentCapabilities()
                });
            }
            else
            {
                success = false;
                message = "User not found.";
                code = WebSocketResponseStatusCode.NotFound;
            }

            // Built with OK, then WithCode receives the code chosen above, OK or NotFound,
            // alongside success and message.
            reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new {
                    success = success,
                    message = message,
                    capabilities = capabilities,
            },WebSocketResponseStatusCode.OK).WithCode(code));
        }
    }
}

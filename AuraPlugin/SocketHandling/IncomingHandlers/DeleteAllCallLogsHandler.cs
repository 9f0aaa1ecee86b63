/*
 * Deletes every call log entry through the SDK call log service and replies over the socket. The
 * handler first checks that the service exists, then checks the SDK's remove capability, and only
 * then starts the asynchronous removal. The reply for the removal is sent from its completion
 * callback. The two refusal paths reply at once, with NotFound when there is no service and
 * Forbidden when removal is denied.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Enums;
using Avaya.ClientServices;
using System;
using AuraPlugin.Helper;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class DeleteAllCallLogsHandler : IRequestTypeHandler
    {
        public ISdkCallServices sdkCallServices { get; set; }
        public string RequestType { get; } = RequestTypes.DeleteAllCallLogs;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // This is null when the SDK has no call log service, which leads to the NotFound reply
            // at the end.
            var callLogService = sdkCallServices.GetCallLogService();
            if (callLogService != null)
            {
                // The SDK decides this capability. When it is denied, its DenialReason is put into
                // the Forbidden reply's message.
                if (callLogService.RemoveCallLogsCapability.Allowed)
                {
                    // The reply is deferred to this callback, so HandleRequest can return before
                    // the removal outcome is known.
                    callLogService.RemoveAllCallLogItems(operationResult =>
                    {
                        string message = "All call logs deleted successfully.";
                        if (operationResult.OperationStatus == CallLogOperationStatus.Error)
                        {
                            message = "Something went wrong, couldn't delete all call logs.";
                        }
                        // Success is true only for the Success status, and only the Error status
                        // swaps in the failure message. Any other status keeps the default message
                        // but still reports success as false. The operation result is handed to
                        // WithCodeIfError.
                        reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, operationResult.OperationStatus == CallLogOperationStatus.Success, message, WebSocketResponseStatusCode.OK)
                            .WithCodeIfError(operationResult));
                    });
                }
                else
                {
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, $"Delete call log is not allowed: {callLogService.RemoveCallLogsCapability.DenialReason}.", WebSocketResponseStatusCode.OK)
                        .WithCode(WebSocketResponseStatusCode.Forbidden));
                }
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Call log service is not available.", WebSocketResponseStatusCode.OK)
                    .WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

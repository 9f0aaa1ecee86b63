/*
 * Deletes the call logs a client names and answers over the WebSocket. HandleRequest gets the call
 * log service from sdkCallServices and checks that removal is allowed. It then matches the
 * requested ids against each log's GenerateUniqueIdForCallLog value and hands the matches to
 * RemoveCallLogItem, whose callback sends the reply. Each failed check (no service, removal
 * denied, no matching logs) gets its own reply with success false and a NotFound or Forbidden
 * code.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using Newtonsoft.Json;
using System;
using System.Linq;
using Enums = AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    /// <summary>
    /// Handler for "delete_call_logs" request type.
    /// </summary>
    public class DeleteCallLogsHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.DeleteCallLogs;

        /// <summary>
        /// Call services SDK handling instance.
        /// </summary>
        public ISdkCallServices sdkCallServices { get; set; }

        /// <summary>
        /// Check if the request is to delete call logs.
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
            // sdkCallServices must be set before HandleRequest runs. A null service is answered in
            // the last else with "not available" and NotFound.
            var callLogService = sdkCallServices.GetCallLogService();
            if (callLogService != null)
            {
                // The capability is checked before anything is parsed, so a denied removal is
                // reported as Forbidden with the SDK's DenialReason and never attempted.
                if (callLogService.RemoveCallLogsCapability.Allowed)
                {
                    // Here we will receive callLogIds that have come from the client.
                    string[] callLogIds = JsonConvert.DeserializeObject<string[]>(request.data.callLogIds.ToString());
                    // The dictionary only serves as a set for fast lookups in the filter below,
                    // and its values are ignored. The ids must be distinct, because ToDictionary
                    // throws on a repeated key.
                    var callLogDic = callLogIds.ToDictionary(id => id, x => true);

                    // Now go though all the call logs
                    var logsList = callLogService.CallLogs
                        .Where(c => callLogDic.ContainsKey(c.GenerateUniqueIdForCallLog()))
                        .ToList();

                    // An empty match list, such as ids that name no current log, is answered with
                    // NotFound without calling the SDK.
                    if (logsList.Any())
                    {
                        // The reply is sent only inside this callback, so HandleRequest may return
                        // before the client gets an answer.
                        callLogService.RemoveCallLogItem(logsList, (AppCallLogOperationStatusArgs operationResult) =>
                        {
                            string msg = "Call logs deleted successfully.";
                            if (operationResult.OperationStatus ==
                                 CallLogOperationStatus.Failure)
                            {
                                msg = "Something went wrong, couldn't delete the call logs.";
                            }

                            // success is true only for Success, while the message changes only on
                            // Failure. WithCodeIfError then receives the operation result for the
                            // response code.
                            reply(WebSocketResponse.WithSuccessAndMessage(
                                request.requestId,
                                operationResult.OperationStatus == CallLogOperationStatus.Success,
                                msg,
                                Enums.WebSocketResponseStatusCode.OK
                            ).WithCodeIfError(operationResult));
                        });
                    }
                    else
                    {
                        reply(
                            WebSocketResponse.WithSuccessAndMessage(
                                request.requestId, false, $"No call logs found to delete.",
                                Enums.WebSocketResponseStatusCode.OK
                            ).WithCode(Enums.WebSocketResponseStatusCode.NotFound)
                        );
                    }
                }
                else
                {
                    reply(
                        WebSocketResponse.WithSuccessAndMessage(
                            request.requestId, false, $"Delete call log is not allowed: {callLogService.RemoveCallLogsCapability.DenialReason}.",
                            Enums.WebSocketResponseStatusCode.OK
                        ).WithCode(Enums.WebSocketResponseStatusCode.Forbidden)
                    );
                }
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

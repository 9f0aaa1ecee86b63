/*
 * Answers a get-call-logs request with the call log summaries from the call log service, newest
 * first. Entries are mapped with BasicCallLogDetail and returned under callLogs. A missing service
 * is the only failure case.
 */
using AuraPlugin.Helper;
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetCallLogsHandler : IRequestTypeHandler
    {
        public ISdkCallServices sdkCallService
        {
            get; set;
        }
        public string RequestType { get; } = RequestTypes.GetCallLogs;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            AppCallLogService callLogService = sdkCallService.GetCallLogService();
            if (callLogService != null)
            {
                // Sorting on StartTime descending puts the latest call first. With no logs, the
                // list is empty and the reply still reports success.
                List<object> logs = (from c in callLogService.CallLogs
                                     orderby c.StartTime descending
                                     select c.BasicCallLogDetail()).ToList();

                // The query is materialised with ToList before replying, so the response holds a
                // list rather than a deferred query over CallLogs.
                reply.Invoke(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
                {
                    success = true,
                    message = "All Call Logs.",
                    callLogs = logs
                }, WebSocketResponseStatusCode.OK));

            }
            else
            {
                // Reached only when GetCallLogService returns null, and tagged NotFound.
                reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                   $"Call log service is not available.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

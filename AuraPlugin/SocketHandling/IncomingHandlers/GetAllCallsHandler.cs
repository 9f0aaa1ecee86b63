/*
 * Answers a get-all-calls request with a summary of each current call. Each AppCall from the call
 * service, reached through the injected sdkCallService, is summarised by BasicCallDetail.
 */
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;
using System.Linq;
using AuraPlugin.Helper;
using System.Collections.ObjectModel;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetAllCallsHandler : IRequestTypeHandler
    {
        public ISdkCallServices sdkCallService
        {
            get; set;
        }
        public string RequestType { get; } = RequestTypes.GetAllCalls;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            WebSocketResponse socketResponse = null;
            // The null-conditional keeps a missing call service from throwing; calls is then left
            // null and the request lands in the NotFound branch.
            ReadOnlyCollection<AppCall> calls = sdkCallService.GetCallService()?.Calls;
            // An empty call list is treated like a missing service: zero calls gives a NotFound
            // failure, not a success with an empty array.
            if (calls != null && calls.Count > 0)
            {
                socketResponse = WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
                {
                    success = true,
                    message = "All Calls.",
                    data = calls.Select(c => c.BasicCallDetail()).ToList(),
                }, WebSocketResponseStatusCode.OK);
            }
            else
            {
                socketResponse = WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                    "No call found.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound);
            }
            reply.Invoke(socketResponse);
        }
    }
}

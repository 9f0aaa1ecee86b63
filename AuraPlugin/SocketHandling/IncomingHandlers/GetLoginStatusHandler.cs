/*
 * Reports the current login status from the injected appStatus together with the configured SIP
 * user name. There is no failure branch, so this handler always answers OK.
 */
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetLoginStatusHandler : IRequestTypeHandler
    {
        public IAppStatus appStatus
        {
            get; set;
        }

        public string RequestType { get; } = RequestTypes.GetLoginStatus;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            LoginStatus loginStatus = appStatus.LoginStatus;

            // The user name comes from the static Configuration, not from appStatus, so it is sent
            // whatever loginStatus holds.
            reply.Invoke(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
            {
                loginStatus,
                loginUserName = Configuration.SipUserName
            }, WebSocketResponseStatusCode.OK));
        }
    }
}

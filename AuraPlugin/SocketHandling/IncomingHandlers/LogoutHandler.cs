/*
 * Handles a logout socket request by clearing the stored login details, removing the SDK user and
 * shutting down the client when each exists, then replying with only the request id.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class LogoutHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.Logout;
        public ISdkBaseOperations sdkBaseOperations { get; set; }
        public ISettingsHandler settingsHandler { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // Details are cleared first whether or not a user or client exists, and the reply
            // carries no success flag or failure case.
            settingsHandler.ClearLoginDetails();

            if (sdkBaseOperations.GetUserInstance() != null)
            {
                sdkBaseOperations.RemoveUser();
            }

            if (sdkBaseOperations.GetClientInstance() != null)
            {
                sdkBaseOperations.ShutdownClient();
            }
            reply(WebSocketResponse.WithOnlyRequestId(request.requestId));
        }
    }
}

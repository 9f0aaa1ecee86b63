/*
 * Pushes login status changes to the client. LoginStatusEventArgs carries the new status and an
 * optional error code, and the handler updates the shared app status before replying with the
 * status and the configured SIP user name.
 */
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using System;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    public class LoginStatusEventArgs : EventArgs
    {
        public LoginStatus loginStatus { get; private set; }

        public int? errorCode { get; private set; }
        public LoginStatusEventArgs(LoginStatus currentLoginStatus, int? errorCode = null)
        {
            loginStatus = currentLoginStatus;
            this.errorCode = errorCode;
        }
    }

    public class LoginStatusUpdateHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.LoginStatusUpdate;

        public Types.Interfaces.IAppStatus appStatus { get;  set; }

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var loginEventArgs = e as LoginStatusEventArgs;
            // Only a change from the stored status is acted on; e.g. stored LoggedIn with event
            // LoggedIn sends nothing, while event LoggedOut is stored with an empty user name and
            // replied.
            if (appStatus.LoginStatus != loginEventArgs.loginStatus)
            {
                appStatus.SetLoginStatus(loginEventArgs.loginStatus, loginEventArgs.loginStatus == LoginStatus.LoggedIn ?  Configuration.SipUserName : string.Empty);
                // userid is the configured name for every status, and WithCode receives the
                // event's error code, which may be null.
                reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new
                {
                    loginStatus = loginEventArgs.loginStatus,
                    userid = Configuration.SipUserName
                }, ResponseType).WithCode(loginEventArgs.errorCode));
            }
        }

    }
}

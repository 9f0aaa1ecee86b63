/*
 * Handles a login socket request. LoginRequestData copies the SIP credentials out of the request
 * data, parses the proxy port and the secret-key type, and checks that every field is present.
 * LoginHandler then rejects invalid input and replies without acting when the same user is already
 * logged in or logging in. Otherwise it saves the details and restarts the SDK client so a login
 * begins.
 */
using System;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System.Dynamic;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Helper;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class LoginRequestData
    {
        public string sipUsername { get; set; }
        public string sipSecretKey { get; set; }
        public LoginCredentialSecretKeyType sipSecretKeyType { get; set; } = LoginCredentialSecretKeyType.None;
        public string sipDomain { get; set; }
        public string sipProxyAddress { get; set; }
        public string sipTransport { get; set; }
        public int? sipProxyPort { get; set; }
        /// <summary>
        /// Strings are copied as given. sipProxyPort stays null unless the raw value parses as an
        /// int, so a port of "abc" or a missing port later fails IsValid.
        /// </summary>
        public LoginRequestData(WebSocketRequest req)
        {
            sipUsername = req.data.sipUsername;
            sipSecretKey = req.data.sipSecretKey;
            sipDomain = req.data.sipDomain;
            sipProxyAddress = req.data.sipProxyAddress;
            sipTransport = req.data.sipTransport;
            string proxyPort = req.data.sipProxyPort;
            int tempPort = 0;
            if (int.TryParse(proxyPort, out tempPort))
            {
                sipProxyPort = tempPort;
            }

            // A missing or unparsable key type leaves the default None, and None, whether parsed
            // or defaulted, becomes HA1. For example, "xyz" fails TryParse, stays None and ends as
            // HA1.
            string rawSecretKeyType = req.data.sipSecretKeyType;
            if (!string.IsNullOrEmpty(rawSecretKeyType))
            {
                LoginCredentialSecretKeyType secretKeyType;
                if (Enum.TryParse(rawSecretKeyType, out secretKeyType))
                {
                    sipSecretKeyType = secretKeyType;
                }   
            }
            if (sipSecretKeyType == LoginCredentialSecretKeyType.None)
            {
                sipSecretKeyType = LoginCredentialSecretKeyType.HA1;
            }
        }

        /// <summary>
        /// All five strings must be non-blank and the port must have parsed; a parsed port of 0
        /// still counts as valid.
        /// </summary>
        public bool IsValid()
        {
            return (
                !string.IsNullOrWhiteSpace(sipUsername)
                && !string.IsNullOrWhiteSpace(sipSecretKey)
                && !string.IsNullOrWhiteSpace(sipDomain)
                && !string.IsNullOrWhiteSpace(sipProxyAddress)
                && !string.IsNullOrWhiteSpace(sipTransport)
                && sipProxyPort != null
             );
        }

        /// <summary>
        /// Only the transport TLS, in any letter case, counts as secure; any other value, including
        /// null, returns false.
        /// </summary>
        public bool IsSecure()
        {
            return string.Equals(sipTransport, "TLS", StringComparison.InvariantCultureIgnoreCase);
        }
    }
    public class LoginHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.Login;
        public IAppStatus appStatus { get; set; }
        public ISdkLoginFeature sdkLoginFeature { get; set; }
        public IRuntimeData runtimeData { get; set; }
        public ISettingsHandler settingsHandler { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            LoginRequestData loginRequestData = new LoginRequestData(request);
            string message = string.Empty;
            WebSocketResponseStatusCode code = WebSocketResponseStatusCode.OK;
            // The checks run in order. Invalid input is caught first, so bad data never reaches
            // the settings lookups. A same-user match while LoggedIn keeps the OK code, while a
            // match during LoggingIn replies Accepted.
            if (!loginRequestData.IsValid())
            {
                message = "Invalid parameters.";
                code = WebSocketResponseStatusCode.BadRequest;
            }
            else if (appStatus.LoginStatus == LoginStatus.LoggedIn && settingsHandler.IsSameUserAlreadyLoggedIn(loginRequestData))
            {
                message = "User already logged in with same account.";
            }
            else if (appStatus.LoginStatus == LoginStatus.LoggingIn && settingsHandler.IsSameUserAlreadyLoggedIn(loginRequestData))
            {
                message = "User already logging-in with same account.";
                code = WebSocketResponseStatusCode.Accepted;
            }
            else
            {
                // This branch is taken when not logged in or when a different user is logged in or
                // logging in. The details are saved before the client restarts.
                settingsHandler.SaveLoginDetails(loginRequestData, runtimeData, true);
                sdkLoginFeature.RestartClient();
                message = "Login started.";
                code = WebSocketResponseStatusCode.Accepted;
            }
            // Success is false only for BadRequest. The reply is built with OK and then given the
            // chosen code through WithCode.
            reply(WebSocketResponse.WithSuccessAndMessage(
                                request.requestId,
                                code != WebSocketResponseStatusCode.BadRequest,
                                message,
                                WebSocketResponseStatusCode.OK
                                ).WithCode(code));
        }
    }
}

/*
 * Opens the Windows microphone privacy settings page by launching the ms-settings URI through the
 * shell, then replies with whether the launch succeeded. If starting the process throws, the
 * failure is logged with the URI and exception and answered with success false and an
 * InternalServerError code. Success means only that Process.Start did not throw, not that the user
 * granted any permission.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;
using System.Diagnostics;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class OpenMicrophoneOSPermissionSettingWinHandler : IRequestTypeHandler
    {
        public ISdkCallFeature sdkCallHandling { get; set; }
        public IAuraLogger logger { get; set; }
        public string RequestType { get; } = RequestTypes.openMicrophoneOSPermissionSettingWin;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            bool isSuccess = false;
            // This is a URI scheme rather than a file path, so it can open only through the shell.
            string settingsUri = @"ms-settings:privacy-microphone";
            WebSocketResponseStatusCode code = WebSocketResponseStatusCode.OK;
            try
            {
                // Prepare the process to run
                ProcessStartInfo start = new ProcessStartInfo();
                // Start the settings URI through the shell
                start.UseShellExecute = true;
                start.FileName = settingsUri;

                // The returned Process is not kept, so the handler neither waits for the Settings
                // window nor tracks it.
                Process.Start(start);
                isSuccess = true;
            }
            catch (Exception ex)
            {
                code = WebSocketResponseStatusCode.InternalServerError;
                // The logger must be injected, because this catch block dereferences it.
                logger.LogError($"Couldn't open the Microphone privacy setting via URI - [{settingsUri}] ", ex);
            }
            var message = isSuccess ? "Opened 'Microphone Privacy Setting'." : "Not able to open 'Microphone Privacy Setting'.";
            reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, isSuccess, message, WebSocketResponseStatusCode.OK).WithCode(code));
        }
    }
}

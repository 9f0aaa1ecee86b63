/*
 * Archives the plugin's logs by asking the log operation to build a zip, and replies with the
 * returned file path as data. An exception thrown while building the archive is caught and
 * answered with success false, the exception's message and an InternalServerError code.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class ExportDebugLogHandler : IRequestTypeHandler
    {
        public IAuraLogOperation logOperation { get; set; }
        public string RequestType { get; } = RequestTypes.ExportDebugLog;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            try
            {
                // The path that CreateZip returns goes into the reply's data field unchanged.
                string filepath = logOperation.CreateZip();
                reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new { success = true, message = "Logs are archived successfully.", data = filepath }, WebSocketResponseStatusCode.OK));
            }
            catch (Exception ex)
            {
                // The exception text is sent to the client inside the message rather than being
                // logged here.
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, $"Couldn't create archive.  Error - {ex.Message}", WebSocketResponseStatusCode.OK)
                        .WithCode(WebSocketResponseStatusCode.InternalServerError));
            }
        }
    }
}

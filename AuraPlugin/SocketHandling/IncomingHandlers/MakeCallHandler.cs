/*
 * Handles a make-call socket request. If the call service is enabled and a destination number is
 * given, it creates and starts an audio call through the call manager and replies with the call's
 * basic details. Otherwise it replies with success false and a BadRequest or NotFound code.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class MakeCallHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.MakeCall;
        public ISdkCallFeature sdkCallHandling { get; set; }
        public Types.Cls.sdk_classes.IAppCallManager callManager { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // The number is read before the service check but validated only inside it, so a
            // disabled service reports NotFound even when no number was sent.
            string number = (string)request.data.toNumber;
            if (sdkCallHandling.IsCallServiceEnabled())
            {
                if (string.IsNullOrWhiteSpace(number))
                {
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Number not provided.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.BadRequest));
                } else
                {
                    // A number that is only whitespace never gets here; any other text is passed
                    // on as given, with no format check in this handler.
                    var call = callManager.CreateAndStartAudioCall(number);
                    // The reply data is an anonymous object holding success, a message and the
                    // call's basic details.
                    reply(WebSocketResponse.WithDynamicDataAndOK(
                        request.requestId,
                        new
                        {
                            success = true,
                            message = "Call started.",
                            call = call.BasicCallDetail()
                        },
                        WebSocketResponseStatusCode.OK));
                }
            } else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Call service not enabled.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

/*
 * Handles deny-call requests. The call id and an optional numeric reason are read from the request
 * data, and the call is looked up through sdkCallHandling. The client reason code is translated
 * into an SDK DenialReason, and the call is denied when its denial capability allows it. A lookup
 * failure is answered through the reply delegate with a NotFound code, a disallowed deny with a
 * Forbidden code, and a completed deny from the Deny callback.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;

using Avaya.ClientServices;

using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class DenyCallHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.DenyCall;
		public ISdkCallFeature sdkCallHandling { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        /// <summary>
        /// Maps client codes 0 to 3 onto Forbidden, TemporarilyUnavailable, Busy and Declined. Null
        /// returns Busy early. Any other value, such as 7 or -1, also yields Busy, because denial
        /// starts as Busy and no case overwrites it.
        /// </summary>
        public DenialReason ClientCodeToDenyReason(int? reasonCode)
        {
            if (!reasonCode.HasValue)
                return DenialReason.Busy;

            var denial = DenialReason.Busy;
            switch (reasonCode)
            {
                case 0:
                    denial = DenialReason.Forbidden;
                    break;
                case 1:
                    denial = DenialReason.TemporarilyUnavailable;
                    break;
                case 2:
                    denial = DenialReason.Busy;
                    break;
                case 3:
                    denial = DenialReason.Declined;
                    break;
            }

            return denial;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = request.data.callId;
            // reason is nullable, so a request that omits it still denies the call, with Busy.
            int? reason = request.data.reason;

            AuraPlugin.Types.Cls.sdk_classes.AppCall call = sdkCallHandling.GetCallFromCallId(callId);

            if (call != null)
            {
                if (call.DenialCapability.Allowed)
                {
                    // The mapped reason is held in a local so the callback reports the same value
                    // that was passed to Deny.
                    var denyReason = ClientCodeToDenyReason(reason);
                    call.Deny(denyReason, error =>
                    {
                        // On error the SDK error message replaces the success text entirely, and
                        // error == null becomes the success flag of the reply.
                        var resultMessage = $"Call denied as '{denyReason.ToString()}'.";
                        if (error != null)
                            resultMessage = error.Message;

                        reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                            error == null, resultMessage, WebSocketResponseStatusCode.OK)
                            .WithCodeIfError(error));
                    });
                }
                else
                {
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                    false, $"Deny is not allowed: {call.DenialCapability.DenialReason}",
                    WebSocketResponseStatusCode.OK)
                    .WithCode(WebSocketResponseStatusCode.Forbidden));
                }
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                        false, $"No call found with id: {callId}",
                        WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
            }

        }
    }
}

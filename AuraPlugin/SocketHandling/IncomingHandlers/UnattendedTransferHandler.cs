/*
 * Handles unattended-transfer requests. The call id and a target number string are read from the
 * request data, and the call is found through sdkCallHandling. When its transfer capability allows
 * it, the call is transferred to that number. Replies go through the reply delegate: from the
 * Transfer callback on the transfer path, or directly with a Forbidden or NotFound code otherwise.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class UnattendedTransferHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.UnattendedTransfer;
		public ISdkCallFeature sdkCallHandling { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = request.data.callId;
            // toNumber is forwarded to Transfer as is; only the call id is checked here, by the
            // lookup below.
            string toNumber = request.data.toNumber;

            AuraPlugin.Types.Cls.sdk_classes.AppCall call = sdkCallHandling.GetCallFromCallId(callId);

        if (call != null)
        {
            if (call.TransferCapability.Allowed)
            {
                // The target is a number string rather than a second call, so there is a single
                // lookup, and the not-found reply always names callId.
                call.Transfer(toNumber, (transferStatus, err) =>
                {
                    var resultMessage = $"Transfer status: {transferStatus} statusValue: {transferStatus}";
                    if (err != null)
                        resultMessage += $", error: {err.Message}";

                    // status is true only when err is null, while success carries the SDK's
                    // transfer status value unchanged.
                    reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
                        {
                            status = err == null,
                            success = transferStatus,
                            message = resultMessage
                        }, WebSocketResponseStatusCode.OK)
                    .WithCodeIfError(err));
                });
                }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                    false, $"Transfer is not allowed: {call.TransferCapability.DenialReason}.",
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

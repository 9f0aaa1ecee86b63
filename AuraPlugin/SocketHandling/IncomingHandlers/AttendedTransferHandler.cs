/*
 * Handles attended-transfer requests from the socket. The two call ids in the request data are
 * resolved through sdkCallHandling, and the first call is transferred onto the second when its
 * transfer capability allows it. Every outcome is answered through the reply delegate.
 * IsMatchingHandler lets a dispatcher pick this handler by comparing request.type with
 * RequestType. sdkCallHandling must be assigned before HandleRequest runs, because it is
 * dereferenced without a null check.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class AttendedTransferHandler : IRequestTypeHandler
		
    {
        public string RequestType { get; } = RequestTypes.AttendedTransfer;
		public ISdkCallFeature sdkCallHandling { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = request.data.callId;
            int toCallId = request.data.toCallId;

		// Both lookups run before any check, so the not-found branch can tell which id failed to
		// resolve.
		var call = sdkCallHandling.GetCallFromCallId(callId);
        var toCall = sdkCallHandling.GetCallFromCallId(toCallId);

        if (call != null && toCall != null)
        {
            // Only the source call's capability is consulted; when it is denied, its DenialReason
            // goes into the message and the reply is coded Forbidden.
            if (call.TransferCapability.Allowed)
            {
                call.Transfer(toCall, (transferStatus, err) =>
                {
                    var resultMessage = $"Transfer status: {transferStatus} statusValue: {transferStatus}";
                    if (err != null)
                        resultMessage += $", error: {err.Message}";

                    // The reply is sent only from this callback, not after Transfer returns.
                    // status is true only when err is null, and success carries the SDK transfer
                    // status as is.
                    reply(
                            WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
                            {
                                status = err == null,
                                success = transferStatus,
                                message = resultMessage
                            }, WebSocketResponseStatusCode.OK).WithCodeIfError(err)
                    );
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
            // When both lookups fail, callId is reported; e.g. callId 5 and toCallId 7 both
            // unknown yields "No call found with id: 5".
            var notFoundCallId = call == null ? callId : toCallId;
            reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                        false, $"No call found with id: {notFoundCallId}",
                        WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
        }

        }
    }
}

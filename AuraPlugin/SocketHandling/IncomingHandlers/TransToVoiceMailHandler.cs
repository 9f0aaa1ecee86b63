/*
 * Transfers a call to voicemail for a socket request. callId and toNumber are read from the
 * request data, the call is found through sdkCallHandling, and TransferToVoicemailCapability
 * decides whether TransferToVoicemail is started or a Forbidden reply with the denial reason is
 * sent. The transfer's callback replies with a data object instead of a text message; an unknown
 * id gets a NotFound reply.
 */
using System;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class TransToVoiceMailHandler: IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.TransferToVoiceMail;

        public ISdkCallFeature sdkCallHandling { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request) => request.type == RequestType;

        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = (int)request.data.callId;
            // toNumber is passed as is to TransferToVoicemail as the voicemail target.
            string vmNumber = (string)request.data.toNumber;
            var call = sdkCallHandling.GetCallFromCallId(callId);
            if (call != null)
            {
                if (call.TransferToVoicemailCapability.Allowed)
                {
                    call.TransferToVoicemail(
                        vmNumber,
                        (TransferStatus st, CallFailureException err) =>
                        {
                            reply(WebSocketResponse.WithDynamicDataAndOK(
                                request.requestId,
                                new
                                {
                                    success = err == null,
                                    transferStatus = st,
                                    transferStatusString = st.ToString()
                                },
                                WebSocketResponseStatusCode.OK
                            ).WithCodeIfError(err));
                        }
                    );
                }
                else
                {
                    reply(WebSocketResponse.WithSuccessAndMessage(
                        request.requestId,
                        false,
                        $"Transfer to voicemail is not allowed: {call.TransferToVoicemailCapability.DenialReason}.",
                        WebSocketResponseStatusCode.OK
                        ).WithCode(WebSocketResponseStatusCode.Forbidden)
                    );
                }
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(
                    request.requestId,
                    false,
                    $"No call found with id: {callId}",
                    WebSocketResponseStatusCode.OK
                    ).WithCode(WebSocketResponseStatusCode.NotFound)
                );
            }
        }
    }
}

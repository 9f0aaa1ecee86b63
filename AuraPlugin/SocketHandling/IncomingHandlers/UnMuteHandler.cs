/*
 * Unmutes a call's audio for a socket request by calling MuteAudio with false. After the callId is
 * resolved through sdkCallHandling, a call whose audio is not muted gets success at once, then
 * UnmuteCapability chooses between starting MuteAudio(false) and a Forbidden reply with the denial
 * reason. The reply for MuteAudio comes from its completion callback; an unknown id gets a
 * NotFound reply.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class UnMuteHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.Unmute;

        public ISdkCallFeature sdkCallHandling { get; set; }

        public bool IsMatchingHandler(WebSocketRequest request) => request.type == RequestType;

        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = (int)request.data.callId;
            var call = sdkCallHandling.GetCallFromCallId(callId);
            if (call != null)
            {
                // Checked before the capability, so a call whose audio is not muted reports
                // success even if unmuting would be denied.
                if (call.AudioMuted == false)
                {
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, true, "Call already unmuted.", WebSocketResponseStatusCode.OK));
                }
                else if (call.UnmuteCapability.Allowed)
                {
                    // false here means unmute; muting calls the same MuteAudio method with true.
                    call.MuteAudio(false, err =>
                    {
                        var message = "Call unmuted.";
                        if (err != null)
                        {
                            message = err.Message;
                        }

                        // success follows err == null and an error's message replaces "Call
                        // unmuted."; err is passed to WithCodeIfError.
                        reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, err == null, message, WebSocketResponseStatusCode.OK).WithCodeIfError(err));
                    });
                }
                else
                {
                    reply(
                        WebSocketResponse.WithSuccessAndMessage(
                            request.requestId, 
                            false, 
                            $"Unmute is not allowed: {call.UnmuteCapability.DenialReason}.", 
                            WebSocketResponseStatusCode.OK
                            ).WithCode(WebSocketResponseStatusCode.Forbidden)
                    );
                }
            }
            else
            {
                reply(
                    WebSocketResponse.WithSuccessAndMessage(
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

/*
 * Mutes a call's audio for a socket request. The callId is resolved through sdkCallHandling, and
 * the branches run in a set order: an already-muted call is answered with success at once, then
 * MuteCapability decides between starting MuteAudio(true) and a Forbidden reply with the denial
 * reason. For MuteAudio the reply is sent from its completion callback. An unknown id gets a
 * NotFound reply.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class MuteHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.Mute;

        public ISdkCallFeature sdkCallHandling { get; set; }

        public bool IsMatchingHandler(WebSocketRequest request) => request.type == RequestType;

        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int callId = (int)request.data.callId;
            var call = sdkCallHandling.GetCallFromCallId(callId);
            if (call != null)
            {
                // AudioMuted is checked before the capability, so a muted call reports success
                // even when muting would now be denied.
                if (call.AudioMuted)
                {
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, true, "Call already muted.", WebSocketResponseStatusCode.OK));
                }
                else if (call.MuteCapability.Allowed)
                {
                    call.MuteAudio(true, err =>
                    {
                        var message = "Call muted.";
                        if (err != null)
                        {
                            message = err.Message;
                        }

                        // A failed mute sends success false with err.Message as the text and
                        // passes err to WithCodeIfError; a null err keeps "Call muted."
                        reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, err == null, message, WebSocketResponseStatusCode.OK).WithCodeIfError(err));
                    });
                }
                else
                {
                    reply(
                        WebSocketResponse.WithSuccessAndMessage(
                            request.requestId,
                            false,
                            $"Mute is not allowed: {call.MuteCapability.DenialReason}.",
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

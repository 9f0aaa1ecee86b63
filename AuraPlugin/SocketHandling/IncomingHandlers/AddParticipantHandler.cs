/*
 * Handles an add-participant socket request by adding the call identified by toCallId to the
 * conference of the call identified by callId. Both ids are resolved through the injected
 * sdkCallHandling, which must be set before HandleRequest runs. Each branch replies through the
 * reply callback with the transport status OK. Failures are tagged Forbidden or NotFound through
 * WithCode, and SDK errors through WithCodeIfError.
 */
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class AddParticipantHandler : IRequestTypeHandler
    {
        public ISdkCallFeature sdkCallHandling
        {
            get; set;
        }
        public string RequestType { get; } = RequestTypes.AddParticipant;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            int id = request.data.callId;
            int toCallId = request.data.toCallId;

            AppCall call = sdkCallHandling.GetCallFromCallId(id);
            AppCall toCall = sdkCallHandling.GetCallFromCallId(toCallId);
            // Both calls must resolve; if either the source or the target is missing, control
            // falls through to the NotFound reply below.
            if (call != null && toCall != null)
            {
                if (call.Conference != null)
                {
                    // Permission is asked of the source call's conference before adding. A denied
                    // capability is reported with its DenialReason, and no add is attempted.
                    AppCapability capability = call.Conference.AddParticipantToCallCapability();
                    if (capability.Allowed)
                    {
                        // The reply is deferred to this completion callback, so HandleRequest
                        // returns before the outcome is known. A null err means success; otherwise
                        // err.Message replaces the default text and success is false.
                        call.Conference.AddParticipantFromCall(toCall, (err) =>
                        {
                            string msg = "Participant added.";
                            if (err != null)
                            {
                                msg = err.Message;
                            }
                            reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, (err == null),
                                msg, WebSocketResponseStatusCode.OK).WithCodeIfError(err));
                        });
                    }
                    else
                    {
                        reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                            $"Add participant is not allowed: {capability.DenialReason}.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.Forbidden));
                    }
                }
                else
                {
                    reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                        $"No conference found.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
                }
            }
            else
            {
                // Only the first missing id is reported: if callId 5 and toCallId 7 are both
                // unknown, the message names 5.
                int noCallId = (call == null) ? id : toCallId;
                reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                        $"No call found with id: {noCallId}", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

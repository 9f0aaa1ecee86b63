/*
 * Rejoins a call identified by the id in the request, using the SDK call's Join method. The
 * handler looks the call up through the call feature, checks the SDK join capability, and only
 * then joins. The reply is sent from Join's completion callback, with the status as data. A
 * missing call gets an immediate NotFound reply, and a denied capability gets an immediate
 * Forbidden reply.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Enums;
using Avaya.ClientServices;
using System;
using AuraPlugin.Helper;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class RecoverRemoteCallHandler : IRequestTypeHandler
    {
        public ISdkCallFeature sdkCallFeature { get; set; }
        public string RequestType { get; } = RequestTypes.RecoverRemoteCall;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // The id is cast to int before the lookup and is echoed back in the NotFound message.
            int callId = (int)request.data.callId;
            var call = sdkCallFeature.GetCallToRecover(callId);
            if (call != null)
            {
                if (call.JoinCapability.Allowed)
                {
                    // Success is true exactly when the callback's error is null. In that case the
                    // message stays as the recovered text. Otherwise the message becomes the
                    // error's Message and the error is handed to WithCodeIfError.
                    call.Join((status, error) =>
                    {
                        string message = "Call recovered.";
                        if (error != null)
                        {
                            message = error.Message;
                        }
                        reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
                        {
                            success = error == null,
                            data = status,
                            message = message
                        }, WebSocketResponseStatusCode.OK).WithCodeIfError(error));
                    });
                }
                else
                {
                    // The SDK's DenialReason is included so that the client can see why joining
                    // was refused.
                    reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false
                        , $"Join is not allowed: {call.JoinCapability.DenialReason}.", WebSocketResponseStatusCode.OK)
                        .WithCode(WebSocketResponseStatusCode.Forbidden));
                }
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, $"No call found with id: {callId}", WebSocketResponseStatusCode.OK)
                        .WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
    }
}

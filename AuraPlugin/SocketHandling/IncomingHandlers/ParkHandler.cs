/*
 * Handles park-call requests. The call feature service is fetched from sdkCallServices, and when
 * its park capability is allowed the service is asked to park, with no call id taken from the
 * request. The outcome is sent through the reply delegate from the ParkCall callback. A missing
 * service is answered with a NotFound code, and a denied capability with Forbidden plus the SDK's
 * denial reason.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class ParkHandler : IRequestTypeHandler
		
    {
        public string RequestType { get; } = RequestTypes.ParkCall;
		public ISdkCallServices sdkCallServices { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            Types.Cls.sdk_classes.AppCallFeatureService callFeaturesService = sdkCallServices.GetCallFeatureService();

        // The service is fetched per request and must be null-checked first, since the capability
        // check in the next branch dereferences it.
        if (callFeaturesService == null)
            reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                    false, "Call feature service is not available.", WebSocketResponseStatusCode.OK)
                    .WithCode(WebSocketResponseStatusCode.NotFound));
        else if (callFeaturesService.ParkCallCapability.Allowed)
        {
            callFeaturesService.ParkCall(error =>
            {
                var resultMessage = "Call parked.";

                // Failures report error.Reason rather than a message, and error == null becomes
                // the success flag passed to the reply.
                if (error != null)
                    resultMessage = $"Park failed: {error.Reason}.";

                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                            error == null, resultMessage, WebSocketResponseStatusCode.OK)
                            .WithCodeIfError(error));
            });
        }
        else
        {
            reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                false, $"Park is not allowed: {callFeaturesService.ParkCallCapability.DenialReason}.",
                WebSocketResponseStatusCode.OK)
                .WithCode(WebSocketResponseStatusCode.Forbidden));
        }

        }
    }
}

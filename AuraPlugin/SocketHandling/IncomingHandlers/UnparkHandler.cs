/*
 * Handles unpark requests. An extension string is read from the request data, and the call feature
 * service is obtained from sdkCallServices. When unparking is allowed, the service is asked to
 * unpark at that extension, and the reply is sent from its callback. A missing service yields a
 * NotFound-coded reply, and a disallowed unpark a Forbidden-coded one carrying the denial reason.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class UnParkHandler : IRequestTypeHandler
		
    {
        public string RequestType { get; } = RequestTypes.UnparkCall;
		public ISdkCallServices sdkCallServices { get; set; }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // The extension is read before the service check and forwarded to UnparkCall without
            // validation here.
            string extension = request.data.extension;
			
		Types.Cls.sdk_classes.AppCallFeatureService callFeaturesService = sdkCallServices.GetCallFeatureService();
		
        // The null check must come before the capability read in the next branch, which
        // dereferences the service.
        if (callFeaturesService == null)
            reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                    false, "Call feature service is not available.", WebSocketResponseStatusCode.OK)
                    .WithCode(WebSocketResponseStatusCode.NotFound));
		else if (callFeaturesService.UnparkCallCapability.Allowed)
		{
        	callFeaturesService.UnparkCall(extension, error =>
            {
                var resultMessage = "Call unparked.";

                // Failures report error.Reason, and success is error == null, so the one callback
                // serves both outcomes.
                if (error != null)
                    resultMessage = $"Unpark failed: {error.Reason}.";

                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                            error == null, resultMessage, WebSocketResponseStatusCode.OK)
                            .WithCodeIfError(error));
            });
		}
        else
        {
            reply(WebSocketResponse.WithSuccessAndMessage(request.requestId,
                false, $"Unpark is not allowed: {callFeaturesService.UnparkCallCapability.DenialReason}.",
                WebSocketResponseStatusCode.OK)
                .WithCode(WebSocketResponseStatusCode.Forbidden));
        }

        }
    }
}

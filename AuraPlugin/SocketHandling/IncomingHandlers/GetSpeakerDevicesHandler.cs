/*
 * Lists the available speakers for a client request through the injected sdkMediaFeature, after
 * checking that the media service exists.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetSpeakerDevicesHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.GetSpeakerDevices;
        public ISdkMediaFeature sdkMediaFeature
        {
            get; set;
        }
        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            var mediaService = sdkMediaFeature.GetMediaService();
            if (mediaService != null)
            {
                // GetAllSpeakers does not take the media service, which is only tested for null.
                // Its result is passed through under data as an untyped object.
                object speakers = sdkMediaFeature.GetAllSpeakers();

                reply.Invoke(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
                {
                    success = true,
                    message = "Speakers",
                    data = speakers
                }, WebSocketResponseStatusCode.OK));
            }
            else
            {
                // This failure reply keeps only the OK status and attaches no NotFound code, so
                // clients see success false without the code the set handlers add.
                reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                   "Media service is not available.", WebSocketResponseStatusCode.OK));
            }
        }
    }
}

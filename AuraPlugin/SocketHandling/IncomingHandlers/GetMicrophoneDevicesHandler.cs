/*
 * Lists the available microphones for a client request. The injected sdkMediaFeature is used both
 * to check that a media service exists and to fetch the devices.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetMicrophoneDevicesHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.GetMicrophoneDevice;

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
            // The media service is only null-tested here and not passed on. Without it, the
            // request fails with NotFound instead of listing devices.
            if (mediaService != null)
            {
                // The devices come back as an untyped object and are placed unchanged under data.
                object microphones = sdkMediaFeature.GetAllMicrophones();

                reply.Invoke(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new
                {
                    success = true,
                    message = "Microphones",
                    data = microphones
                }, WebSocketResponseStatusCode.OK));
            }
            else
            {
                reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                    "Media service is not available.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
            }
        }
      
    }
}

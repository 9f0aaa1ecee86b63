/*
 * Switches the active microphone to the device whose guid the client sends. The injected
 * sdkMediaFeature supplies the media service, resolves the guid to an SDK device and applies it.
 * Service availability is checked before the lookup, so a missing service and an unknown guid give
 * different NotFound messages.
 */
using Avaya.ClientServices.Media;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class SetMicrophoneDeviceHandler : IRequestTypeHandler
    {
        public string RequestType { get; } = RequestTypes.SetMicrophoneDevice;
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
            string guid = request.data.guid;
            var mediaService = sdkMediaFeature.GetMediaService();
            if (mediaService != null)
            {
                // The lookup runs only once a media service exists; a null result means no device
                // matched the guid.
                var mic = sdkMediaFeature.GetMicrophoneByGuidFromSDK(guid);
                if (mic != null)
                {
                    // The media service fetched above is passed in, so the instance that was
                    // checked is the one changed.
                    sdkMediaFeature.SetMicrophone(mediaService, mic);
                    reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, true,
                   "Microphone set to " + mic.Name + ".", WebSocketResponseStatusCode.OK));
                }
                else
                {
                    // String concatenation turns a null guid into empty text, giving "Microphone
                    // not found with guid: .".
                    reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                   "Microphone not found with guid: " + guid + ".", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
                }
            }
            else
            {
                reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                "Media service is not available.", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));

            }
        }
    }
}

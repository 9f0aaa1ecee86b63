/*
 * Sets the microphone volume from the request's volume value, but only when the SDK media service
 * is present. The reply then carries success true and echoes the value in its message. Without the
 * service, it replies with success false and sets no extra code.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class SetMicrophoneVolumeHandler : IRequestTypeHandler
    {
        public ISdkMediaFeature sdkMediaFeature { get; set; }
        public string RequestType { get; } = RequestTypes.SetMicrophoneVolume;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // The volume is read before the service check, so it is cast even when the reply turns
            // out to be the unavailable message. It is passed on with no range check here.
            var volume = (int)request.data.volume;
            var mediaService = sdkMediaFeature.GetMediaService();
            if (mediaService != null)
            {
                sdkMediaFeature.SetMicrophoneVolume(volume);
                reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new { success = true, message = $"setMicrophoneDevice: {volume}" }, WebSocketResponseStatusCode.OK));
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Media service is not available.", WebSocketResponseStatusCode.OK));
            }
        }
    }
}

/*
 * Reads the current speaker volume through the media feature, but only when the SDK media service
 * is present. The value goes into both the message text and the data field. Without the service,
 * the handler replies with success false and sets no extra code.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetSpeakerVolumeHandler : IRequestTypeHandler
    {
        public ISdkMediaFeature sdkMediaFeature { get; set; }
        public string RequestType { get; } = RequestTypes.GetSpeakerVolume;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            var mediaService = sdkMediaFeature.GetMediaService();
            if (mediaService != null)
            {
                // The volume is returned as the media feature reports it, with no scaling or range
                // check here.
                var volume = sdkMediaFeature.GetSpeakerVolume();
                reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new { success = true, message = $"getSpeakerVolume: {volume}", data = volume }, WebSocketResponseStatusCode.OK));
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Media service is not available.", WebSocketResponseStatusCode.OK));
            }
        }
    }
}

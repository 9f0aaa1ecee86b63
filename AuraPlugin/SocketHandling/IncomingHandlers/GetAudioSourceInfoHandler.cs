/*
 * Answers a request for audio source details. When the SDK media service exists, the reply carries
 * success true with the media feature's AudioSourceInfo result as data. Otherwise it replies with
 * success false and a message that the media service is not available, without setting an extra
 * code.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Enums;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class GetAudioSourceInfoHandler : IRequestTypeHandler
    {
        public ISdkMediaFeature sdkMediaFeature { get; set; }
        public string RequestType { get; } = RequestTypes.GetAudioSourceInfo;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }
        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // The media service object is used only as an availability check. The data itself
            // comes from the media feature.
            var mediaService = sdkMediaFeature.GetMediaService();
            if (mediaService != null)
            {
                var audioSourceInfo = sdkMediaFeature.AudioSourceInfo();
                reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new { success = true, message = $"getAudioSourceInfo success", data = audioSourceInfo }, WebSocketResponseStatusCode.OK));
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Media service is not available.", WebSocketResponseStatusCode.OK));
            }
        }
    }
}

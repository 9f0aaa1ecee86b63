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
            var obj = sdkMediaFeature.GetMediaService();
            if (obj != null)
            {
                var list = sdkMediaFeature.AudioSourceInfo();
                reply(WebSocketResponse.WithDynamicDataAndOK(request.requestId, new { success = true, message = $"getAudioSourceInfo success", data = list }, WebSocketResponseStatusCode.OK));
            }
            else
            {
                reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, false, "Media service is not available.", WebSocketResponseStatusCode.OK));
            }
        }
    }
}

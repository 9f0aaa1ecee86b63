/*
 * Switches the active speaker to the device whose guid the client sends. The injected
 * sdkMediaFeature provides the media service, resolves the guid to an SDK speaker and applies it,
 * with the service checked before the lookup.
 */
using System;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class SetSpeakerDeviceHandler : IRequestTypeHandler
    {

        public string RequestType { get; } = RequestTypes.SetSpeakerDevice;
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
                // Runs only after the media service check. A null result means no speaker matched,
                // which is reported with the guid echoed back.
                var speaker = sdkMediaFeature.GetSpeakerByGuidFromSDK(guid);
                if (speaker != null)
                {
                    // The checked media service instance is passed to SetSpeaker, and the success
                    // message names the chosen device.
                    sdkMediaFeature.SetSpeaker(mediaService, speaker);
                    reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, true,
                   "Speaker set to " + speaker.Name + ".", WebSocketResponseStatusCode.OK));
                }
                else
                {
                    // A null guid concatenates as empty text, so the message ends with "guid: .".
                    reply.Invoke(WebSocketResponse.WithSuccessAndMessage(request.requestId, false,
                   "Speaker not found with guid: " + guid + ".", WebSocketResponseStatusCode.OK).WithCode(WebSocketResponseStatusCode.NotFound));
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

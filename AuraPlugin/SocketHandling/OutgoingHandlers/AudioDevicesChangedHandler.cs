/*
 * Answers an audio-devices-changed event by reading the current audio source information from the
 * injected media feature and sending it to the client under audioDevices; the event args are not
 * read.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices.Media;
using System;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    public class AudioDevicesChangedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.AudioDevicesChanged;

        /// <summary>
        /// Must be assigned before HandleEvent runs, since HandleEvent calls it without a null
        /// check.
        /// </summary>
        public ISdkMediaFeature sdkMediaFeature { get;  set; }

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            object audioSourceInfo = sdkMediaFeature.AudioSourceInfo();
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new { audioDevices = audioSourceInfo}, ResponseType));
        }
    }

}

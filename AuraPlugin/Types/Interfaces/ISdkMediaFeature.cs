/*
 * Selects microphones and speakers and sets their volumes through the SDK media service, with a
 * notifier for device changes. Device lists and source info are returned untyped, as object.
 */
using AuraPlugin.SocketHandling;
using Avaya.ClientServices.Media;
using static System.Collections.Specialized.BitVector32;

namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkMediaFeature
    {
        DeviceChangeNotifier DeviceChangeNotifier { get; }
        MediaServicesInstance GetMediaService();
        object AudioSourceInfo();

        object GetAllMicrophones();
        /// <summary>
        /// Takes the media service as an argument, so callers can pass the instance that
        /// GetMediaService returns.
        /// </summary>
        void SetMicrophone(MediaServicesInstance mediaService, MicrophoneDevice microphoneDevice);
        int GetMicrophoneVolume();
        /// <summary>
        /// The parameter name marks 255 as the top of the volume scale, and the bool gives the
        /// outcome.
        /// </summary>
        bool SetMicrophoneVolume(int volumeMax255);
        /// <summary>
        /// Looks up a device by its GUID given as a string.
        /// </summary>
        MicrophoneDevice GetMicrophoneByGuidFromSDK(string guid);

        object GetAllSpeakers();
        void SetSpeaker(MediaServicesInstance mediaService, SpeakerDevice speakerDevice);
        int GetSpeakerVolume();
        bool SetSpeakerVolume(int volumeMax255);
        SpeakerDevice GetSpeakerByGuidFromSDK(string guid);
    }
}

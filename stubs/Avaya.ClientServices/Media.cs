// Stand-in for the Avaya Client SDK and the Aura servers behind it: media services. Audio has two
// microphones and two speakers (the first of each the default) whose selection and gains are kept for
// the process; video and cameras have only the members that callers use (no camera, no video channel).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Avaya.ClientServices.Media
{
    /// <summary>
    /// Builds media services around a lookup of the current user. Microphone and speaker selections
    /// are matched by GUID against fixed static lists, and an unknown or null device leaves the
    /// selection as it was. Gains of 0 to 255 are stored on the selected device itself, so
    /// selecting a device again brings back its own gain. Mute states are read through the user's
    /// active call, and the video interface's sink and source lookups return null.
    /// </summary>
    public enum AudioCodec
    {
    }

    public class MediaServicesInstance
    {
        private readonly AudioInterface audio;
        private readonly VideoInterface video = new VideoInterface();
        private readonly Device device = new Device();

        internal MediaServicesInstance(Func<User> user)
        {
            audio = new AudioInterface(user);
        }

        public AudioInterface getAudioInterface() => audio;

        public VideoInterface getVideoInterface() => video;

        public Device getDeviceInterface() => device;
    }

    public class Device
    {
        internal Device()
        {
        }
    }

    public abstract class AudioDevice
    {
        internal AudioDevice(string name, string guid, bool isDefault, bool isBuiltIn)
        {
            Name = name;
            GUID = guid;
            isDefaultCommunicationsDevice = isDefault;
            isDefaultConsoleDevice = isDefault;
            isDefaultMultimediaDevice = isDefault;
            this.isBuiltIn = isBuiltIn;
        }

        public string Name { get; }
        public string GUID { get; }
        public bool isDefaultCommunicationsDevice { get; }
        public bool isDefaultConsoleDevice { get; }
        public bool isDefaultMultimediaDevice { get; }
        public bool isBuiltIn { get; }

        /// <summary>The gain, 0-255, kept per device.</summary>
        internal int Gain { get; set; } = 128;
    }

    public class MicrophoneDevice : AudioDevice
    {
        internal MicrophoneDevice(string name, string guid, bool isDefault, bool isBuiltIn)
            : base(name, guid, isDefault, isBuiltIn)
        {
        }
    }

    public class SpeakerDevice : AudioDevice
    {
        internal SpeakerDevice(string name, string guid, bool isDefault, bool isBuiltIn)
            : base(name, guid, isDefault, isBuiltIn)
        {
        }
    }

    public class AudioInterface
    {
        // The machine's audio endpoints: the same for every client in the process.
        private static readonly object Gate = new object();
        private static readonly MicrophoneDevice[] AllMicrophones =
        {
            new MicrophoneDevice("Built-in Microphone", "{6f1c2a10-0d4e-4b1a-9a53-1c2f00000001}", true, true),
            new MicrophoneDevice("Headset Microphone", "{6f1c2a10-0d4e-4b1a-9a53-1c2f00000002}", false, false)
        };
        private static readonly SpeakerDevice[] AllSpeakers =
        {
            new SpeakerDevice("Built-in Speakers", "{7a2d3b20-1e5f-4c2b-8b64-2d3000000001}", true, true),
            new SpeakerDevice("Headset Earphones", "{7a2d3b20-1e5f-4c2b-8b64-2d3000000002}", false, false)
        };
        private static MicrophoneDevice selectedMicrophone = AllMicrophones[0];
        private static SpeakerDevice selectedSpeaker = AllSpeakers[0];

        private readonly Func<User> user;

        internal AudioInterface(Func<User> user)
        {
            this.user = user;
        }

        public IEnumerable<MicrophoneDevice> Microphones => AllMicrophones.ToList();

        public IEnumerable<SpeakerDevice> Speakers => AllSpeakers.ToList();

        public void selectMicrophone(MicrophoneDevice microphone)
        {
            MicrophoneDevice found = AllMicrophones.FirstOrDefault(m => m.GUID == microphone?.GUID);
            if (found != null)
            {
                lock (Gate)
                {
                    selectedMicrophone = found;
                }
            }
        }

        public void selectSpeaker(SpeakerDevice speaker)
        {
            SpeakerDevice found = AllSpeakers.FirstOrDefault(s => s.GUID == speaker?.GUID);
            if (found != null)
            {
                lock (Gate)
                {
                    selectedSpeaker = found;
                }
            }
        }

        public int getMicrophoneGain()
        {
            lock (Gate)
            {
                return selectedMicrophone.Gain;
            }
        }

        public bool setMicrophoneGain(int gain)
        {
            if (gain < 0 || gain > 255)
            {
                return false;
            }
            lock (Gate)
            {
                selectedMicrophone.Gain = gain;
            }
            return true;
        }

        public int getSpeakerGain()
        {
            lock (Gate)
            {
                return selectedSpeaker.Gain;
            }
        }

        public bool setSpeakerGain(int gain)
        {
            if (gain < 0 || gain > 255)
            {
                return false;
            }
            lock (Gate)
            {
                selectedSpeaker.Gain = gain;
            }
            return true;
        }

        /// <summary>The microphone is muted while the user's active call has its audio muted.</summary>
        public bool isMuted() => user()?.CallService.ActiveCall?.AudioMuted ?? false;

        /// <summary>The speaker is silent while the user's active call has its speaker silenced.</summary>
        public bool getSpeakerMute() => user()?.CallService.ActiveCall?.SpeakerSilenced ?? false;
    }

    public class VideoInterface
    {
        internal VideoInterface()
        {
        }

        /// <summary>No video channel is ever opened, so there is no sink for any channel id.</summary>
        public VideoSink getLocalVideoSink(int channelId) => null;

        public VideoSource getRemoteVideoSource(int channelId) => null;
    }

    public class VideoSink
    {
    }

    public class VideoSource
    {
        internal VideoSink Sink { get; private set; }

        public void setVideoSink(VideoSink sink)
        {
            Sink = sink;
        }
    }

    public class VideoChannel
    {
        public int ChannelId { get; internal set; }
        public bool IsEnabled { get; internal set; }
    }

    public class VideoRenderer2
    {
    }

    public class CameraDevice
    {
    }

    /// <summary>The machine has no camera.</summary>
    public class CameraVideoSource : VideoSource
    {
        public List<CameraDevice> Cameras { get; } = new List<CameraDevice>();

        internal VideoSink PreviewSink { get; private set; }

        public void setPreviewVideoSink(VideoSink sink)
        {
            PreviewSink = sink;
        }

        public void Stop()
        {
        }
    }
}

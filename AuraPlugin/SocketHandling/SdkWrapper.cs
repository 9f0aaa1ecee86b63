/*
 * Adapts the Avaya client SDK, reached through the static SDKManager and ContactManager, into
 * plugin-side App* objects and anonymous result objects for ISdkWrapper callers. Most lookups go
 * through GetUserInstanceFromSDK, so when there is no user the ?. chain passes null on to the
 * FromSDK converters. Audio members read and write the shared SDKManager.audioInterface and the
 * cached device lists. The wrapper also remembers the last microphone and speaker it selected, so
 * AudioSourceInfo can report them in place of the SDK defaults. StartClient clears that memory,
 * and both it and RestartClient run SDK startup through uiThreadExecutor, so that property and
 * logger must be set before those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AuraPlugin.Helper;
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices.Media;
using Avaya.ClientServices;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;

namespace AuraPlugin.SocketHandling
{
    public class SdkWrapper : ISdkWrapper
    {
        public IAuraLogger logger { get; set; }
        public IUIThreadExecutor uiThreadExecutor { get; set; }
        /// <summary>
        /// Set once in the constructor and registered there with the Core Audio enumerator; callers
        /// can only read it.
        /// </summary>
        public DeviceChangeNotifier DeviceChangeNotifier { get; private set; }
        /// <summary>
        /// Kept in a field for the object's lifetime because the endpoint callback is registered on
        /// this enumerator instance.
        /// </summary>
        private MMDeviceEnumerator deviceEnumerator;

        /// <summary>
        /// Holds the device last passed to SetMicrophone. Null means nothing has been chosen since
        /// construction or the last StartClient, and AudioSourceInfo then uses the SDK default
        /// microphone.
        /// </summary>
        private AudioDevice lastSelectedMic = null;
        private AudioDevice lastSelectedSpeaker = null;

        public SdkWrapper()
        {
            DeviceChangeNotifier = new DeviceChangeNotifier();
            deviceEnumerator = new MMDeviceEnumerator();
            // Makes Windows Core Audio deliver endpoint events, such as a device added, removed or
            // made default, to the notifier.
            deviceEnumerator.RegisterEndpointNotificationCallback(DeviceChangeNotifier);
        }

        #region SDK_CLIENT
        /// <summary>
        /// Only drops the static references held by SDKManager; nothing is called on the SDK
        /// objects themselves.
        /// </summary>
        public void ClearClientAndUserInstance()
        {
            SDKManager.UserInstance = null;
            SDKManager.ClientInstance = null;
        }
        #endregion SDK_CLIENT

        #region CALL_SERVICE
        public AppCall GetCallFromCallId(int? callId)
        {
            return AppCall.FromSDK(GetUserInstanceFromSDK()?.CallService.Calls.FirstOrDefault(c => c.CallId == callId));
        }

        public AppCall GetCallToRecover(int callId)
        {
            // Matches only a call that was never answered and is still CS_IDLE. An answered or
            // active call with the same id leaves FirstOrDefault returning null.
            return AppCall.FromSDK(GetUserInstanceFromSDK()?.CallService.Calls.FirstOrDefault(c => c.CallId == callId && !c.Answered && c.State == CallState.CS_IDLE));
        }
        #endregion CALL_SERVICE

        #region MEDIA_FEATURE
        public MediaServicesInstance GetMediaService()
        {
            return SDKManager.mediaServices;
        }

        public object AudioSourceInfo()
        {
            SDKManager instance = SDKManager.GetInstance();
            // The device is matched by GUID against the cached list, using the wrapper's own
            // selection when there is one and the SDK default otherwise.
            MicrophoneDevice currentMicrophone = instance.lastMicrophoneList.FirstOrDefault(c => c.GUID == (lastSelectedMic ?? instance.defaultMicrophone).GUID);
            SpeakerDevice currentSpeaker = instance.lastSpeakerList.FirstOrDefault(c => c.GUID == (lastSelectedSpeaker ?? instance.defaultSpeaker).GUID);

            // Combines live gain and mute values from the SDK with the cached device lists. The
            // two list entries are the same output that GetAllMicrophones and GetAllSpeakers
            // return.
            return new
            {
                microphone_volume = GetMicrophoneVolume(),
                microphone_mute = SDKManager.audioInterface.isMuted(),
                speaker_volume = GetSpeakerVolume(),
                speaker_mute = SDKManager.audioInterface.getSpeakerMute(),
                microphone_device_details = currentMicrophone.BasicAudioDeviceDetails(),
                speaker_device_details = currentSpeaker.BasicAudioDeviceDetails(),
                microphone_devices = GetAllMicrophones(),
                speaker_devices = GetAllSpeakers()
            };
        }
        #endregion MEDIA_FEATURE

        #region MEDIA_FEATURE_MICROPHONE
        public object GetAllMicrophones()
        {
            SDKManager instance = SDKManager.GetInstance();
            // Reads the cached list rather than enumerating devices again. ToList gives the caller
            // a snapshot taken at the time of the call.
            return instance.lastMicrophoneList.Select(c => c.BasicAudioDeviceDetails()).ToList();
        }

        public void SetMicrophone(MediaServicesInstance mediaService, MicrophoneDevice microphoneDevice)
        {
            AudioInterface audioInterface = mediaService.getAudioInterface();
            // The choice is recorded before the SDK call, so it is kept even if selectMicrophone
            // throws.
            lastSelectedMic = microphoneDevice;
            audioInterface.selectMicrophone(microphoneDevice);
        }

        public int GetMicrophoneVolume()
        {
            return SDKManager.audioInterface.getMicrophoneGain();
        }

        /// <summary>
        /// The value goes to the SDK with no range check here, and the SDK's bool result is
        /// returned unchanged.
        /// </summary>
        public bool SetMicrophoneVolume(int volumeMax255)
        {
            return SDKManager.audioInterface.setMicrophoneGain(volumeMax255);
        }


        /// <summary>
        /// Ordinal string match on GUID. Returns null when the device is not in the cached list.
        /// </summary>
        public MicrophoneDevice GetMicrophoneByGuidFromSDK(string guid)
        {
            return SDKManager.GetInstance().lastMicrophoneList.FirstOrDefault(m => m.GUID == guid);
        }
        #endregion MEDIA_FEATURE_MICROPHONE

        #region MEDIA_FEATURE_SPEAKER
        public object GetAllSpeakers()
        {
            SDKManager instance = SDKManager.GetInstance();
            return instance.lastSpeakerList.Select(c => c.BasicAudioDeviceDetails()).ToList();
        }

        public void SetSpeaker(MediaServicesInstance mediaService, SpeakerDevice speakerDevice)
        {
            AudioInterface audioInterface = mediaService.getAudioInterface();
            // As with the microphone, the choice is remembered before selectSpeaker runs, for use
            // by AudioSourceInfo.
            lastSelectedSpeaker = speakerDevice;
            audioInterface.selectSpeaker(speakerDevice);
        }

        public int GetSpeakerVolume()
        {
            return SDKManager.audioInterface.getSpeakerGain();
        }

        public bool SetSpeakerVolume(int volumeMax255)
        {
            return SDKManager.audioInterface.setSpeakerGain(volumeMax255);
        }


        /// <summary>
        /// Ordinal GUID match against the cached speaker list, with null when nothing matches.
        /// </summary>
        public SpeakerDevice GetSpeakerByGuidFromSDK(string guid)
        {
            return SDKManager.GetInstance().lastSpeakerList.FirstOrDefault(m => m.GUID == guid);
        }
        #endregion MEDIA_FEATURE_SPEAKER

        #region CALL_SERVICE
        /// <summary>
        /// Is Call Service enabled for this extension.
        /// </summary>
        public bool IsCallServiceEnabled()
        {
            // True only when a user exists and the converted call service is non-null.
            return GetCallService() != null;
        }

        /// <summary>
        /// Get Converted Call Service. If call service is not available, null will be returned!
        /// </summary>
        public AppCallService GetCallService()
        {
            return AppCallService.FromSDK(GetUserInstanceFromSDK()?.CallService);
        }
        #endregion CALL_SERVICE

        #region CALL_LOG_SERVICE
        /// <summary>
        /// Get Converted CallLog Service.
        /// </summary>
        public AppCallLogService GetCallLogService()
        {
            return AppCallLogService.FromSDK(GetUserInstanceFromSDK()?.CallLogService);
        }
        #endregion CALL_LOG_SERVICE

        #region CALL_FEATURE_SERVICE
        /// <summary>
        /// Get Converted CallFeature Service.
        /// </summary>
        public AppCallFeatureService GetCallFeatureService()
        {
            return AppCallFeatureService.FromSDK(GetUserInstanceFromSDK()?.CallFeatureService);
        }

        #endregion CALL_FEATURE_SERVICE

        #region VOICEMAIL_SERVICE
        /// <summary>
        /// Get VoicemailNumber. If voicemail number is not available, null will be returned!
        /// </summary>
        public string GetVoicemailNumber()
        {
            User user = GetUserInstanceFromSDK();
            // The enabled status is checked before VoiceMessagingService is read, so a missing
            // user or a disabled service gives null.
            if (user != null && user.VoiceMessagingServiceStatus.IsEnabled)
            {
                return user.VoiceMessagingService.VoicemailNumber;
            }
            return null;
        }
        public object GetVoiceMessagingStatus()
        {
            User user = GetUserInstanceFromSDK();
            if (user != null && user.VoiceMessagingServiceStatus.IsEnabled)
            {
                return new
                {
                    message_waiting = user.VoiceMessagingService.VoiceMessagingStatus.MessageWaiting,
                    new_message_count = user.VoiceMessagingService.VoiceMessagingStatus.MessageAccount
                };
            }
            return null;
        }
        #endregion VOICEMAIL_SERVICE
        #region USER_INSTANCE
        private User GetUserInstanceFromSDK()
        {
            // Every user-dependent member of this class reads the SDK user through this single
            // accessor.
            return SDKManager.GetUser();
        }

        public AppUser GetUserInstance()
        {
            return AppUser.FromSDK(GetUserInstanceFromSDK());
        }
        #endregion USER_INSTANCE

        #region CLIENT_INSTANCE
        private Client GetClientInstanceFromSDK()
        {
            return SDKManager.ClientInstance;
        }

        public AppClient GetClientInstance()
        {
            return AppClient.FromSDK(GetClientInstanceFromSDK());
        }

        public void RemoveUser()
        {
            // Passes the current user even when it is null.
            SDKManager.GetInstance().RemoveUser(GetUserInstanceFromSDK());
        }

        public void ShutdownClient()
        {
            SDKManager.GetInstance().ShutdownClient();
        }

        /// <summary>
        /// With an existing client, the user is removed and the client is restarted on the main
        /// thread, and the remembered devices are kept. Without a client, the full StartClient path
        /// runs, and that path clears them.
        /// </summary>
        public void RestartClient()
        {
            if (SDKManager.ClientInstance != null)
            {
                User user = GetUserInstanceFromSDK();
                if (user != null)
                {
                    SDKManager.GetInstance().RemoveUser(user);
                }

                // Exceptions that reach this point are logged and not rethrown, so RestartClient
                // returns normally.
                try
                {
                    uiThreadExecutor.RunInMainThread(() =>
                    {
                        SDKManager.GetInstance().RestartClient();
                    });
                }
                catch (Exception ex)
                {
                    logger.LogError("Error occurred while restarting client.", ex);
                }
            }
            else
            {
                StartClient();
            }
        }

        public void StartClient()
        {
            // Cleared so that AudioSourceInfo falls back to the new client's default devices.
            lastSelectedMic = lastSelectedSpeaker = null;
            uiThreadExecutor.RunInMainThread(() =>
            {
                // Both steps share one main-thread delegate, so user configuration is applied only
                // after StartClient has returned.
                SDKManager.GetInstance().StartClient();
                SDKManager.GetInstance().SetUserConfiguration();
            });
        }
        #endregion CLIENT_INSTANCE

        #region CONTACT_SERVICE
        public List<AppContact> GetContacts()
        {
            return ContactManager.ContactList.Select(AppContact.FromSDK).ToList();
        }
        #endregion CONTACT_SERVICE
    }
}

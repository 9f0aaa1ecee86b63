/*
 * Holds the text a web client may send in the type field of a WebSocketRequest, one constant per
 * request kind, in lower snake case. The C# names are only handles and the string values are what
 * travel on the socket. Editing a value changes which client messages match, while renaming a
 * constant does not. Because they are const, the values are copied at compile time into any
 * assembly that uses them, so such assemblies must be rebuilt after a change.
 */
namespace AuraPlugin.Types.Cls
{
    /// <summary>
    /// Request types (the 'type' of a WebSocketRequest) that a web client sends.
    /// </summary>
    public class RequestTypes
    {
        public const string AddParticipant = "add_participant";
        public const string AddRemoteAddressDigit = "add_remote_address_digit";
        public const string AnswerCall = "answer_call";
        public const string AttendedTransfer = "attended_transfer";
        /// <summary>
        /// The entries ending in Win also end in _win in their wire text.
        /// </summary>
        public const string CanAccessMicrophoneWin = "can_access_microphone_win";
        public const string DeleteAllCallLogs = "delete_all_call_logs";
        public const string DeleteCallLogs = "delete_call_logs";
        public const string DenyCall = "deny_call";
        public const string EndCall = "end_call";
        public const string ExportDebugLog = "export_debug_log";
        public const string GetAllCalls = "get_all_calls";
        public const string GetAudioSourceInfo = "get_audio_source_info";
        public const string GetCallCapabilities = "get_call_capabilities";
        public const string GetCallLogServiceCapabilities = "get_call_log_service_capabilities";
        public const string GetCallLogs = "get_call_logs";
        public const string GetCallServiceCapabilities = "get_call_service_capabilities";
        public const string GetConferenceCapabilities = "get_conference_capabilities";
        public const string GetContacts = "get_contacts";
        public const string GetLoginStatus = "get_login_status";
        public const string GetMicrophoneDevice = "get_microphone_device";
        public const string GetMicrophoneVolume = "get_microphone_volume";
        public const string GetSpeakerDevices = "get_speaker_devices";
        public const string GetSpeakerVolume = "get_speaker_volume";
        public const string GetUserServicesStatus = "get_user_services_status";
        public const string GetVoiceMessagingStatus = "get_voice_messaging_status";
        public const string GetVoicemailNumber = "get_voicemail_number";
        public const string HoldCall = "hold_call";
        public const string IgnoreCall = "ignore_call";
        public const string Login = "login";
        public const string Logout = "logout";
        public const string MakeCall = "make_call";
        public const string Mute = "mute";
        public const string ParkCall = "park_call";
        public const string Ping = "ping";
        public const string RecoverRemoteCall = "recover_remote_call";
        public const string SetMicrophoneDevice = "set_microphone_device";
        public const string SetMicrophoneVolume = "set_microphone_volume";
        public const string SetSpeakerDevice = "set_speaker_device";
        public const string SetSpeakerVolume = "set_speaker_volume";
        public const string TransferToVoiceMail = "transfer_to_voice_mail";
        public const string UnattendedTransfer = "unattended_transfer";
        public const string UnholdCall = "unhold_call";
        public const string Unmute = "unmute";
        public const string UnparkCall = "unpark_call";
        public const string openMicrophoneOSPermissionSettingWin = "open_microphone_os_permission_setting_win";
    }
}

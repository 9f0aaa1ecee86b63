/*
 * Holds the text this program puts in the type field of a WebSocketResponse, one value per
 * response or event kind. A client tells messages apart by this text, so changing a value alters
 * what clients must match. As const values they are compiled into each assembly that uses them.
 */
namespace AuraPlugin.Types.Cls
{
    /// <summary>
    /// Response and event types (the 'type' of a WebSocketResponse) sent to the web clients.
    /// </summary>
    public class ResponseTypes
    {
        public const string AudioDevicesChanged = "audio_devices_changed";
        public const string CallCapabilitiesChanged = "call_capabilities_changed";
        public const string CallLogAdd = "call_log_add";
        public const string CallLogCapabilitiesChanged = "call_log_capabilities_changed";
        public const string CallLogLoad = "call_log_load";
        public const string CallLogRemove = "call_log_remove";
        public const string CallLogUpdate = "call_log_update";
        public const string CallServiceCapabilitiesChanged = "call_service_capabilities_changed";
        public const string CallUpdated = "call_updated";
        public const string ContactAdd = "contact_add";
        public const string ContactLoad = "contact_load";
        public const string ContactRemove = "contact_remove";
        public const string ContactUpdate = "contact_update";
        public const string LoginStatusUpdate = "login_status_update";
        public const string MissIncomingCall = "miss_incoming_call";
        public const string Pong = "pong";
        public const string ReceiveIncomingCall = "receive_incoming_call";
        public const string Reply = "reply";
        public const string VoiceMessagingServiceStatusChanged = "voice_messaging_service_status_changed";
        public const string VoiceMessagingStatusChanged = "voice_messaging_status_changed";
        public const string VoicemailNumberChanged = "voicemail_number_changed";
    }
}

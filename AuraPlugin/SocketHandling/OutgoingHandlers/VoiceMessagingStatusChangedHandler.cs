/*
 * Carries voice messaging changes to the client through three handlers. The status-changed handler
 * reads the message-waiting flag and account from its own event args. The service-status handler
 * ignores its args and reads whether the service is enabled from the user instance held by the
 * injected SDK wrapper. The voicemail-number handler takes the new number from a StringEventArgs
 * and sends it under voicemail.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using System;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    public class VoiceMessagingStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are set once in the constructor and placed unchanged into the reply.
        /// </summary>
        public bool messageWaiting { get; private set; } 
        public string messageAccount { get; private set; } 
        public VoiceMessagingStatusChangedEventArgs(bool messageWaiting, string messageAccount)
        { 
            this.messageWaiting = messageWaiting;
            this.messageAccount = messageAccount;
        }
    }

    /// <summary>
    /// Response type when the voice messaging status is changed.
    /// </summary>
    /// <remarks>Fires when subscribed to voice messaging capabilty</remarks>
    public class VoiceMessagingStatusChangedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.VoiceMessagingStatusChanged;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            // Expects e to be VoiceMessagingStatusChangedEventArgs; with any other type the cast
            // yields null before messageWaiting is read.
            var statusEventArgs = e as VoiceMessagingStatusChangedEventArgs;
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new {messageWaiting = statusEventArgs.messageWaiting, messageAccount = statusEventArgs.messageAccount }, ResponseType));
        }
    }

    public class VoiceMessagingServiceStatusChangedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.VoiceMessagingServiceStatusChanged;

        /// <summary>
        /// Must be assigned before HandleEvent, which calls GetUserInstance on it without a check.
        /// </summary>
        public ISdkWrapper sdkWrapper { get;  set; }

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            var user = sdkWrapper.GetUserInstance();
            // No user instance means no reply; otherwise serviceStatus is the enabled flag alone.
            if (user != null)
            {
                reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new { serviceStatus = user.VoiceMessagingServiceStatus.IsEnabled }, ResponseType));
            }
        }
    }

    /// <summary>
    /// Response type when receiving a voicemail number change.
    /// </summary>
    /// <remarks>Fires when subscribed to voice messaging capabilty</remarks>
    public class VoicemailNumberChangedHandler : Types.Interfaces.IResponseTypeHandler
    {
        public string ResponseType { get; } = Types.Cls.ResponseTypes.VoicemailNumberChanged;

        public bool IsMatchingHandler(string responseEventType)
        {
            return ResponseType == responseEventType;
        }

        public void HandleEvent(Action<Types.Cls.WebSocketResponse> reply, EventArgs e)
        {
            // Relies on the event being raised with Avaya.ClientServices.StringEventArgs; the
            // number string goes out as it arrives.
            var voicemailNumberEventArgs = e as Avaya.ClientServices.StringEventArgs;
            reply(Types.Cls.WebSocketResponse.WithDynamicDataNoCode(null, new {voicemail = voicemailNumberEventArgs.Value }, ResponseType));
        }
    }

}

using System;
using System.Diagnostics.CodeAnalysis;
using Avaya.ClientServices;
using AuraPlugin.Shared.Classes;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    /// <summary>
    /// Wraps an SDK Call. The public properties are copied once in the constructor and do not
    /// follow later changes to the call, so build a new AppCall to refresh them. The action methods
    /// use only _call.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AppCall
    {
        #region == Attributes ==

        public int CallId { get; set; }
        public CallState State { get; set; }
        public CallType CallType { get; set; }
        public AlertType AlertType { get; set; }
        public String Subject { get; set; }
        public String RemoteNumber { get; set; }
        public String RemoteDisplayName { get; set; }
        public String RemoteAddress { get; set; }
        public String RemoteDialedNumber { get; set; }
        public AppParticipant RemoteParticipant { get; set; }
        public bool Answered { get; set; }
        public bool AudioMuted { get; set; }
        public bool Missed { get; set; }
        public bool SpeakerSilenced { get; set; }
        public bool Incoming { get; set; }
        public bool Remote { get; set; }
        public bool IsIgnored { get; set; }
        public bool IsEmergencyCall { get; set; }
        public bool IsPickupCall { get; set; }
        public bool IsConference { get; set; }
        public bool CanAutoAnswer { get; set; }
        public DateTime EstablishedTime { get; set; }
        public DateTime HeldTime { get; set; }
        public AppCapability MuteCapability { get; set; }
        public AppCapability UnmuteCapability { get; set; }
        public AppCapability TransferCapability { get; set; }
        public AppCapability DenialCapability { get; set; }
        public AppCapability JoinCapability { get; set; }
        public AppCapability SendDtmfCapability { get; set; }
        public AppCapability HoldCapability { get; set; }
        public AppCapability UnholdCapability { get; set; }
        public AppCapability SilenceSpeakerCapability { get; set; }
        public AppCapability UnsilenceSpeakerCapability { get; set; }
        public AppCapability TransferToVoicemailCapability { get; set; }
        public AppCapability UpdateVideoModeCapability { get; set; }
        public AppCapability MultiVideoChannelsCapability { get; set; }
        public AppCapability AddCollaborationCapability { get; set; }
        public AppConference Conference { get; set; }

        private Call _call;
        #endregion


        /// <summary>
        /// Leaves _call null. Every action method then does nothing, callbacks are never invoked,
        /// and ToSdk and GetTransferToCapability return null.
        /// </summary>
        public AppCall() { }
        /// <summary>
        /// call must be non-null because every member is read from it. Nested participant,
        /// capability and conference objects go through their own FromSDK converters.
        /// </summary>
        public AppCall(Call call)
        {
            _call = call;
            CallId = call.CallId;
            State = call.State;
            CallType = call.CallType;
            AlertType = call.AlertType;
            Subject = call.Subject;
            RemoteNumber = call.RemoteNumber;
            RemoteDisplayName = call.RemoteDisplayName;
            RemoteAddress = call.RemoteAddress;
            RemoteDialedNumber = call.RemoteDialedNumber;
            RemoteParticipant = AppParticipant.FromSDK(call.RemoteParticipant);
            Answered = call.Answered;
            AudioMuted = call.AudioMuted;
            Missed = call.Missed;
            SpeakerSilenced = call.SpeakerSilenced;
            Incoming = call.Incoming;
            Remote = call.Remote;
            IsIgnored = call.IsIgnored;
            IsEmergencyCall = call.IsEmergencyCall;
            IsPickupCall = call.IsPickupCall;
            IsConference = call.IsConference;
            CanAutoAnswer = call.CanAutoAnswer;
            EstablishedTime = call.EstablishedTime;
            HeldTime = call.HeldTime;
            MuteCapability = AppCapability.FromSDK(call.MuteCapability);
            UnmuteCapability = AppCapability.FromSDK(call.UnmuteCapability);
            TransferCapability = AppCapability.FromSDK(call.TransferCapability);
            DenialCapability = AppCapability.FromSDK(call.DenialCapability);
            JoinCapability = AppCapability.FromSDK(call.JoinCapability);
            SendDtmfCapability = AppCapability.FromSDK(call.SendDtmfCapability);
            HoldCapability = AppCapability.FromSDK(call.HoldCapability);
            UnholdCapability = AppCapability.FromSDK(call.UnholdCapability);
            SilenceSpeakerCapability = AppCapability.FromSDK(call.SilenceSpeakerCapability);
            UnsilenceSpeakerCapability = AppCapability.FromSDK(call.UnsilenceSpeakerCapability);
            TransferToVoicemailCapability = AppCapability.FromSDK(call.TransferToVoicemailCapability);
            UpdateVideoModeCapability = AppCapability.FromSDK(call.UpdateVideoModeCapability);
            MultiVideoChannelsCapability = AppCapability.FromSDK(call.MultiVideoChannelsCapability);
            AddCollaborationCapability = AppCapability.FromSDK(call.AddCollaborationCapability);
            Conference = AppConference.FromSDK(call.Conference);
        }


        /// <summary>
        /// Converter
        /// </summary>
        public static AppCall FromSDK(Call call)
        {
            // Null maps to null rather than to an empty wrapper.
            if (call == null) return null;
            return new AppCall(call);
        }

        /// <summary>
        /// Returns the wrapped call itself, the same object each time, or null for a wrapper built
        /// without one.
        /// </summary>
        public Call ToSdk()
        {
            return _call;
        }


        /// <summary>
        /// Mutes or unmutes the local audio.
        /// </summary>
        /// <param name="mute">If true function will mute incoming and outgoing audio. If false function will play it.</param>
        /// <param name="callback">Callback that is called when audio status changed.</param>
        public virtual void MuteAudio(bool mute, Action<CallFailureException> callback)
        {
            if (_call != null)
            {
                // callback may be null. The SDK's error argument is forwarded unchanged, and Deny,
                // Join, Hold, Unhold and the transfer methods follow the same pattern.
                _call.MuteAudio(mute, delegate (CallFailureException err)
                {
                    callback?.Invoke(err);
                });
            }
        }

        /// <summary>
        /// Denies incoming call with the specified reason.
        /// </summary>
        /// <param name="reason">Reason indicating why the call is being denied.</param>
        /// <param name="callback">Callback that is called when Deny action is completed.</param>
        public virtual void Deny(DenialReason reason, Action<CallFailureException> callback)
        {
            if (_call != null)
            {
                _call.Deny(reason, delegate (CallFailureException err)
                {
                    callback?.Invoke(err);
                });
            }
        }

        /// <summary>
        /// Ignores incoming call, but alerting continues until call is ended by remote party.
        /// </summary>
        public virtual void Ignore()
        {
            if (_call != null)
            {
                // There is no callback, so the outcome of Ignore is not reported through this
                // wrapper.
                _call.Ignore();
            }
        }

        /// <summary>
        /// Requests to join the conference.
        /// </summary>
        /// <remarks>
        /// This method is utilized when requesting to join to the conference started by remote user.
        /// </remarks>
        /// <param name="callback">Callback that is called when Join action is completed.</param>
        public virtual void Join(Action<JoinStatus, CallFailureException> callback)
        {
            if (_call != null)
            {
                // Both the join status and the error are forwarded as received.
                _call.Join(delegate (JoinStatus status, CallFailureException err)
                {
                    callback?.Invoke(status, err);
                });
            }
        }

        /// <summary>
        /// Holds call.
        /// </summary>
        /// <param name="callback">Callback that is called when hold action is completed.</param>
        public virtual void Hold(Action<CallFailureException> callback)
        {
            if (_call != null)
            {
                _call.Hold(delegate (CallFailureException err)
                {
                    callback?.Invoke(err);
                });
            }
        }

        /// <summary>
        /// Unholds call.
        /// </summary>
        /// <param name="callback">Callback that is called when unhold action is completed.</param>
        public virtual void Unhold(Action<CallFailureException> callback)
        {
            if (_call != null)
            {
                _call.Unhold(delegate (CallFailureException err)
                {
                    callback?.Invoke(err);
                });
            }
        }

        /// <summary>
        /// Adds remote address digit.
        /// </summary>
        /// <remarks>
        /// The function can only be called when the call is in payload state. If the call is not in payload state this function directly returns.
        /// Digit is added to addstring to be used for resolving. More digits can be added separately using add_call_remote_address_digit functions.
        /// It is also possible to initiate the resolving operation and make new call with one function using new_call_resolve.
        /// </remarks>
        /// <param name="digit">Digit to be appended to addString to be used for resolving.</param>
        public virtual void AddRemoteAddressDigit(AddressDigit digit)
        {
            if (_call != null)
            {
                // Nothing here reports whether the digit was taken.
                _call.AddRemoteAddressDigit(digit);
            }
        }

        /// <summary>
        /// Sends a DTMF tone during an existing call.
        /// </summary>
        /// <param name="digitTone">A DTMF tone to play out on the telephone.</param>
        public virtual void SendDtmf(DtmfTone digitTone)
        {
            if (_call != null)
            {
                // Each call sends a single tone, so a sequence takes one call per digit.
                _call.SendDtmf(digitTone);
            }
        }

        /// <summary>
        /// Accepts the incoming call.
        /// </summary>
        public virtual void Accept()
        {
            if (_call != null)
            {
                // Accepting goes through the shared CallManager rather than through _call
                // directly.
                var callManager = CallManager.GetInstance();
                // Order matters here. IncomingCall is replaced with this call before AcceptCall
                // runs, overwriting whatever the shared manager held.
                callManager.IncomingCall = _call;

                callManager.AcceptCall();
            }
        }

        /// <summary>
        /// Ends the call.
        /// </summary>
        public virtual void End()
        {
            if (_call != null)
            {
                _call.End();
            }
        }


        /// <summary>
        /// Returns capability to use when calling Transfer method to transfer or add to toCall.
        /// </summary>
        /// <param name="toCall">Call to be transferred to or added to conference.</param>
        public virtual AppCapability GetTransferToCapability(AppCall toCall)
        {
            if (_call != null)
            {
                // toCall's wrapped SDK call is passed, not its copied fields. A wrapper built
                // without a call supplies null.
                return AppCapability.FromSDK(_call.GetTransferToCapability(toCall.ToSdk()));
            }
            // Null here means there is no wrapped call, not that the capability is denied.
            return null;
        }

        /// <summary>
        /// Transfers call to voicemail.
        /// </summary>
        /// <param name="toNumber">Voicemail contact to which call is to be transferred.</param>
        /// <param name="callback">Callback that is called when transfer action is completed.</param>
        public virtual void TransferToVoicemail(string toNumber, Action<TransferStatus, CallFailureException> callback)
        {
            if (_call != null)
            {
                // toNumber is handed to the SDK as is, with no validation here.
                _call.TransferToVoicemail(toNumber, delegate (TransferStatus state, CallFailureException error)
                {
                    callback?.Invoke(state, error);
                });
            }
        }

        /// <summary>
        /// Transfers call to another party or adds it to a conference.
        /// </summary>
        /// <param name="toCall">Call to be transferred to or added to conference.</param>
        /// <param name="callback">Callback that is called when transfer operation is completed.</param>
        public virtual void Transfer(AppCall toCall, Action<TransferStatus, CallFailureException> callback)
        {
            if (_call != null)
            {
                // Only toCall's wrapped SDK call is used, so toCall must wrap a live call rather
                // than come from the parameterless constructor.
                _call.Transfer(toCall.ToSdk(), delegate (TransferStatus state, CallFailureException error)
                {
                    callback?.Invoke(state, error);
                });
            }
        }

        /// <summary>
        /// Transfers the call to another party or adds it to a conference.
        /// </summary>
        /// <param name="toNumber">Destination phone number to add to conference or to transfer the call to.</param>
        /// <param name="callback">Callback that is called when transfer operation is completed.</param>
        public virtual void Transfer(string toNumber, Action<TransferStatus, CallFailureException> callback)
        {
            if (_call != null)
            {
                // Transfers by number instead of by call, and toNumber is passed as is.
                _call.Transfer(toNumber, delegate (TransferStatus state, CallFailureException error)
                {
                    callback?.Invoke(state, error);
                });
            }
        }
    }
}

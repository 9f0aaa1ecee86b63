// Stand-in for the Avaya Client SDK and the Aura servers behind it: the call service, calls and their
// conferences, and the switch's call features (park, unpark, send all calls). A call to the user's own
// extension rings back as an incoming call on the same call service; any other number answers at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Avaya.ClientServices.Capabilities;

namespace Avaya.ClientServices.Capabilities
{
    /// <summary>Which actions a call's state allows.</summary>
    internal static class CallRules
    {
        /// <summary>Answered and not ended: it can be held, transferred, conferenced.</summary>
        public static bool IsConnected(CallState state) => state == CallState.Established || state == CallState.Held;

        /// <summary>An incoming call not answered yet: ringing, or ignored here while it still rings at the server.</summary>
        public static bool IsUnansweredIncoming(bool incoming, bool answered, CallState state) =>
            incoming && !answered && (state == CallState.Alerting || state == CallState.Idle);

        /// <summary>Its audio can be muted: connected, or an outgoing call being set up.</summary>
        public static bool CanMute(bool incoming, CallState state) =>
            IsConnected(state) || (!incoming && (state == CallState.Initiating || state == CallState.Alerting));
    }
}

namespace Avaya.ClientServices
{
    public class CallService
    {
        private readonly List<Call> calls = new List<Call>();

        internal CallService(User user)
        {
            User = user;
        }

        public event EventHandler<CallEventArgs> IncomingCallReceived;
        public event EventHandler<CallEventArgs> CallCreated;
        public event EventHandler<CallEventArgs> CallRemoved;
        public event EventHandler CallServiceCapabilityChanged;

        internal User User { get; }

        /// <summary>The calls that have not ended.</summary>
        public ReadOnlyCollection<Call> Calls
        {
            get
            {
                lock (Switch.Gate)
                {
                    return calls.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>The call being talked on: established and not held.</summary>
        public Call ActiveCall
        {
            get
            {
                lock (Switch.Gate)
                {
                    return calls.FirstOrDefault(c => c.CurrentState == CallState.Established);
                }
            }
        }

        public Capability VoIPCallingCapability => Capability.When(User.IsRegistered);

        public Capability VideoCapability => Capability.NotSupported();

        public Call CreateCall()
        {
            var call = new Call(this, false);
            var notifier = new Notifier();
            lock (Switch.Gate)
            {
                Add(call, notifier);
            }
            notifier.Raise();
            return call;
        }

        /// <summary>Puts a call on the service (under the lock): CallCreated, or IncomingCallReceived for an incoming call.</summary>
        internal void Add(Call call, Notifier notifier)
        {
            calls.Add(call);
            notifier.Add(() =>
            {
                EventHandler<CallEventArgs> handler = call.Incoming ? IncomingCallReceived : CallCreated;
                handler?.Invoke(this, new CallEventArgs(call));
            });
        }

        internal void Remove(Call call, Notifier notifier)
        {
            if (calls.Remove(call))
            {
                notifier.Add(() => CallRemoved?.Invoke(this, new CallEventArgs(call)));
            }
        }

        /// <summary>Holds the established calls other than the given one and its other leg (under the lock).</summary>
        internal void HoldOthers(Call except, Notifier notifier)
        {
            foreach (Call call in calls.Where(c => c != except && c != except.Peer && c.CurrentState == CallState.Established).ToList())
            {
                call.PutOnHold(notifier);
            }
        }

        internal void CapabilitiesChanged(Notifier notifier)
        {
            notifier.Add(() => CallServiceCapabilityChanged?.Invoke(this, EventArgs.Empty));
        }

        internal void EndAll()
        {
            foreach (Call call in Calls)
            {
                call.End();
            }
        }
    }

    public class Participant
    {
        internal Participant(string id, string displayName, string address, bool isLocalUser)
        {
            Id = id;
            DisplayName = displayName;
            Address = address;
            IsLocalUser = isLocalUser;
        }

        public string Id { get; }
        public string DisplayName { get; }
        public string Address { get; }
        public bool IsLocalUser { get; }
    }

    public class ActiveParticipant : Participant
    {
        internal ActiveParticipant(string id, string displayName, string address, bool isLocalUser)
            : base(id, displayName, address, isLocalUser)
        {
        }
    }

    public class Call
    {
        /// <summary>A missed call that rang for less than this is a brief call.</summary>
        private const double BriefCallSeconds = 5;

        private readonly CallService service;
        private readonly bool incoming;
        private readonly Conference conference;
        private readonly StringBuilder digitsSent = new StringBuilder();
        private CallState state = CallState.Idle;
        private string remoteAddress;
        private string remoteDialedNumber;
        private bool started;
        private bool answered;
        private bool muted;
        private bool missed;
        private bool ignored;
        private bool denied;
        private bool redirected;
        private bool heldRemotely;
        private bool isConference;
        private DateTime startTime;
        private DateTime establishedTime;
        private DateTime heldTime;
        private MissedCallReason missedCallReason;
        private Call peer;

        /// <summary>A call on no call service (as mocking frameworks make): its actions do nothing or fail.</summary>
        public Call() : this(null, false)
        {
        }

        internal Call(CallService service, bool incoming)
        {
            this.service = service;
            this.incoming = incoming;
            CallId = Switch.NextCallId();
            conference = new Conference(this);
        }

        public event EventHandler Started;
        public event EventHandler<RemoteAlertingEventArgs> RemoteAlerting;
        public event EventHandler Ignored;
        public event EventHandler Established;
        public event EventHandler<RemoteAddressChangedEventArgs> RemoteAddressChanged;
        public event EventHandler<CallEndedEventArgs> Ended;
        public event EventHandler CapabilitiesChanged;
        public event EventHandler Held;
        public event EventHandler Unheld;
        public event EventHandler HeldRemotely;
        public event EventHandler UnheldRemotely;
        public event EventHandler ConferenceStatusChanged;
        public event EventHandler Joined;
        public event EventHandler Denied;
        public event EventHandler<CallFailureEventArgs> Failed;
        public event EventHandler<AudioMuteStatusChangedEventArgs> AudioMuteStatusChanged;
        public event EventHandler Redirected;

        // Events that callers subscribe to but that this server never has cause to raise (no video, no presence server).
#pragma warning disable CS0067
        public event EventHandler<VideoChannelsEventArgs> VideoChannelsUpdated;
        public event EventHandler<AllowedVideoDirectionChangedEventArgs> AllowedVideoDirectionChanged;
        public event EventHandler<AudioMuteStatusChangedEventArgs> SpeakerSilenceStatusChanged;
        public event EventHandler IncomingVideoAddRequestReceived;
        public event EventHandler<VideoChannelEventArgs> IncomingVideoAddRequestAccepted;
        public event EventHandler IncomingVideoAddRequestDenied;
        public event EventHandler IncomingVideoAddRequestTimedOut;
        public event EventHandler ServiceAvailable;
        public event EventHandler ServiceUnavailable;
        public event EventHandler Queued;
        public event EventHandler ParticipantMatchedContactsChanged;
#pragma warning restore CS0067

        public virtual int CallId { get; }

        public virtual CallState State => Read(() => state);

        public virtual CallType CallType => CallType.DefaultRegisteredService;

        public virtual AlertType AlertType => incoming ? AlertType.Ringer : AlertType.None;

        public virtual string Subject => string.Empty;

        /// <summary>The number of the far party: the user part of the remote address.</summary>
        public virtual string RemoteNumber => Read(() => Switch.UserPart(remoteAddress));

        /// <summary>The far party's name from the server's contacts, else its number.</summary>
        public virtual string RemoteDisplayName => Read(() => DisplayNameOf(remoteAddress));

        /// <summary>Set the number to call before Start (or dial it digit by digit with AddRemoteAddressDigit).</summary>
        public virtual string RemoteAddress
        {
            get => Read(() => remoteAddress);
            set
            {
                lock (Switch.Gate)
                {
                    if (!incoming && state == CallState.Idle && !started)
                    {
                        remoteAddress = value;
                    }
                }
            }
        }

        public virtual string RemoteDialedNumber => Read(() => remoteDialedNumber);

        public virtual Participant RemoteParticipant => Read(() => string.IsNullOrEmpty(remoteAddress) ? null : ParticipantOf<Participant>(remoteAddress));

        public virtual bool Answered => Read(() => answered);

        public virtual bool AudioMuted => Read(() => muted);

        public virtual bool Missed => Read(() => missed);

        public virtual bool SpeakerSilenced => false;

        public virtual bool Incoming => incoming;

        public virtual bool Remote => false;

        public virtual bool IsIgnored => Read(() => ignored);

        public virtual bool IsEmergencyCall => false;

        public virtual bool IsPickupCall => false;

        public virtual bool IsConference => Read(() => isConference);

        public virtual bool CanAutoAnswer => false;

        public virtual DateTime EstablishedTime => Read(() => establishedTime);

        public virtual DateTime HeldTime => Read(() => heldTime);

        public virtual IncomingVideoStatus IncomingVideoStatus => IncomingVideoStatus.None;

        public virtual Conference Conference => conference;

        public virtual Capability MuteCapability => Allowed(() => CallRules.CanMute(incoming, state) && !muted);

        public virtual Capability UnmuteCapability => Allowed(() => CallRules.CanMute(incoming, state) && muted);

        public virtual Capability TransferCapability => Allowed(() => CallRules.IsConnected(state));

        public virtual Capability DenialCapability => Allowed(() => CallRules.IsUnansweredIncoming(incoming, answered, state));

        /// <summary>An ignored incoming call still rings at the server: joining it answers it here.</summary>
        public virtual Capability JoinCapability => Allowed(() => CanJoin);

        public virtual Capability SendDtmfCapability => Allowed(() => state == CallState.Established);

        public virtual Capability HoldCapability => Allowed(() => state == CallState.Established);

        public virtual Capability UnholdCapability => Allowed(() => state == CallState.Held);

        public virtual Capability SilenceSpeakerCapability => Capability.NotSupported();

        public virtual Capability UnsilenceSpeakerCapability => Capability.NotSupported();

        public virtual Capability TransferToVoicemailCapability => Allowed(() => CallRules.IsUnansweredIncoming(incoming, answered, state));

        public virtual Capability UpdateVideoModeCapability => Capability.NotSupported();

        public virtual Capability MultiVideoChannelsCapability => Capability.NotSupported();

        public virtual Capability AddCollaborationCapability => Capability.NotSupported();

        // Read under the lock by the call service, conference and call features.
        internal CallService Service => service;

        internal CallState CurrentState => state;

        internal Call Peer => peer;

        internal bool IsConferenceCall => isConference;

        internal string Address => remoteAddress;

        private bool CanJoin => incoming && ignored && !answered && state == CallState.Idle;

        /// <summary>Places the call: Started, RemoteAlerting, and Established when the far end answers.</summary>
        public virtual void Start()
        {
            if (service == null)
            {
                return;
            }
            var notifier = new Notifier();
            bool placed;
            lock (Switch.Gate)
            {
                if (incoming || state != CallState.Idle || started)
                {
                    return;
                }
                started = true;
                startTime = DateTime.Now;
                remoteDialedNumber = remoteAddress;
                placed = service.User.IsRegistered && !string.IsNullOrWhiteSpace(remoteAddress);
                if (placed)
                {
                    service.HoldOthers(this, notifier);
                    state = CallState.Initiating;
                    notifier.Add(() => Started?.Invoke(this, EventArgs.Empty));
                    RaiseCapabilitiesChanged(notifier);
                }
                else
                {
                    // Not registered, or no number: the call fails and leaves no log.
                    started = false;
                    notifier.Add(() => Failed?.Invoke(this, new CallFailureEventArgs()));
                    Finish(notifier);
                }
            }
            Client.Log(LogLevel.Info, "[Call]", $"Call {CallId} to {remoteAddress} {(placed ? "started" : "failed")}.");
            notifier.Raise();
            if (placed)
            {
                Alert();
            }
        }

        /// <summary>The far end alerts: the user's own extension rings back here, other numbers answer at once.</summary>
        private void Alert()
        {
            var notifier = new Notifier();
            bool answerNow = false;
            lock (Switch.Gate)
            {
                if (state != CallState.Initiating)
                {
                    return;
                }
                User user = service.User;
                bool own = Switch.Normalize(remoteAddress) == user.Extension;
                string voicemail = user.VoiceMessagingService.VoicemailNumber;
                if (own && Switch.SendAllCalls.Contains(user.Extension) && voicemail == null)
                {
                    // Send all calls with no coverage: busy.
                    notifier.Add(() => Failed?.Invoke(this, new CallFailureEventArgs()));
                    Finish(notifier);
                }
                else
                {
                    state = CallState.Alerting;
                    notifier.Add(() => RemoteAlerting?.Invoke(this, new RemoteAlertingEventArgs()));
                    RaiseCapabilitiesChanged(notifier);
                    if (own && Switch.SendAllCalls.Contains(user.Extension))
                    {
                        // Send all calls: the call goes to the voicemail coverage.
                        Redirect(voicemail, notifier);
                        answerNow = true;
                    }
                    else if (own)
                    {
                        var leg = new Call(service, true)
                        {
                            remoteAddress = user.UserName,
                            remoteDialedNumber = remoteAddress,
                            started = true,
                            startTime = DateTime.Now,
                            state = CallState.Alerting,
                            peer = this
                        };
                        peer = leg;
                        service.Add(leg, notifier);
                    }
                    else
                    {
                        // Any number other than the user's own extension is established right
                        // after it alerts, with no far party answering. Through the real SDK, an
                        // outgoing call stays alerting until the far phone is answered, refused or
                        // gives up.
                        answerNow = true;
                    }
                }
            }
            notifier.Raise();
            if (answerNow)
            {
                notifier = new Notifier();
                lock (Switch.Gate)
                {
                    if (state == CallState.Alerting)
                    {
                        Establish(notifier);
                    }
                }
                notifier.Raise();
            }
        }

        /// <summary>Answers an incoming call; its caller's leg is established too.</summary>
        public virtual void Accept()
        {
            var notifier = new Notifier();
            lock (Switch.Gate)
            {
                if (service == null || !CallRules.IsUnansweredIncoming(incoming, answered, state))
                {
                    return;
                }
                service.HoldOthers(this, notifier);
                Establish(notifier);
                if (peer != null && peer.state == CallState.Alerting)
                {
                    peer.Establish(notifier);
                }
            }
            notifier.Raise();
        }

        /// <summary>Stops the local alerting; the call still rings at the server until the caller gives up.</summary>
        public virtual void Ignore()
        {
            var notifier = new Notifier();
            lock (Switch.Gate)
            {
                if (service == null || !incoming || answered || ignored || state != CallState.Alerting)
                {
                    return;
                }
                ignored = true;
                state = CallState.Idle;
                notifier.Add(() => Ignored?.Invoke(this, EventArgs.Empty));
                RaiseCapabilitiesChanged(notifier);
            }
            notifier.Raise();
        }

        public virtual void Join(Action<JoinStatus, CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (service == null || !CanJoin)
                {
                    error = Refused("Join");
                }
                else
                {
                    service.HoldOthers(this, notifier);
                    notifier.Add(() => Joined?.Invoke(this, EventArgs.Empty));
                    Establish(notifier);
                    if (peer != null && peer.state == CallState.Alerting)
                    {
                        peer.Establish(notifier);
                    }
                }
            }
            notifier.Add(() => completion?.Invoke(error == null ? JoinStatus.Successful : JoinStatus.Failed, error));
            notifier.Raise();
        }

        /// <summary>Rejects an incoming call; the caller's leg fails.</summary>
        public virtual void Deny(DenialReason reason, Action<CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (service == null || !CallRules.IsUnansweredIncoming(incoming, answered, state))
                {
                    error = Refused("Deny");
                }
                else
                {
                    denied = true;
                    Call caller = peer;
                    notifier.Add(() => Denied?.Invoke(this, EventArgs.Empty));
                    Finish(notifier);
                    if (caller != null && caller.state != CallState.Ended)
                    {
                        notifier.Add(() => caller.Failed?.Invoke(caller, new CallFailureEventArgs()));
                        caller.Finish(notifier);
                    }
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        public virtual void Hold(Action<CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (service == null || state != CallState.Established)
                {
                    error = Refused("Hold");
                }
                else
                {
                    PutOnHold(notifier);
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        public virtual void Unhold(Action<CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (service == null || state != CallState.Held)
                {
                    error = Refused("Unhold");
                }
                else
                {
                    TakeOffHold(notifier);
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        public virtual void MuteAudio(bool mute, Action<CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (service == null || !CallRules.CanMute(incoming, state) || muted == mute)
                {
                    error = Refused(mute ? "Mute" : "Unmute");
                }
                else
                {
                    muted = mute;
                    notifier.Add(() => AudioMuteStatusChanged?.Invoke(this, new AudioMuteStatusChangedEventArgs()));
                    RaiseCapabilitiesChanged(notifier);
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        /// <summary>Plays a tone to the far end of an established call (the far end keeps the digits).</summary>
        public virtual void SendDtmf(DtmfTone tone)
        {
            lock (Switch.Gate)
            {
                if (service == null || state != CallState.Established)
                {
                    return;
                }
                // The digit is only appended to a private buffer and logged; no tone is played,
                // whereas the real SDK sends the DTMF tone to the far end over the call's media.
                digitsSent.Append(ToneCharacter(tone));
            }
            Client.Log(LogLevel.Debug, "[Call]", $"Call {CallId} sent DTMF {ToneCharacter(tone)}.");
        }

        /// <summary>Dials one more digit of the number of an outgoing call that has not been started.</summary>
        public virtual void AddRemoteAddressDigit(AddressDigit digit)
        {
            var notifier = new Notifier();
            lock (Switch.Gate)
            {
                if (service == null || incoming || started || state != CallState.Idle)
                {
                    return;
                }
                remoteAddress += DigitCharacter(digit);
                notifier.Add(() => RemoteAddressChanged?.Invoke(this, new RemoteAddressChangedEventArgs()));
            }
            notifier.Raise();
        }

        public virtual void SetVideoMode(VideoMode mode, Action<CallFailureException> completion)
        {
            Notifier.Run(() => completion?.Invoke(new CallFailureException("Video is not supported on this call.")));
        }

        public virtual Capability GetTransferToCapability(Call toCall) => Allowed(() => CanTransferTo(toCall));

        /// <summary>Connects the far parties of this call and of toCall; both calls end here.</summary>
        public virtual void Transfer(Call toCall, Action<TransferStatus, CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (service == null || !CanTransferTo(toCall))
                {
                    error = Refused("Transfer");
                }
                else
                {
                    Call first = peer == toCall ? null : peer;
                    Call second = toCall.peer == this ? null : toCall.peer;
                    string firstAddress = remoteAddress;
                    string secondAddress = toCall.remoteAddress;
                    Unlink();
                    toCall.Unlink();
                    first?.Reconnect(secondAddress, notifier);
                    second?.Reconnect(firstAddress, notifier);
                    if (first != null && second != null)
                    {
                        first.peer = second;
                        second.peer = first;
                    }
                    Finish(notifier);
                    toCall.Finish(notifier);
                }
            }
            notifier.Add(() => completion?.Invoke(error == null ? TransferStatus.Successful : TransferStatus.Failed, error));
            notifier.Raise();
        }

        /// <summary>Sends the far party to another number; this call ends here.</summary>
        public virtual void Transfer(string toNumber, Action<TransferStatus, CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                bool toOwn = service != null && Switch.Normalize(toNumber) == service.User.Extension;
                if (service == null || !CallRules.IsConnected(state))
                {
                    error = Refused("Transfer");
                }
                else if (string.IsNullOrWhiteSpace(toNumber))
                {
                    error = new CallFailureException("No number to transfer the call to.");
                }
                else if (toOwn && peer != null)
                {
                    error = new CallFailureException("The call's other leg is already on this extension.");
                }
                else
                {
                    Call other = peer;
                    Unlink();
                    if (other != null)
                    {
                        other.Reconnect(toNumber.Trim(), notifier);
                    }
                    else if (toOwn)
                    {
                        // The far party now calls this extension: it rings here as a new incoming call.
                        var leg = new Call(service, true)
                        {
                            remoteAddress = remoteAddress,
                            remoteDialedNumber = toNumber.Trim(),
                            started = true,
                            startTime = DateTime.Now,
                            state = CallState.Alerting
                        };
                        service.Add(leg, notifier);
                    }
                    Finish(notifier);
                }
            }
            notifier.Add(() => completion?.Invoke(error == null ? TransferStatus.Successful : TransferStatus.Failed, error));
            notifier.Raise();
        }

        /// <summary>Sends an incoming call that is not answered to voicemail (the user's, if no number is given).</summary>
        public virtual void TransferToVoicemail(string toNumber, Action<TransferStatus, CallFailureException> completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                string voicemail = string.IsNullOrWhiteSpace(toNumber) ? service?.User.VoiceMessagingService.VoicemailNumber : toNumber.Trim();
                if (service == null || !CallRules.IsUnansweredIncoming(incoming, answered, state))
                {
                    error = Refused("Transfer to voicemail");
                }
                else if (voicemail == null)
                {
                    error = new CallFailureException("No voicemail number.");
                }
                else
                {
                    redirected = true;
                    Call caller = peer;
                    Finish(notifier);
                    if (caller != null && caller.state == CallState.Alerting)
                    {
                        caller.Redirect(voicemail, notifier);
                        caller.Establish(notifier);
                    }
                }
            }
            notifier.Add(() => completion?.Invoke(error == null ? TransferStatus.Successful : TransferStatus.Failed, error));
            notifier.Raise();
        }

        /// <summary>Hangs up; the other leg of a call to the user's own extension ends too.</summary>
        public virtual void End()
        {
            var notifier = new Notifier();
            lock (Switch.Gate)
            {
                if (service == null || state == CallState.Ended)
                {
                    return;
                }
                Call other = peer;
                Finish(notifier);
                other?.Finish(notifier);
            }
            Client.Log(LogLevel.Info, "[Call]", $"Call {CallId} ended.");
            notifier.Raise();
        }

        /// <summary>Parks the call (under the lock): its far party waits at the switch, the call ends here.</summary>
        internal ParkedCall Park(Notifier notifier)
        {
            Call other = peer;
            Unlink();
            if (other != null)
            {
                other.heldRemotely = true;
                notifier.Add(() => other.HeldRemotely?.Invoke(other, EventArgs.Empty));
                other.RaiseCapabilitiesChanged(notifier);
            }
            var parked = new ParkedCall { RemoteAddress = remoteAddress, Peer = other };
            Finish(notifier);
            return parked;
        }

        /// <summary>Brings a parked call back on a call service as an established call (under the lock).</summary>
        internal static Call Unpark(CallService service, ParkedCall parked, Notifier notifier)
        {
            var call = new Call(service, false)
            {
                remoteAddress = parked.RemoteAddress,
                remoteDialedNumber = parked.RemoteAddress,
                started = true,
                startTime = DateTime.Now
            };
            Call other = parked.Peer;
            if (other != null && other.state != CallState.Ended && other.peer == null)
            {
                call.peer = other;
                other.peer = call;
                other.heldRemotely = false;
                notifier.Add(() => other.UnheldRemotely?.Invoke(other, EventArgs.Empty));
                other.RaiseCapabilitiesChanged(notifier);
            }
            service.HoldOthers(call, notifier);
            service.Add(call, notifier);
            call.Establish(notifier);
            return call;
        }

        /// <summary>This call becomes a conference (under the lock).</summary>
        internal void BecomeConference(Notifier notifier)
        {
            if (state == CallState.Held)
            {
                TakeOffHold(notifier);
            }
            if (!isConference)
            {
                isConference = true;
                notifier.Add(() => ConferenceStatusChanged?.Invoke(this, EventArgs.Empty));
                RaiseCapabilitiesChanged(notifier);
            }
        }

        /// <summary>This call's far party joins another call's conference; the call ends here (under the lock).</summary>
        internal void MergeInto(Notifier notifier)
        {
            Unlink();
            Finish(notifier);
        }

        internal ActiveParticipant RemoteActiveParticipant() => ParticipantOf<ActiveParticipant>(remoteAddress);

        internal void PutOnHold(Notifier notifier)
        {
            state = CallState.Held;
            heldTime = DateTime.Now;
            notifier.Add(() => Held?.Invoke(this, EventArgs.Empty));
            RaiseCapabilitiesChanged(notifier);
            Call other = peer;
            if (other != null && other.state != CallState.Ended)
            {
                other.heldRemotely = true;
                notifier.Add(() => other.HeldRemotely?.Invoke(other, EventArgs.Empty));
            }
        }

        private void TakeOffHold(Notifier notifier)
        {
            service.HoldOthers(this, notifier);
            state = CallState.Established;
            notifier.Add(() => Unheld?.Invoke(this, EventArgs.Empty));
            RaiseCapabilitiesChanged(notifier);
            Call other = peer;
            if (other != null && other.state != CallState.Ended && other.heldRemotely)
            {
                other.heldRemotely = false;
                notifier.Add(() => other.UnheldRemotely?.Invoke(other, EventArgs.Empty));
            }
        }

        private void Establish(Notifier notifier)
        {
            answered = true;
            state = CallState.Established;
            establishedTime = DateTime.Now;
            notifier.Add(() => Established?.Invoke(this, EventArgs.Empty));
            RaiseCapabilitiesChanged(notifier);
        }

        private void Redirect(string address, Notifier notifier)
        {
            remoteAddress = address;
            notifier.Add(() => Redirected?.Invoke(this, EventArgs.Empty));
            notifier.Add(() => RemoteAddressChanged?.Invoke(this, new RemoteAddressChangedEventArgs()));
        }

        /// <summary>The far party of this call is now someone else (a transfer on the other leg).</summary>
        private void Reconnect(string address, Notifier notifier)
        {
            remoteAddress = address;
            notifier.Add(() => RemoteAddressChanged?.Invoke(this, new RemoteAddressChangedEventArgs()));
            if (heldRemotely)
            {
                heldRemotely = false;
                notifier.Add(() => UnheldRemotely?.Invoke(this, EventArgs.Empty));
            }
            RaiseCapabilitiesChanged(notifier);
        }

        private void Unlink()
        {
            if (peer != null && peer.peer == this)
            {
                peer.peer = null;
            }
            peer = null;
        }

        /// <summary>Ends the call here (under the lock): Ended, CallRemoved, and a call log item if it was placed.</summary>
        private void Finish(Notifier notifier)
        {
            if (state == CallState.Ended)
            {
                return;
            }
            DateTime endTime = DateTime.Now;
            if (incoming && !answered && !denied && !redirected)
            {
                missed = true;
                missedCallReason = (endTime - startTime).TotalSeconds < BriefCallSeconds ? MissedCallReason.BriefCall : MissedCallReason.NoAnswer;
            }
            state = CallState.Ended;
            Unlink();
            Switch.DropParkedWithPeer(this);
            notifier.Add(() => Ended?.Invoke(this, new CallEndedEventArgs()));
            if (service == null)
            {
                return;
            }
            service.Remove(this, notifier);
            if (started)
            {
                service.User.CallLogService.Add(LogItem(endTime), notifier);
            }
        }

        private CallLogItem LogItem(DateTime endTime)
        {
            string number = Switch.UserPart(remoteAddress);
            string contactName = service.User.FindContactName(remoteAddress);
            CallLogItemActionType action = !incoming ? CallLogItemActionType.Outgoing
                : !missed ? CallLogItemActionType.Incoming
                : ignored ? CallLogItemActionType.Ignored
                : CallLogItemActionType.Missed;
            var participant = new CallLogParticipant
            {
                RemoteAddress = remoteAddress,
                RemoteNumber = number,
                DisplayName = contactName ?? number,
                SourceType = contactName != null ? CallLogAddressSourceType.Contact : CallLogAddressSourceType.Unknown,
                EnterTime = answered ? establishedTime : startTime,
                LeaveTime = endTime
            };
            return new CallLogItem
            {
                RemoteNumber = number,
                LocalUserName = service.User.UserName,
                StartTime = startTime,
                EndTime = endTime,
                CallType = CallType,
                IsIgnored = ignored,
                ActionType = action,
                SourceType = missed ? CallLogItemSourceType.MissedCall
                    : isConference ? CallLogItemSourceType.ServerConference
                    : CallLogItemSourceType.CALL_LOG_SOURCE_COMMUNICATION_MANAGER,
                DurationInSeconds = answered ? (int)(endTime - establishedTime).TotalSeconds : 0,
                TotalCallDurationInSeconds = (int)(endTime - startTime).TotalSeconds,
                InstanceId = Switch.NextLogInstanceId(),
                IsConference = isConference,
                WasCallAConference = isConference,
                Subject = Subject,
                CallCount = 1,
                RedialCapability = Capability.When(!string.IsNullOrEmpty(number)),
                MissedCallReason = missed ? missedCallReason : MissedCallReason.Unknown,
                ReadStatus = missed ? CallLogItemReadStatus.Unread : CallLogItemReadStatus.Read,
                CallEvents = new List<CallLogItem>(),
                RemoteParticipants = new List<CallLogParticipant> { participant }
            };
        }

        private bool CanTransferTo(Call toCall) =>
            service != null && toCall != null && toCall != this && toCall.service == service
            && CallRules.IsConnected(state) && CallRules.IsConnected(toCall.state);

        private void RaiseCapabilitiesChanged(Notifier notifier)
        {
            notifier.Add(() => CapabilitiesChanged?.Invoke(this, EventArgs.Empty));
        }

        private string DisplayNameOf(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }
            return service?.User.FindContactName(address) ?? Switch.UserPart(address);
        }

        private T ParticipantOf<T>(string address) where T : Participant
        {
            string number = Switch.UserPart(address);
            bool local = service != null && Switch.Normalize(address) == service.User.Extension;
            object participant = typeof(T) == typeof(ActiveParticipant)
                ? new ActiveParticipant(number, DisplayNameOf(address), address, local)
                : new Participant(number, DisplayNameOf(address), address, local);
            return (T)participant;
        }

        private CallFailureException Refused(string action) =>
            new CallFailureException($"{action} is not possible for call {CallId} in state {state}.");

        private Capability Allowed(Func<bool> rule)
        {
            lock (Switch.Gate)
            {
                return service == null ? Capability.Deny(CapabilityDenialReason.InvalidState) : Capability.When(rule());
            }
        }

        private T Read<T>(Func<T> read)
        {
            lock (Switch.Gate)
            {
                return read();
            }
        }

        private static char ToneCharacter(DtmfTone tone)
        {
            if (tone >= DtmfTone.zero && tone <= DtmfTone.nine)
            {
                return (char)('0' + (int)tone);
            }
            switch (tone)
            {
                case DtmfTone.star:
                    return '*';
                case DtmfTone.pound:
                    return '#';
                default:
                    return (char)('A' + (tone - DtmfTone.A));
            }
        }

        private static char DigitCharacter(AddressDigit digit)
        {
            if (digit >= AddressDigit.Zero && digit <= AddressDigit.Nine)
            {
                return (char)('0' + (int)digit);
            }
            switch (digit)
            {
                case AddressDigit.Star:
                    return '*';
                case AddressDigit.Pound:
                    return '#';
                default:
                    return '+';
            }
        }
    }

    public class Conference
    {
        private readonly Call call;
        private readonly List<ActiveParticipant> participants = new List<ActiveParticipant>();
        private bool locked;

        internal Conference(Call call)
        {
            this.call = call;
        }

        public delegate void ConferenceActionCompletionHandler(CallFailureException error);

        public event EventHandler<DataCollectionChangedEventArgs<ActiveParticipant>> ParticipantsChanged;
        public event EventHandler Started;
        public event EventHandler CapabilitiesChanged;
        // Events that callers subscribe to but that this server never has cause to raise (no video, no presence server).
#pragma warning disable CS0067
        public event EventHandler<BooleanEventArg> EventConferenceStatusChanged;
#pragma warning restore CS0067

        public bool IsLocked
        {
            get
            {
                lock (Switch.Gate)
                {
                    return locked;
                }
            }
        }

        /// <summary>The conference's participants now.</summary>
        public List<ActiveParticipant> Participants
        {
            get
            {
                lock (Switch.Gate)
                {
                    return participants.ToList();
                }
            }
        }

        // A conference made on the user's own call: it can be moderated, listed, locked and muted;
        // the conferencing server's other features are not there.
        public Capability ModerateConferenceCapability => WhenConference();
        public Capability SignInCapability => Capability.NotSupported();
        public Capability ParticipantListRetrievalCapability => WhenConference();
        public Capability InConferenceChatCapability => Capability.NotSupported();
        public Capability MeetingMinutesCapability => Capability.NotSupported();
        public Capability MobileLinkCapability => Capability.NotSupported();
        public Capability ContentSlideViewerCapability => Capability.NotSupported();
        public Capability RequestToBecomeModeratorCapability => Capability.NotSupported();
        public Capability ActiveTalkerCapability => Capability.NotSupported();
        public Capability SetLockStatusCapability => WhenConference();
        public Capability SetLectureModeStatusCapability => Capability.NotSupported();
        public Capability SetContinuationStatusCapability => Capability.NotSupported();
        public Capability StartRecordingCapability => Capability.NotSupported();
        public Capability StopRecordingCapability => Capability.NotSupported();
        public Capability PauseRecordingCapability => Capability.NotSupported();
        public Capability ResumeRecordingCapability => Capability.NotSupported();
        public Capability AssignRecordingNameCapability => Capability.NotSupported();
        public Capability SetVideoAllowedStatusCapability => Capability.NotSupported();
        public Capability SetEntryExitToneStatusCapability => Capability.NotSupported();
        public Capability MultiplePresentersAllowedCapability => Capability.NotSupported();
        public Capability SetVideoSelfSeeCapability => Capability.NotSupported();
        public Capability SetDisplayVideoParticipantNameCapability => Capability.NotSupported();
        public Capability SetVideoLayoutCapability => Capability.NotSupported();
        public Capability ExtendMeetingCapability => Capability.NotSupported();
        public Capability EndConferenceCapability => Capability.NotSupported();
        public Capability RetrieveDialInInformationCapability => Capability.NotSupported();
        public Capability VideoPinCapability => Capability.NotSupported();
        public Capability RaiseHandCapability => Capability.NotSupported();
        public Capability LowerHandCapability => Capability.NotSupported();
        public Capability MuteAllParticipantsCapability => WhenConference();
        public Capability UnmuteAllParticipantsCapability => WhenConference();
        public Capability AddParticipantViaDialoutCapability => Capability.NotSupported();
        public Capability AddTerminalIPAddressViaDialoutCapability => Capability.NotSupported();
        public Capability RemoveParticipantCapability => Capability.NotSupported();
        public Capability RemoveLastParticipantCapability => Capability.NotSupported();
        public Capability AcceptDenyPendingParticipantCapability => Capability.NotSupported();

        /// <summary>A connected call can take another call's far party into its conference.</summary>
        public Capability AddParticipantToCallCapability()
        {
            lock (Switch.Gate)
            {
                return Capability.When(call.Service != null && CallRules.IsConnected(call.CurrentState));
            }
        }

        public Capability GetAddParticipantFromCallCapability(Call other)
        {
            lock (Switch.Gate)
            {
                return Capability.When(CanAdd(other));
            }
        }

        /// <summary>The other call's far party joins this call's conference; the other call ends here.</summary>
        public void AddParticipantFromCall(Call other, ConferenceActionCompletionHandler completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (!CanAdd(other))
                {
                    error = new CallFailureException($"Call {other?.CallId} cannot join the conference of call {call.CallId}.");
                }
                else
                {
                    bool first = !call.IsConferenceCall;
                    var added = new List<ActiveParticipant>();
                    if (first)
                    {
                        added.Add(call.RemoteActiveParticipant());
                    }
                    added.Add(other.RemoteActiveParticipant());
                    participants.AddRange(added);
                    other.MergeInto(notifier);
                    call.BecomeConference(notifier);
                    if (first)
                    {
                        notifier.Add(() => Started?.Invoke(this, EventArgs.Empty));
                    }
                    notifier.Add(() => ParticipantsChanged?.Invoke(this,
                        new DataCollectionChangedEventArgs<ActiveParticipant>(DataCollectionChangeType.Added, added)));
                    notifier.Add(() => CapabilitiesChanged?.Invoke(this, EventArgs.Empty));
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        public void MuteAllParticipants(ConferenceActionCompletionHandler completion) => MuteAll(true, completion);

        public void UnmuteAllParticipants(ConferenceActionCompletionHandler completion) => MuteAll(false, completion);

        public void SetLocked(bool locked, ConferenceActionCompletionHandler completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (!IsActiveConference)
                {
                    error = new CallFailureException($"Call {call.CallId} is not a conference.");
                }
                else if (this.locked != locked)
                {
                    this.locked = locked;
                    notifier.Add(() => CapabilitiesChanged?.Invoke(this, EventArgs.Empty));
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        private bool IsActiveConference => call.IsConferenceCall && call.CurrentState != CallState.Ended;

        private void MuteAll(bool mute, ConferenceActionCompletionHandler completion)
        {
            var notifier = new Notifier();
            CallFailureException error = null;
            lock (Switch.Gate)
            {
                if (!IsActiveConference)
                {
                    error = new CallFailureException($"Call {call.CallId} is not a conference.");
                }
                else
                {
                    List<ActiveParticipant> changed = participants.ToList();
                    notifier.Add(() => ParticipantsChanged?.Invoke(this,
                        new DataCollectionChangedEventArgs<ActiveParticipant>(DataCollectionChangeType.Changed, changed)));
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        private bool CanAdd(Call other) =>
            call.Service != null && other != null && other != call && other.Service == call.Service
            && CallRules.IsConnected(call.CurrentState) && CallRules.IsConnected(other.CurrentState);

        private Capability WhenConference()
        {
            lock (Switch.Gate)
            {
                return Capability.When(IsActiveConference);
            }
        }
    }

    public class CallFeatureService
    {
        private readonly User user;

        internal CallFeatureService(User user)
        {
            this.user = user;
        }

        public delegate void FeatureCompletionHandler(FeatureException error);

        public event EventHandler CallFeatureServiceAvailable;
        public event EventHandler CallFeatureServiceUnavailable;
        public event EventHandler<ExtensionToggleFeatureEventArgs> SendAllCallsStatusChanged;

        /// <summary>A call can be parked while the user is talking on one.</summary>
        public Capability ParkCallCapability => Capability.When(user.IsRegistered && user.CallService.ActiveCall != null);

        public Capability UnparkCallCapability => Capability.When(user.IsRegistered);

        public Capability SendAllCallsCapability => Capability.When(user.IsRegistered);

        /// <summary>When on, calls to the extension go to the voicemail coverage (busy without voicemail).</summary>
        public bool SendAllCallsEnabled
        {
            get
            {
                lock (Switch.Gate)
                {
                    return Switch.SendAllCalls.Contains(user.Extension);
                }
            }
        }

        /// <summary>Parks the active call under the user's extension.</summary>
        public void ParkCall(FeatureCompletionHandler completion)
        {
            var notifier = new Notifier();
            FeatureException error = null;
            lock (Switch.Gate)
            {
                Call active = user.CallService.ActiveCall;
                if (!user.IsRegistered)
                {
                    error = new FeatureException(FeatureExceptionReason.NotRegistered, "The user is not registered.");
                }
                else if (active == null)
                {
                    error = new FeatureException(FeatureExceptionReason.NoActiveCall, "There is no active call to park.");
                }
                else if (Switch.Parked.ContainsKey(user.Extension))
                {
                    error = new FeatureException(FeatureExceptionReason.AlreadyParked, $"A call is already parked under {user.Extension}.");
                }
                else
                {
                    Switch.Parked[user.Extension] = active.Park(notifier);
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        /// <summary>Brings back the call parked under an extension as an established call.</summary>
        public void UnparkCall(string extension, FeatureCompletionHandler completion)
        {
            var notifier = new Notifier();
            FeatureException error = null;
            string key = Switch.Normalize(extension);
            lock (Switch.Gate)
            {
                if (!user.IsRegistered)
                {
                    error = new FeatureException(FeatureExceptionReason.NotRegistered, "The user is not registered.");
                }
                else if (!Switch.Parked.TryGetValue(key, out ParkedCall parked))
                {
                    error = new FeatureException(FeatureExceptionReason.NoParkedCall, $"No call is parked under {extension}.");
                }
                else
                {
                    Switch.Parked.Remove(key);
                    Call.Unpark(user.CallService, parked, notifier);
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        public void EnableSendAllCalls(bool enable, FeatureCompletionHandler completion)
        {
            var notifier = new Notifier();
            FeatureException error = null;
            lock (Switch.Gate)
            {
                if (!user.IsRegistered)
                {
                    error = new FeatureException(FeatureExceptionReason.NotRegistered, "The user is not registered.");
                }
                else if (enable ? Switch.SendAllCalls.Add(user.Extension) : Switch.SendAllCalls.Remove(user.Extension))
                {
                    notifier.Add(() => SendAllCallsStatusChanged?.Invoke(this, new ExtensionToggleFeatureEventArgs()));
                }
            }
            notifier.Add(() => completion?.Invoke(error));
            notifier.Raise();
        }

        internal void Announce(Notifier notifier)
        {
            notifier.Add(() => CallFeatureServiceAvailable?.Invoke(this, EventArgs.Empty));
        }

        internal void Withdraw(Notifier notifier)
        {
            notifier.Add(() => CallFeatureServiceUnavailable?.Invoke(this, EventArgs.Empty));
        }
    }
}

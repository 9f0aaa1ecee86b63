/*
 * Wraps the client SDK call service in a lazily created shared manager and turns SDK call and
 * conference callbacks into plain .NET events for the UI. Calls come into tracking through
 * AddCall, from the service's IncomingCallReceived or CallCreated callbacks once
 * AddCallServiceEvents has hooked them, so CallServiceInstance must be assigned first. Most
 * per-call callbacks lead to CallStateChangedEvent with the SDK object as sender. A few also drive
 * the ringback player, camera setup, video sinks or cached conference state. Static fields such as
 * CurrentCall, ConferenceInstance and ParticipantsList hold the latest call and conference seen
 * and are shared by every caller.
 */
using Avaya.ClientServices;
using Avaya.ClientServices.Capabilities;
using Avaya.ClientServices.Media;
using AuraPlugin.Properties;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;


namespace AuraPlugin.Shared.Classes
{
    [ExcludeFromCodeCoverage]
    class CallManager
    {
        /// <summary>
        /// Filled by GetInstance on first use; it is public, so assigning it directly changes what
        /// every later GetInstance call returns.
        /// </summary>
        public static CallManager CallManagerInstance;
        /// <summary>
        /// AddCallServiceEvents and RemoveCallServiceEvents dereference this without a null test,
        /// so it has to be assigned before either runs.
        /// </summary>
        public static CallService CallServiceInstance;
        /// <summary>
        /// The call built by CreateAudioCall; it is not started there, so the caller passes it to
        /// StartCall once the address is set.
        /// </summary>
        public static Call OutgoingCall;
        /// <summary>
        /// Pending incoming call: set by IncomingCallReceived and cleared by AcceptCall, while
        /// IgnoreIncomingCall leaves the reference in place.
        /// </summary>
        public Call IncomingCall;
        public static string ConferenceLockStatus = "Lock";
        /// <summary>
        /// Renderers registered by the UI; StartRemoteVideoRendering reads only remoteVideo[0], so
        /// at least one remote renderer must be added before a video channel is enabled.
        /// </summary>
        public List<VideoRenderer2> localVideo = new List<VideoRenderer2>();
        public List<VideoRenderer2> remoteVideo = new List<VideoRenderer2>();
        public static int ChannelID = 0;
        /// <summary>
        /// The call the rest of the plugin treats as current; CreateAudioCall and AcceptCall set it
        /// and nothing here clears it.
        /// </summary>
        public static Call CurrentCall;
        public List<VideoChannel> currentVideoChannels = new List<VideoChannel>();
        /// <summary>
        /// Stays null until SetCameraDevice runs on the successful AddVideo path, which is why the
        /// stop methods test it before use.
        /// </summary>
        public CameraVideoSource cameraVideoSource;
        public CameraDevice selectedCamera;
        /// <summary>
        /// Ringback tone from the embedded resources, looped by StartRinging and stopped on remote
        /// answer or call end.
        /// </summary>
        System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer(Resources.ringback);
        /// <summary>
        /// Replaced wholesale by ParticipantsChanged with the conference's own list rather than
        /// merged with the previous contents.
        /// </summary>
        public static List<ActiveParticipant> ParticipantsList = new List<ActiveParticipant>();
        /// <summary>
        /// Last conference that reported participants or capabilities; MuteAll, UnmuteAll and
        /// LockConference use it directly, so one of those callbacks must have fired first.
        /// </summary>
        public static Conference ConferenceInstance = null;

        /// <summary>
        /// IncomingCallReceived and the MuteCall callbacks invoke IncomingCallEvent and MuteEvent
        /// without a null test, so both need a subscriber before calls arrive or mute is toggled.
        /// </summary>
        public event EventHandler IncomingCallEvent;
        public event EventHandler ParticipantsChangedEvent;
        public event EventHandler ConferenceStartedEvent;
        public event EventHandler ConferenceCapabilitiesChangedEvent;
        /// <summary>
        /// General notification whose sender is the SDK object that raised the callback, usually a
        /// Call, not this manager, so subscribers cast sender to read the new state.
        /// </summary>
        public event EventHandler CallStateChangedEvent;
        public event EventHandler MuteEvent;

        public event EventHandler CallStartedEvent;
        public event EventHandler CallEstablishedEvent;
        public event EventHandler CallIgnoredEvent;
        /// <summary>
        /// Carries the ended call, or null when the Ended callback's sender was not a Call.
        /// </summary>
        public event EventHandler<Call> CallEndedEvent;
        public event EventHandler UpdateVideoUIEvent;
        public event EventHandler RemoteAddressChangedEvent;

        /// <summary>
        /// Relays a call's capability change with the call as sender and empty args.
        /// </summary>
        public event EventHandler CallCapabilitiesChanged;
        /// <summary>
        /// Relays the call service's capability change, passing its sender and args through
        /// unchanged.
        /// </summary>
        public event EventHandler CallServiceCapabilitiesChanged;


        /// <summary>
        /// Creates the manager on the first call and returns that same object afterwards, unless
        /// CallManagerInstance is reassigned.
        /// </summary>
        public static CallManager GetInstance()
        {
            if(CallManagerInstance == null)
            {
                CallManagerInstance = new CallManager();
            }
            return CallManagerInstance;
        }

        /// <summary>
        /// Each call adds another subscription, so calling it twice makes every service callback
        /// run its handler twice; pair it with RemoveCallServiceEvents.
        /// </summary>
        public void AddCallServiceEvents()
        {
            CallServiceInstance.IncomingCallReceived += IncomingCallReceived;
            CallServiceInstance.CallCreated += CallCreated;
            CallServiceInstance.CallServiceCapabilityChanged += CallServiceInstance_CallServiceCapabilityChanged;
        }

        /// <summary>
        /// Calls already passed to AddCall keep their per-call handlers until RemoveCall runs for
        /// them.
        /// </summary>
        public void RemoveCallServiceEvents()
        {
            CallServiceInstance.IncomingCallReceived -= IncomingCallReceived;
            CallServiceInstance.CallCreated -= CallCreated;
            CallServiceInstance.CallServiceCapabilityChanged -= CallServiceInstance_CallServiceCapabilityChanged;
        }

        /// <summary>
        /// The call is stored and fully subscribed before the UI is told, so a UI handler reading
        /// IncomingCall sees a wired call.
        /// </summary>
        public void IncomingCallReceived(object sender, CallEventArgs e)
        {
            IncomingCall = e.Call;
            AddCall(IncomingCall);
            IncomingCallEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribes to each call the service reports as created; incoming calls are subscribed by
        /// IncomingCallReceived instead.
        /// </summary>
        public void CallCreated(object sender, CallEventArgs e)
        {
            AddCall(e.Call);
        }

        void CallServiceInstance_CallServiceCapabilityChanged(object sender, EventArgs e)
        {
            if (CallServiceCapabilitiesChanged != null)
                CallServiceCapabilitiesChanged(sender, e);
        }

        /// <summary>
        /// Builds the call and sets its remote address but does not start it. Without a call
        /// service it only logs a warning and leaves OutgoingCall and CurrentCall untouched.
        /// </summary>
        public void CreateAudioCall(string number)
        {
            if (CallServiceInstance != null)
            {
                  OutgoingCall = CallServiceInstance.CreateCall();
                OutgoingCall.RemoteAddress = number;
                CurrentCall = OutgoingCall;
            }
            else
            {
                SharedFactoryObject.logger.LogWarning("Please relogin call service");
            }
        }

        /// <summary>
        /// A null call is ignored; starting is kept separate from CreateAudioCall so the address
        /// can be set first.
        /// </summary>
        public void StartCall(Call call)
        {
            if (call != null)
            {
                call.Start();
            }
        }

        /// <summary>
        /// Handlers are detached right after End, so any Ended callback the SDK raises after that
        /// no longer reaches CallEnded or CallEndedEvent.
        /// </summary>
        public void EndCall(Call call)
        {
            if (call != null)
            {
                call.End();
                RemoveCall(call);
            }
        }

        /// <summary>
        /// Raises CallIgnoredEvent itself instead of relying on the call's own Ignored callback,
        /// whose handler RemoveCall has just detached.
        /// </summary>
        public void IgnoreIncomingCall()
        {
            if (IncomingCall != null)
            {
                IncomingCall.Ignore();
                RemoveCall(IncomingCall);

                if (CallIgnoredEvent != null)
                {
                    CallIgnoredEvent(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// When the offer carries incoming video, video setup is requested before Accept so the UI
        /// and camera preparation begin alongside answering.
        /// </summary>
        public void AcceptCall()
        {
            if (IncomingCall != null)
            {
                if (IncomingCall.IncomingVideoStatus == IncomingVideoStatus.IncomingVideo)
                {
                    AddVideo(IncomingCall);
                }
                IncomingCall.Accept();
                CurrentCall = IncomingCall;
            }
            // Cleared even when it was already null, leaving no pending incoming call.
            IncomingCall = null;
        }

        /// <summary>
        /// Toggles mute on the service's ActiveCall, not on CurrentCall: a muted call is unmuted
        /// and an unmuted one muted. MuteEvent fires from the SDK callback whether or not error is
        /// set, so listeners should re-read AudioMuted rather than assume the toggle took effect.
        /// </summary>
        public void MuteCall()
        {
            if (CallServiceInstance != null)
            {
                Call call = CallServiceInstance.ActiveCall;
                if (call != null)
                {
                    if (call.AudioMuted)
                    {
                        call.MuteAudio(false, (error) =>
                        {
                            MuteEvent(this, EventArgs.Empty);
                        });
                    }
                    else
                    {
                        call.MuteAudio(true, (error) =>
                        {
                            MuteEvent(this, EventArgs.Empty);
                        });
                    }
                }
            }
            else
            {
                SharedFactoryObject.logger.LogWarning("Please relogin call service");
            }
        }

        /// <summary>
        /// Raises the UI event first, then asks the SDK for the video mode; only a successful
        /// result goes on to StartLocalVideo and so creates the camera source.
        /// </summary>
        public void AddVideo(Call call)
        {
            if (UpdateVideoUIEvent != null)
            {
                UpdateVideoUIEvent(this, EventArgs.Empty);
            }

            call.SetVideoMode(VideoMode.StaticInvalidSelfView, (error) =>
            {
                if (error != null)
                {
                    SharedFactoryObject.logger.LogError("Set video mode error : " + error.Message);
                }
                else
                {
                    SharedFactoryObject.logger.LogSuccess("Set video mode success.");
                    StartLocalVideo();
                }
            });
        }

        /// <summary>
        /// Starting local video only picks a camera here; the sink is attached later by
        /// StartVideoTransmission when VideoChannelsUpdated reports an enabled channel.
        /// </summary>
        void StartLocalVideo()
        {
            SetCameraDevice();
        }

        /// <summary>
        /// Stops capture and detaches both the sent and preview sinks; the source object is kept
        /// until the next SetCameraDevice replaces it.
        /// </summary>
        public void StopLocalVideo()
        {
            if(cameraVideoSource != null)
            {
                cameraVideoSource.Stop();
                cameraVideoSource.setVideoSink(null);
                cameraVideoSource.setPreviewVideoSink(null);
            }
        }

        /// <summary>
        /// Does the same teardown as StopLocalVideo.
        /// </summary>
        public void StopVideoWindow()
        {
            if (cameraVideoSource != null)
            {
                cameraVideoSource.Stop();
                cameraVideoSource.setVideoSink(null);
                cameraVideoSource.setPreviewVideoSink(null);
            }
        }

        /// <summary>
        /// Each call replaces cameraVideoSource with a new one; with no cameras present,
        /// selectedCamera keeps its previous value. With two cameras listed, index 0 is chosen.
        /// </summary>
        public void SetCameraDevice()
        {
            cameraVideoSource = new CameraVideoSource();
            if (cameraVideoSource.Cameras.Count > 0)
            {
                selectedCamera = cameraVideoSource.Cameras[0];
            }   
        }

        public void AddLocalVideoRenderer(VideoRenderer2 localVideoRenderer)
        {
            localVideo.Add(localVideoRenderer);
        }

        public void AddRemoteVideoRenderer(VideoRenderer2 remoteVideoRenderer)
        {
            remoteVideo.Add(remoteVideoRenderer);
        }

        /// <summary>
        /// Maps a keypad character to the SDK tone and sends it on the user's active call. Only
        /// 0-9, *, # and uppercase A-D are accepted; for example 'B' sends DtmfTone.B, while 'b'
        /// reaches default, is logged and nothing is sent.
        /// </summary>
        public void SendDTMF(char tone)
        {
            // Placeholder only; every path that reaches the send assigns it in the switch.
            DtmfTone dtmfTone = DtmfTone.zero;
            switch (tone)
            {
                case '0':
                    dtmfTone = DtmfTone.zero;
                    break;
                case '1':
                    dtmfTone = DtmfTone.one;
                    break;

                case '2':
                    dtmfTone = DtmfTone.two;
                    break;
                case '3':
                    dtmfTone = DtmfTone.three;
                    break;
                case '4':
                    dtmfTone = DtmfTone.four;
                    break;
                case '5':
                    dtmfTone = DtmfTone.five;
                    break;
                case '6':
                    dtmfTone = DtmfTone.six;
                    break;
                case '7':
                    dtmfTone = DtmfTone.seven;
                    break;
                case '8':
                    dtmfTone = DtmfTone.eight;
                    break;
                case '9':
                    dtmfTone = DtmfTone.nine;
                    break;
                case '*':
                    dtmfTone = DtmfTone.star;
                    break;
                case 'A':
                    dtmfTone = DtmfTone.A;
                    break;
                case 'B':
                    dtmfTone = DtmfTone.B;
                    break;
                case 'C':
                    dtmfTone = DtmfTone.C;
                    break;
                case 'D':
                    dtmfTone = DtmfTone.D;
                    break;
                case '#':
                    dtmfTone = DtmfTone.pound;
                    break;
                default:
                    SharedFactoryObject.logger.LogWarning("Enter Valid Character");
                    return;
            }
            // Goes through SDKManager's user rather than CallServiceInstance and needs an active
            // call on that service.
            SDKManager.GetUser().CallService.ActiveCall.SendDtmf(dtmfTone);
        }

        /// <summary>
        /// PlayLooping repeats the tone until StopRinging; CallRemoteAlerting starts it.
        /// </summary>
        public void StartRinging()
        {
            soundPlayer.PlayLooping();
        }

        public void StopRinging()
        {
            soundPlayer.Stop();
        }

        /// <summary>
        /// Subscribes this manager to every callback of the call and of its Conference. RemoveCall
        /// mirrors this list one for one, so a handler added here must also be removed there, and
        /// adding the same call twice doubles every handler.
        /// </summary>
        public void AddCall(Call call)
        {
            call.Started += CallStarted;
            call.RemoteAlerting += CallRemoteAlerting;
            call.Ignored += CallIgnored;
            call.Established += CallEstablished;
            call.RemoteAddressChanged += CallRemoteAddressChanged;
            call.Ended += CallEnded;
            call.CapabilitiesChanged += Call_CapabilitiesChanged;
            call.Held += CallHeld;
            call.VideoChannelsUpdated += VideoChannelsUpdated;
            call.AllowedVideoDirectionChanged += AllowedVideoDirectionChanged;
            call.ConferenceStatusChanged += ConferenceStatusChanged;
            call.Conference.ParticipantsChanged += ParticipantsChanged;
            call.Conference.Started += ConferenceStarted;
            call.Conference.CapabilitiesChanged += ConferenceCapabilitiesChanged;
            call.Conference.EventConferenceStatusChanged += EventConferenceStatusChanged;
            call.Unheld += CallUnHeld;
            call.HeldRemotely += this.Call_HeldRemotely;
            call.UnheldRemotely += this.Call_UnheldRemotely;
            call.Joined += this.Call_Joined;
            call.Denied += this.Call_Denied;
            call.Failed += this.Call_Failed;
            call.AudioMuteStatusChanged += Call_AudioMuteStatusChanged;
            call.IncomingVideoAddRequestReceived += Call_IncomingVideoAddRequestReceived;
            call.IncomingVideoAddRequestAccepted += Call_IncomingVideoAddRequestAccepted;
            call.IncomingVideoAddRequestDenied += Call_IncomingVideoAddRequestDenied;
            call.IncomingVideoAddRequestTimedOut += Call_IncomingVideoAddRequestTimedOut;
            call.ServiceAvailable += Call_ServiceAvailable;
            call.ServiceUnavailable += Call_ServiceUnavailable;
            call.Redirected += Call_Redirected;
            call.Queued += Call_Queued;
            call.ParticipantMatchedContactsChanged += Call_ParticipantMatchedContactsChanged;
            call.SpeakerSilenceStatusChanged += Call_SpeakerSilenceStatusChanged;
        }

        /// <summary>
        /// Removing a handler that was never added does nothing in .NET, so calling this twice for
        /// one call, as EndCall followed by CallEnded can do, has no extra effect.
        /// </summary>
        public void RemoveCall(Call call)
        {
            call.Started -= CallStarted;
            call.RemoteAlerting -= CallRemoteAlerting;
            call.Ignored -= CallIgnored;
            call.Established -= CallEstablished;
            call.RemoteAddressChanged -= CallRemoteAddressChanged;
            call.Ended -= CallEnded;
            call.CapabilitiesChanged -= Call_CapabilitiesChanged;
            call.Held -= CallHeld;
            call.VideoChannelsUpdated -= VideoChannelsUpdated;
            call.AllowedVideoDirectionChanged -= AllowedVideoDirectionChanged;
            call.ConferenceStatusChanged -= ConferenceStatusChanged;
            call.Conference.ParticipantsChanged -= ParticipantsChanged;
            call.Conference.Started -= ConferenceStarted;
            call.Conference.CapabilitiesChanged -= ConferenceCapabilitiesChanged;
            call.Conference.EventConferenceStatusChanged -= EventConferenceStatusChanged;
            call.Unheld -= CallUnHeld;
            call.HeldRemotely -= this.Call_HeldRemotely;
            call.UnheldRemotely -= this.Call_UnheldRemotely;
            call.Joined -= this.Call_Joined;
            call.Denied -= this.Call_Denied;
            call.Failed -= this.Call_Failed;
            call.AudioMuteStatusChanged -= Call_AudioMuteStatusChanged;
            call.IncomingVideoAddRequestReceived -= Call_IncomingVideoAddRequestReceived;
            call.IncomingVideoAddRequestAccepted -= Call_IncomingVideoAddRequestAccepted;
            call.IncomingVideoAddRequestDenied -= Call_IncomingVideoAddRequestDenied;
            call.IncomingVideoAddRequestTimedOut -= Call_IncomingVideoAddRequestTimedOut;
            call.ServiceAvailable -= Call_ServiceAvailable;
            call.ServiceUnavailable -= Call_ServiceUnavailable;
            call.Redirected -= Call_Redirected;
            call.Queued -= Call_Queued;
            call.ParticipantMatchedContactsChanged -= Call_ParticipantMatchedContactsChanged;
            call.SpeakerSilenceStatusChanged -= Call_SpeakerSilenceStatusChanged;
        }

        /// <summary>
        /// Raises the general state event with the call as sender, then the start event with this
        /// manager as sender.
        /// </summary>
        private void CallStarted(object sender, EventArgs e)
        {
               if (CallStateChangedEvent != null)
                 {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                 }

            if (CallStartedEvent != null)
            {
                CallStartedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The remote side is ringing, so the local ringback loop starts; CallEstablished or
        /// CallEnded stop it.
        /// </summary>
        private void CallRemoteAlerting(object sender, RemoteAlertingEventArgs e)
        {
            StartRinging();

            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// Reached only for the SDK's own Ignored callback on calls still subscribed.
        /// </summary>
        private void CallIgnored(object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }

            if (CallIgnoredEvent != null)
            {
                CallIgnoredEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Ringback stops before listeners are told, so the tone does not run on into the connected
        /// call.
        /// </summary>
        private void CallEstablished(object sender, EventArgs e)
        {
            StopRinging();
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }

            if (CallEstablishedEvent != null)
            {
                CallEstablishedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only the first channel is examined: when it is enabled, the local camera is wired to its
        /// sink and remote rendering starts for the same channel id. For example, channels [3
        /// enabled, 5 enabled] start video on channel 3 only, while an empty or null list only
        /// raises the state event.
        /// </summary>
        public void VideoChannelsUpdated(Object sender, VideoChannelsEventArgs e)
        {
            if (e.VideoChannels != null)
            {
                if (e.VideoChannels.Count > 0)
                {
                    if (e.VideoChannels[0].IsEnabled)
                    {
                        VideoChannel channel = e.VideoChannels[0];
                        StartVideoTransmission(channel.ChannelId);
                        StartRemoteVideoRendering(channel.ChannelId);
                    }
                }
            }
           
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// Uses cameraVideoSource, so AddVideo must have succeeded first; the sink comes from
        /// SDKManager's video interface for the given channel.
        /// </summary>
        void StartVideoTransmission(int channelId)
        {
            VideoSink videoSink = SDKManager.VideoInterfaceInstance.getLocalVideoSink(channelId);
            cameraVideoSource.setVideoSink(videoSink);
        }

        /// <summary>
        /// Detaches only the sent sink and leaves capture and preview running.
        /// </summary>
        void StopVideoTransmission()
        {
            if (cameraVideoSource != null)
            {
                cameraVideoSource.setVideoSink(null);
            }
        }

        /// <summary>
        /// Picks remoteVideo[0] before the try, so an empty renderer list throws from here;
        /// failures from the source lookup are logged instead of being thrown back into the SDK
        /// callback.
        /// </summary>
        void StartRemoteVideoRendering(int channelId)
        {
            VideoRenderer2 renderer = remoteVideo[0];
            try
            {
                VideoSource remoteVideoSource = SDKManager.VideoInterfaceInstance.getRemoteVideoSource(channelId);

            }
            catch (Exception e)
            {
                SharedFactoryObject.logger.LogError("Remote rendering failed.", e);
            }
        }

        /// <summary>
        /// A channel id of -1 means no channel and is skipped; a missing source is logged,
        /// otherwise its sink is cleared.
        /// </summary>
        void StopRemoteVideoRendering(int channelId)
        {
            if (channelId != -1)
            {
                VideoSource remoteVideoSource = SDKManager.VideoInterfaceInstance.getRemoteVideoSource(channelId);

                if (remoteVideoSource == null)
                {
                    SharedFactoryObject.logger.LogWarning(string.Format("StopRemoteVideoRendering(): Unable to locate video source for channel id = {0}", channelId));
                    return;
                }

                SDKManager.VideoInterfaceInstance.getRemoteVideoSource(channelId).setVideoSink(null);
            }
        }

        /// <summary>
        /// Raises the address event with this manager as sender, then the general event with the
        /// call.
        /// </summary>
        private void CallRemoteAddressChanged(object sender, RemoteAddressChangedEventArgs e)
        {
               if (RemoteAddressChangedEvent != null)
                 {
                     RemoteAddressChangedEvent(this, EventArgs.Empty);
                 }
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }


        /// <summary>
        /// Stops ringback, unsubscribes the call when sender is a Call and passes that call, or
        /// null, to CallEndedEvent. CurrentCall and OutgoingCall are not cleared here.
        /// </summary>
        private void CallEnded(object sender, CallEndedEventArgs e)
        {
            StopRinging();
            Call call = sender as Call;
            if (call != null)
            {
                RemoveCall(call);
            }

            if (CallEndedEvent != null)
            {
                CallEndedEvent(this, call);
            }
        }

        /// <summary>
        /// Drops the SDK's args and forwards EventArgs.Empty with the call as sender.
        /// </summary>
        void Call_CapabilitiesChanged(object sender, EventArgs e)
        {
            if (CallCapabilitiesChanged != null)
                CallCapabilitiesChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Local hold and unhold are reported only as general state changes.
        /// </summary>
        void CallHeld(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void CallUnHeld(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// A call's conference status change is reported as an ordinary call state change.
        /// </summary>
        public void ConferenceStatusChanged(Object sender, EventArgs e)
        {
               if (CallStateChangedEvent != null)
                 {
                       CallStateChangedEvent(sender, EventArgs.Empty);
                 }
        }

        /// <summary>
        /// Forwarded with this manager as sender; the conference itself is not cached here.
        /// </summary>
        private void ConferenceStarted(object sender, EventArgs e)
        {
            if (ConferenceStartedEvent != null)
            {
                ConferenceStartedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Caches the reporting conference so MuteAll, UnmuteAll and LockConference act on it.
        /// </summary>
        private void ConferenceCapabilitiesChanged(object sender, EventArgs e)
        {
            ConferenceInstance = (Conference)sender;
            if (ConferenceCapabilitiesChangedEvent != null)
            {
                ConferenceCapabilitiesChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The change args are ignored, so subscribers re-read ParticipantsList as a full list
        /// rather than applying a delta.
        /// </summary>
        private void ParticipantsChanged(object sender, DataCollectionChangedEventArgs<ActiveParticipant> participants)
        {
            ConferenceInstance = (Conference)sender;
            // get the new changed particpants from the available participants list
            ParticipantsList = ConferenceInstance.Participants;
            if (ParticipantsChangedEvent != null)
            {
                ParticipantsChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Logs the new direction, then reports it as a state change.
        /// </summary>
        void AllowedVideoDirectionChanged(Object sender, AllowedVideoDirectionChangedEventArgs e)
        {
            SharedFactoryObject.logger.LogInfo(string.Format("New allowed video direction: {0}", e.VideoDirection));

            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// Only logged; no event is raised for this status.
        /// </summary>
        void EventConferenceStatusChanged(Object sender, BooleanEventArg e)
        {
            SharedFactoryObject.logger.LogInfo(string.Format("Conference changed status to Event Conference: {0}", e.Value));
        }

        /// <summary>
        /// Speaker silence uses the mute args type but is reported only as a general state change.
        /// </summary>
        void Call_SpeakerSilenceStatusChanged(Object sender, AudioMuteStatusChangedEventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_ParticipantMatchedContactsChanged(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_Queued(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_Redirected(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_ServiceUnavailable(object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_ServiceAvailable(object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// Each stage of a remote request to add video, whether received, accepted, denied or timed
        /// out, is only reported as state; nothing here answers the request.
        /// </summary>
        void Call_IncomingVideoAddRequestTimedOut(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_IncomingVideoAddRequestDenied(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_IncomingVideoAddRequestAccepted(Object sender, VideoChannelEventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        void Call_IncomingVideoAddRequestReceived(Object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        private void Call_AudioMuteStatusChanged(object sender, AudioMuteStatusChangedEventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// The failure details in e are dropped; subscribers learn only that state changed.
        /// </summary>
        private void Call_Failed(object sender, CallFailureEventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        private void Call_Denied(object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        private void Call_Joined(object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// Remote hold and unhold are reported the same way as local hold.
        /// </summary>
        private void Call_UnheldRemotely(object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        private void Call_HeldRemotely(object sender, EventArgs e)
        {
            if (CallStateChangedEvent != null)
                {
                    CallStateChangedEvent(sender, EventArgs.Empty);
                }
        }

        /// <summary>
        /// Sends the request for the cached conference; the result arrives asynchronously and only
        /// errors are logged.
        /// </summary>
        public void UnmuteAll()
        {
            ConferenceInstance.UnmuteAllParticipants((error) =>
            {
                if (error != null)
                {
                    SharedFactoryObject.logger.LogError("UnmuteAll error : " + error.Message);
                }
            });
        }

        /// <summary>
        /// Same pattern as UnmuteAll: asynchronous, and silent on success.
        /// </summary>
        public void MuteAll()
        {
            ConferenceInstance.MuteAllParticipants((error) =>
            {
                if (error != null)
                {
                    SharedFactoryObject.logger.LogError("MuteAll error : " + error.Message);
                }
            });
        }

        /// <summary>
        /// Reads IsLocked at the time of the call and sends the opposite value; success is silent
        /// and only errors are logged.
        /// </summary>
        public void LockConference()
        {
            // if the conferenceInstance  not locked - Lock it
            if (ConferenceInstance.IsLocked == false)
            {
                ConferenceInstance.SetLocked(true, (error) => {
                    if (error != null)
                    {
                        SharedFactoryObject.logger.LogError("Lock error : " + error.Message);
                    }
                });
            }
            else //if it is already locked - Unlock it
            {
                ConferenceInstance.SetLocked(false, (error) => {
                    if (error != null)
                    {
                        SharedFactoryObject.logger.LogError("Unlock error : " + error.Message);
                    }
                });
            }
        }
    }
}

/*
 * Mirrors an Avaya SDK conference's capabilities as AppCapability copies and forwards three
 * participant operations to the held SDK conference. The constructor reads each capability
 * property once, so the exposed values reflect the moment of wrapping; to see later changes, a new
 * wrapper must be built through FromSDK. The methods, by contrast, query or act on the live SDK
 * object on every call. On an unbound wrapper they return null or do nothing.
 */
using Avaya.ClientServices;
using AuraPlugin.Helper;
using System;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppConference
    {
        /// <summary>
        /// Each property holds a copy of one SDK capability's allowed flag and denial reason. It is
        /// null when the SDK returned no capability or the wrapper was built with the parameterless
        /// constructor. Setting one changes only this wrapper, not what the SDK allows.
        /// </summary>
        public AppCapability ModerateConferenceCapability { get; set; }
        public AppCapability SignInCapability { get; set; }
        public AppCapability ParticipantListRetrievalCapability { get; set; }
        public AppCapability InConferenceChatCapability { get; set; }
        public AppCapability MeetingMinutesCapability { get; set; }
        public AppCapability MobileLinkCapability { get; set; }
        public AppCapability ContentSlideViewerCapability { get; set; }
        public AppCapability RequestToBecomeModeratorCapability { get; set; }
        public AppCapability ActiveTalkerCapability { get; set; }
        public AppCapability SetLockStatusCapability { get; set; }
        public AppCapability SetLectureModeStatusCapability { get; set; }
        public AppCapability SetContinuationStatusCapability { get; set; }
        public AppCapability StartRecordingCapability { get; set; }
        public AppCapability StopRecordingCapability { get; set; }
        public AppCapability PauseRecordingCapability { get; set; }
        public AppCapability ResumeRecordingCapability { get; set; }
        public AppCapability AssignRecordingNameCapability { get; set; }
        public AppCapability SetVideoAllowedStatusCapability { get; set; }
        public AppCapability SetEntryExitToneStatusCapability { get; set; }
        public AppCapability MultiplePresentersAllowedCapability { get; set; }
        public AppCapability SetVideoSelfSeeCapability { get; set; }
        public AppCapability SetDisplayVideoParticipantNameCapability { get; set; }
        public AppCapability SetVideoLayoutCapability { get; set; }
        public AppCapability ExtendMeetingCapability { get; set; }
        public AppCapability EndConferenceCapability { get; set; }
        public AppCapability RetrieveDialInInformationCapability { get; set; }
        public AppCapability VideoPinCapability { get; set; }
        public AppCapability RaiseHandCapability { get; set; }
        public AppCapability LowerHandCapability { get; set; }
        public AppCapability MuteAllParticipantsCapability { get; set; }
        public AppCapability UnmuteAllParticipantsCapability { get; set; }
        public AppCapability AddParticipantViaDialoutCapability { get; set; }
        public AppCapability AddTerminalIPAddressViaDialoutCapability { get; set; }
        public AppCapability RemoveParticipantCapability { get; set; }
        public AppCapability RemoveLastParticipantCapability { get; set; }
        public AppCapability AcceptDenyPendingParticipantCapability { get; set; }

        #region sdk
        /// <summary>
        /// The SDK conference this wrapper was built from. It is null for unbound instances, and
        /// every method checks it before use.
        /// </summary>
        private Conference _conference;

        /// <summary>
        /// Creates an unbound wrapper: all capabilities stay null, ToSdk returns null, the
        /// capability queries return null, and AddParticipantFromCall never calls back.
        /// </summary>
        public AppConference()
        {
        }

        /// <summary>
        /// Requires a non-null conference, because its properties are read before any check;
        /// FromSDK handles null by returning null without constructing. All 36 capabilities are
        /// copied independently of one another.
        /// </summary>
        public AppConference(Conference conference)
        {
            _conference = conference;
            ModerateConferenceCapability = AppCapability.FromSDK(conference.ModerateConferenceCapability);
            SignInCapability = AppCapability.FromSDK(conference.SignInCapability);
            ParticipantListRetrievalCapability = AppCapability.FromSDK(conference.ParticipantListRetrievalCapability);
            InConferenceChatCapability = AppCapability.FromSDK(conference.InConferenceChatCapability);
            MeetingMinutesCapability = AppCapability.FromSDK(conference.MeetingMinutesCapability);
            MobileLinkCapability = AppCapability.FromSDK(conference.MobileLinkCapability);
            ContentSlideViewerCapability = AppCapability.FromSDK(conference.ContentSlideViewerCapability);
            RequestToBecomeModeratorCapability = AppCapability.FromSDK(conference.RequestToBecomeModeratorCapability);
            ActiveTalkerCapability = AppCapability.FromSDK(conference.ActiveTalkerCapability);
            SetLockStatusCapability = AppCapability.FromSDK(conference.SetLockStatusCapability);
            SetLectureModeStatusCapability = AppCapability.FromSDK(conference.SetLectureModeStatusCapability);
            SetContinuationStatusCapability = AppCapability.FromSDK(conference.SetContinuationStatusCapability);
            StartRecordingCapability = AppCapability.FromSDK(conference.StartRecordingCapability);
            StopRecordingCapability = AppCapability.FromSDK(conference.StopRecordingCapability);
            PauseRecordingCapability = AppCapability.FromSDK(conference.PauseRecordingCapability);
            ResumeRecordingCapability = AppCapability.FromSDK(conference.ResumeRecordingCapability);
            AssignRecordingNameCapability = AppCapability.FromSDK(conference.AssignRecordingNameCapability);
            SetVideoAllowedStatusCapability = AppCapability.FromSDK(conference.SetVideoAllowedStatusCapability);
            SetEntryExitToneStatusCapability = AppCapability.FromSDK(conference.SetEntryExitToneStatusCapability);
            MultiplePresentersAllowedCapability = AppCapability.FromSDK(conference.MultiplePresentersAllowedCapability);
            SetVideoSelfSeeCapability = AppCapability.FromSDK(conference.SetVideoSelfSeeCapability);
            SetDisplayVideoParticipantNameCapability = AppCapability.FromSDK(conference.SetDisplayVideoParticipantNameCapability);
            SetVideoLayoutCapability = AppCapability.FromSDK(conference.SetVideoLayoutCapability);
            ExtendMeetingCapability = AppCapability.FromSDK(conference.ExtendMeetingCapability);
            EndConferenceCapability = AppCapability.FromSDK(conference.EndConferenceCapability);
            RetrieveDialInInformationCapability = AppCapability.FromSDK(conference.RetrieveDialInInformationCapability);
            VideoPinCapability = AppCapability.FromSDK(conference.VideoPinCapability);
            RaiseHandCapability = AppCapability.FromSDK(conference.RaiseHandCapability);
            LowerHandCapability = AppCapability.FromSDK(conference.LowerHandCapability);
            MuteAllParticipantsCapability = AppCapability.FromSDK(conference.MuteAllParticipantsCapability);
            UnmuteAllParticipantsCapability = AppCapability.FromSDK(conference.UnmuteAllParticipantsCapability);
            AddParticipantViaDialoutCapability = AppCapability.FromSDK(conference.AddParticipantViaDialoutCapability);
            AddTerminalIPAddressViaDialoutCapability = AppCapability.FromSDK(conference.AddTerminalIPAddressViaDialoutCapability);
            RemoveParticipantCapability = AppCapability.FromSDK(conference.RemoveParticipantCapability);
            RemoveLastParticipantCapability = AppCapability.FromSDK(conference.RemoveLastParticipantCapability);
            AcceptDenyPendingParticipantCapability = AppCapability.FromSDK(conference.AcceptDenyPendingParticipantCapability);
        }
        /// <summary>
        /// Maps null to null, so callers can wrap an optional SDK conference without a separate
        /// check.
        /// </summary>
        public static AppConference FromSDK(Conference conference)
        {
            if (conference == null) { return null; };
            return new AppConference(conference);
        }

        /// <summary>
        /// Returns the same SDK conference the constructor received, or null for an unbound
        /// wrapper.
        /// </summary>
        public Conference ToSdk() { return _conference; }
        #endregion

        #region Methods
        /// <summary>
        /// Unlike the copied properties, this asks the SDK conference each time it is called, so
        /// the result reflects the conference's current state.
        /// </summary>
        public virtual AppCapability AddParticipantToCallCapability()
        {
            if (_conference != null)
            {
                // The SDK result passes through FromSDK, so a null capability from the SDK comes
                // back as null.
                return AppCapability.FromSDK(_conference.AddParticipantToCallCapability());
            }
            return null;
        }

        /// <summary>
        /// Passes the CallFailureException reported on completion to callback, and a null callback
        /// discards it. call must be non-null, because its SDK object is taken before the SDK is
        /// invoked. With no conference bound, call is not touched and the callback is never
        /// invoked.
        /// </summary>
        public virtual void AddParticipantFromCall(AppCall call, Action<CallFailureException> callback)
        {
            if (_conference != null)
            {
                // The lambda turns the SDK's ConferenceActionCompletionHandler delegate into the
                // plain Action used on the app side.
                _conference.AddParticipantFromCall(call.ToSdk(), new Conference.ConferenceActionCompletionHandler((CallFailureException err) =>
                {
                    callback?.Invoke(err);
                }));
            }
        }

        /// <summary>
        /// Queries the live conference about adding toCall specifically. toCall must be non-null,
        /// but an unbound wrapper returns null without touching it.
        /// </summary>
        public virtual AppCapability GetAddParticipantFromCallCapability(AppCall toCall)
        {
            if (_conference != null)
            {
                return AppCapability.FromSDK(_conference.GetAddParticipantFromCallCapability(toCall.ToSdk()));
            }
            return null;
        }
        #endregion
    }
}

using AuraPlugin.Types.Cls.sdk_classes;
using Avaya.ClientServices;
using Avaya.ClientServices.Media;
using System;
using System.Dynamic;
using System.Linq;

namespace AuraPlugin.Helper
{
    public static class ExtensionMethods
    {
        public static long ToUnixTimeSeconds(this DateTime date)
        {
            return new DateTimeOffset(date.ToLocalTime()).ToUnixTimeSeconds();
        }

        public static string CallTypeToString(this CallType callType)
        {
            switch (callType)
            {
                case CallType.DefaultRegisteredService:
                    return "DefaultRegisteredService";
                case CallType.HttpMeetMe:
                    return "HttpMeetMe";
                case CallType.HttpGuestWithAuthorizationToken:
                    return "HttpGuestWithAuthorizationToken";
                default:
                    return "Unknown type";
            }
        }

        public static string CapabiltityToAllowedDenied(this AppCapability cap)
        {
            return cap.Allowed ? "Allowed" : cap.DenialReason.ToString();
        }

        public static string ServiceStatusToEnabledDenied(this AppServiceStatus status)
        {
            return status.IsEnabled ? "Enabled" : status.DisabledReason.ToString();
        }
        public static dynamic BasicCallLogParticipantDetail(this AppCallLogParticipant participant)
        {
            if (participant == null)
            {
                return new { };
            }
            return new
            {
                remoteAdress = participant.RemoteAddress ?? string.Empty,
                remoteNumber = participant.RemoteNumber ?? string.Empty,
                displayName = participant?.DisplayName ?? string.Empty,
                sourceType = participant.SourceType.ToString(),
                enterTime = participant.EnterTime.ToUnixTimeSeconds(),
                leaveTime = participant.LeaveTime.ToUnixTimeSeconds(),
                isModerator = participant.IsModerator,
                isRestrictedParticipant = participant.IsRestrictedParticipant
            };
        }
        public static dynamic BasicCallLogDetail(this AppCallLogItem callLog)
        {
            if (callLog == null)
            {
                return new { };
            }
            return new
            {
                remoteNumber = callLog.RemoteNumber,
                localUserName = callLog.LocalUserName,
                startTime = callLog.StartTime.ToUnixTimeSeconds(),
                endTime = callLog.EndTime.ToUnixTimeSeconds(),
                callType = callLog.CallType.CallTypeToString(),
                isIgnored = callLog.IsIgnored,
                actionType = callLog.ActionType.ToString(),
                sourceType = callLog.SourceType.ToString(),
                durationInSeconds = callLog.DurationInSeconds,
                totalCallDurationInSeconds = callLog.TotalCallDurationInSeconds,
                instanceId = callLog.InstanceId,
                isRemote = callLog.IsRemote,
                isConference = callLog.IsConference,
                wasCallAConference = callLog.WasCallAConference,
                isAutomaticCallDistributionCall = callLog.IsAutomaticCallDistributionCall,
                isCallerIdPrivate = callLog.IsCallerIdPrivate,
                subject = callLog.Subject,
                callLogUniqueId = callLog.GenerateUniqueIdForCallLog(),
                callCount = callLog.CallCount,
                redialCapability = callLog.RedialCapability,
                missedCallReason = callLog.MissedCallReason.ToString(),
                readStatus = callLog.ReadStatus,
                callEvents = callLog.CallEvents.Select(c => c.BasicCallLogDetail()),
                remoteParticipants = callLog.RemoteParticipants.Select(rp => rp.BasicCallLogParticipantDetail())
            };
        }

        public static dynamic BasicAppContactEmail(this AppContactEmail appContactEmail)
        {
            if (appContactEmail == null)
            {
                return new { };
            }
            return new
            {
                email = appContactEmail.Email,
                label = appContactEmail.Label
            };
        }

        public static dynamic BasicContactDetail(this AppContact contact)
        {
            if (contact == null)
            {
                return new { };
            }
            return new
            {
                uniqueAddressForMatching = contact.UniqueAddressForMatching,
                displayName = contact.DisplayName,
                firstName = contact.FirstName,
                middleName = contact.MiddleName,
                lastName = contact.LastName,
                phoneNumbers = contact.PhoneNumbers.Select(p => p.PhoneNumber),
                emailAddresses = contact.EmailAddresses.Select(e => e.BasicAppContactEmail()),
                title = contact.Title,
                manager = contact.Manager,
                department = contact.Department,
                company = contact.Company,
                location = contact.Location,
                streetAddress = contact.StreetAddress,
                city = contact.City,
                state = contact.State,
                country = contact.Country,
                postalCode = contact.PostalCode,
                notes = contact.Notes,
                sources = contact.Sources,
                isFavorite = contact.IsFavorite,
                isVip = contact.IsVip
            };
        }

        public static dynamic BasicParticipantDetail(this AppParticipant participant)
        {
            if (participant == null)
            {
                return new { };
            }
            return new
            {
                id = participant.Id ?? string.Empty,
                displayName = participant.DisplayName ?? string.Empty,
                address = participant.Address ?? string.Empty,
                isLocalUser = participant.IsLocalUser
            };
        }

        public static dynamic BasicCallDetail(this AppCall call)
        {
            if (call == null)
            {
                return new { };
            }

            return new
            {
                callId = call.CallId,
                state = call.State.ToString(),
                callType = call.CallType.CallTypeToString(),
                alertType = call.AlertType.ToString(),
                subject = call.Subject,
                remoteNumber = call.RemoteNumber,
                remoteDisplayName = call.RemoteDisplayName,
                remoteAddres = call.RemoteAddress,
                remoteDialedNumber = call.RemoteDialedNumber,
                remoteParticipant = call.RemoteParticipant.BasicParticipantDetail(),
                answered = call.Answered,
                audioMuted = call.AudioMuted,
                missed = call.Missed,
                speakerSilenced = call.SpeakerSilenced,
                incoming = call.Incoming,
                remote = call.Remote,
                isIgnored = call.IsIgnored,
                isEmergencyCall = call.IsEmergencyCall,
                isPickupCall = call.IsPickupCall,
                isConference = call.IsConference,
                canAutoAnswer = call.CanAutoAnswer,
                establishedTime = call.EstablishedTime.ToUnixTimeSeconds(),
                heldTime = call.HeldTime.ToUnixTimeSeconds()
            };
        }

        public static Call GetCallFromCallId(this CallService callService, int callId)
        {
            return callService.Calls.FirstOrDefault(c => c.CallId == callId);
        }

        /// <summary>
        /// Return a new `callCapabilities` object with assigned CallCapabilities of an AppCall object
        /// </summary>
        /// <remarks>
        /// <example>
        /// <code>{
        ///    holdCapability = "Allowed",
        ///    unholdCapability = "Allowed",
        ///    muteCapability = "Allowed",
        ///    unmuteCapability = "Allowed",
        ///    transferCapability = "Allowed",
        ///    denialCapability = "Migrated",
        ///    joinCapability = "Migrated",
        ///    sendDigitCapability = "Allowed",
        ///    silenceSpeakerCapability = "Allowed",
        ///    unsilenceSpeakerCapability = "Allowed",
        ///    transferToVoicemailCapability = "Allowed",
        ///    updateVideoModeCapability = "Migrated",
        ///    multiVideoChannelsCapability = "Migrated",
        ///    addCollaborationCapability = "Migrated"
        ///}</code>
        /// </example>
        /// </remarks>
        public static dynamic GetCallCapabilities(this AppCall call, AppCall toCall = null)
        {
            string tf = null;
            if (toCall != null)
            {
                tf = call.GetTransferToCapability(toCall).CapabiltityToAllowedDenied();
            }

            dynamic caps = new ExpandoObject();

            caps.holdCapability = call.HoldCapability.CapabiltityToAllowedDenied();
            caps.unholdCapability = call.UnholdCapability.CapabiltityToAllowedDenied();
            caps.muteCapability = call.MuteCapability.CapabiltityToAllowedDenied();
            caps.unmuteCapability = call.UnmuteCapability.CapabiltityToAllowedDenied();
            caps.transferCapability = call.TransferCapability.CapabiltityToAllowedDenied();
            caps.denialCapability = call.DenialCapability.CapabiltityToAllowedDenied();
            caps.joinCapability = call.JoinCapability.CapabiltityToAllowedDenied();
            caps.sendDigitCapability = call.SendDtmfCapability.CapabiltityToAllowedDenied();
            caps.silenceSpeakerCapability = call.SilenceSpeakerCapability.CapabiltityToAllowedDenied();
            caps.unsilenceSpeakerCapability = call.UnsilenceSpeakerCapability.CapabiltityToAllowedDenied();
            caps.transferToVoicemailCapability = call.TransferToVoicemailCapability.CapabiltityToAllowedDenied();
            caps.updateVideoModeCapability = call.UpdateVideoModeCapability.CapabiltityToAllowedDenied();
            caps.multiVideoChannelsCapability = call.MultiVideoChannelsCapability.CapabiltityToAllowedDenied();
            caps.addCollaborationCapability = call.AddCollaborationCapability.CapabiltityToAllowedDenied();
            if (!string.IsNullOrEmpty(tf))
            {
                caps.transferToTheCall = tf;
            }
            return caps;
        }

        /// <summary>
        /// Return a new `conferenceCapabilities` object with assigned ConferenceCapabilities of an AppConference object
        /// </summary>
        /// <remarks>
        /// <example>
        /// <code>{
        ///    "moderationCapability": "Allowed",
        ///    "signInCapability": "Allowed",
        ///    "retrieveParticipantListCapability": "Allowed",
        ///    "inConferenceChatCapability": "Allowed",
        ///    "meetingMinutesCapability": "Allowed",
        ///    "mobileLinkCapability": "Allowed",
        ///    "conferenceSlideViewerCapability": "Allowed",
        ///    "requestToBecomeModeratorCapability": "Allowed",
        ///    "activeTalkerCapability": "Allowed",
        ///    "updateLockCapability": "Allowed",
        ///    "updateLectureModeCapability": "Allowed",
        ///    "updateContinuationStatusCapability": "Allowed",
        ///    "startRecordingCapability": "Allowed",
        ///    "stopRecordingCapability": "Allowed",
        ///    "pauseRecordingCapability": "Allowed",
        ///    "resumeRecordingCapability": "Allowed",
        ///    "assignRecordingNameCapability": "Allowed",
        ///    "updateVideoAllowedCapability": "Allowed",
        ///    "updateEntryExitToneStatusCapability": "Allowed",
        ///    "updateMultiplePresentersCapability": "Allowed",
        ///    "updateVideoSelfSeeCapability": "Migrated",
        ///    "updateDisplayVideoParticipantNameCapability": "Allowed",
        ///    "updateVideoLayoutCapability": "Allowed",
        ///    "extendMeetingCapability": "Denied",
        ///    "endConferenceCapability": "Allowed",
        ///    "retrieveDialInInformationCapability": "Allowed",
        ///    "videoPinCapability": "Allowed",
        ///    "raiseHandCapability": "Allowed",
        ///    "lowerHandCapability": "Allowed",
        ///    "muteAllParticipantsCapability": "Allowed",
        ///    "unmuteAllParticipantsCapability": "Allowed",
        ///    "addParticipantViaDialoutCapability": "Migrated",
        ///    "addTerminalIPAddressViaDialoutCapability": "Migrated",
        ///    "removeParticipantCapability": "Allowed",
        ///    "removeLastParticipantCapability": "Allowed",
        ///    "acceptDenyPendingParticipantCapability": "Allowed",
        ///    "addParticipantFromCallCapability": "Allowed"
        ///}</code>
        /// </example>
        /// </remarks>
        public static dynamic GetConferenceCapabilities(this AppConference conference, AppCall toCall)
        {
            string pf = null;
            if (toCall != null)
            {
                pf = conference.GetAddParticipantFromCallCapability(toCall)
                               .CapabiltityToAllowedDenied();
            }

            dynamic caps = new ExpandoObject();

            caps.moderationCapability = conference.ModerateConferenceCapability.CapabiltityToAllowedDenied();
            caps.signInCapability = conference.SignInCapability.CapabiltityToAllowedDenied();
            caps.retrieveParticipantListCapability = conference.ParticipantListRetrievalCapability.CapabiltityToAllowedDenied();
            caps.inConferenceChatCapability = conference.InConferenceChatCapability.CapabiltityToAllowedDenied();
            caps.meetingMinutesCapability = conference.MeetingMinutesCapability.CapabiltityToAllowedDenied();
            caps.mobileLinkCapability = conference.MobileLinkCapability.CapabiltityToAllowedDenied();
            caps.conferenceSlideViewerCapability = conference.ContentSlideViewerCapability.CapabiltityToAllowedDenied();
            caps.requestToBecomeModeratorCapability = conference.RequestToBecomeModeratorCapability.CapabiltityToAllowedDenied();
            caps.activeTalkerCapability = conference.ActiveTalkerCapability.CapabiltityToAllowedDenied();
            caps.updateLockCapability = conference.SetLockStatusCapability.CapabiltityToAllowedDenied();
            caps.updateLectureModeCapability = conference.SetLectureModeStatusCapability.CapabiltityToAllowedDenied();
            caps.updateContinuationStatusCapability = conference.SetContinuationStatusCapability.CapabiltityToAllowedDenied();
            caps.startRecordingCapability = conference.StartRecordingCapability.CapabiltityToAllowedDenied();
            caps.stopRecordingCapability = conference.StopRecordingCapability.CapabiltityToAllowedDenied();
            caps.pauseRecordingCapability = conference.PauseRecordingCapability.CapabiltityToAllowedDenied();
            caps.resumeRecordingCapability = conference.ResumeRecordingCapability.CapabiltityToAllowedDenied();
            caps.assignRecordingNameCapability = conference.AssignRecordingNameCapability.CapabiltityToAllowedDenied();
            caps.updateVideoAllowedCapability = conference.SetVideoAllowedStatusCapability.CapabiltityToAllowedDenied();
            caps.updateEntryExitToneStatusCapability = conference.SetEntryExitToneStatusCapability.CapabiltityToAllowedDenied();
            caps.updateMultiplePresentersCapability = conference.MultiplePresentersAllowedCapability.CapabiltityToAllowedDenied();
            caps.updateVideoSelfSeeCapability = conference.SetVideoSelfSeeCapability.CapabiltityToAllowedDenied();
            caps.updateDisplayVideoParticipantNameCapability = conference.SetDisplayVideoParticipantNameCapability.CapabiltityToAllowedDenied();
            caps.updateVideoLayoutCapability = conference.SetVideoLayoutCapability.CapabiltityToAllowedDenied();
            caps.extendMeetingCapability = conference.ExtendMeetingCapability.CapabiltityToAllowedDenied();
            caps.endConferenceCapability = conference.EndConferenceCapability.CapabiltityToAllowedDenied();
            caps.retrieveDialInInformationCapability = conference.RetrieveDialInInformationCapability.CapabiltityToAllowedDenied();
            caps.videoPinCapability = conference.VideoPinCapability.CapabiltityToAllowedDenied();
            caps.raiseHandCapability = conference.RaiseHandCapability.CapabiltityToAllowedDenied();
            caps.lowerHandCapability = conference.LowerHandCapability.CapabiltityToAllowedDenied();
            caps.muteAllParticipantsCapability = conference.MuteAllParticipantsCapability.CapabiltityToAllowedDenied();
            caps.unmuteAllParticipantsCapability = conference.UnmuteAllParticipantsCapability.CapabiltityToAllowedDenied();
            caps.addParticipantViaDialoutCapability = conference.AddParticipantViaDialoutCapability.CapabiltityToAllowedDenied();
            caps.addTerminalIPAddressViaDialoutCapability = conference.AddTerminalIPAddressViaDialoutCapability.CapabiltityToAllowedDenied();
            caps.removeParticipantCapability = conference.RemoveParticipantCapability.CapabiltityToAllowedDenied();
            caps.removeLastParticipantCapability = conference.RemoveLastParticipantCapability.CapabiltityToAllowedDenied();
            caps.acceptDenyPendingParticipantCapability = conference.AcceptDenyPendingParticipantCapability.CapabiltityToAllowedDenied();
            if (!string.IsNullOrEmpty(pf))
            {
                caps.addParticipantFromCallCapability = pf;
            }

            return caps;
        }

        public static dynamic BasicAudioDeviceDetails(this AudioDevice device)
        {
            if (device == null)
            {
                return new { };
            }
            else
                return new
                {
                    name = device.Name,
                    guid = device.GUID,
                    isDefaultCommunicationsDevice = device.isDefaultCommunicationsDevice,
                    isBuildIn = device.isBuiltIn
                };
        }
    }
}

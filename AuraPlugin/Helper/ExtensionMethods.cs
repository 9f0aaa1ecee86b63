/*
 * Turns Avaya client SDK objects (calls, call logs, contacts, participants, audio devices and
 * capability sets) into plain anonymous or expando objects that hold only strings, booleans,
 * numbers, nested objects and Unix-second timestamps. The detail builders nest: a call log
 * projects its events through the same builder and its participants through the participant
 * builder, a call projects its remote participant, and a contact projects its emails. Every
 * DateTime here goes through ToUnixTimeSeconds, and every capability value goes through
 * CapabilityToAllowedDenied, so changing either helper changes every object that uses it. The
 * Basic builders return an empty object for null input, while the two capability builders do not
 * check their first argument.
 */
using AuraPlugin.Types.Cls.sdk_classes;
using Avaya.ClientServices;
using Avaya.ClientServices.Media;
using System;
using System.Dynamic;
using System.Linq;

namespace AuraPlugin.Helper
{
    /// <summary>
    /// Holds only static extension methods, so each one reads at the call site like a member of the
    /// SDK type it extends, and the builders can call one another in that form.
    /// </summary>
    public static class ExtensionMethods
    {
        public static long ToUnixTimeSeconds(this DateTime date)
        {
            // ToLocalTime treats an Unspecified value as UTC, converts a Utc value and leaves a
            // Local value as it is; wrapping the local result in a DateTimeOffset attaches the
            // local offset, so the seconds count is the same instant whatever the machine's time
            // zone. Example: a Utc value ten seconds past the epoch yields 10.
            return new DateTimeOffset(date.ToLocalTime()).ToUnixTimeSeconds();
        }

        public static string CallTypeToString(this CallType callType)
        {
            // Maps only three named members to their names; any other value, including one added
            // to the enum later, becomes the same fixed fallback text.
            switch (callType)
            {
                case CallType.DefaultRegisteredService:
                    return "DefaultRegisteredService";
                case CallType.HttpMeetMe:
                    return "HttpMeetMe";
                case CallType.HttpGuestWithAuthorizationToken:
                    return "HttpGuestWithAuthorizationToken";
                // The fallback makes different unnamed values indistinguishable in the output,
                // because they all share one string.
                default:
                    return "Unknown type";
            }
        }

        public static string CapabilityToAllowedDenied(this AppCapability cap)
        {
            // Gives either the literal "Allowed" or the name of the denial reason enum value, so
            // one string both reports the outcome and says why it was refused; the doc examples
            // below show values such as "Migrated" and "Denied" produced this way.
            return cap.Allowed ? "Allowed" : cap.DenialReason.ToString();
        }

        public static string ServiceStatusToEnabledDenied(this AppServiceStatus status)
        {
            // Same pattern as the capability helper: "Enabled" when the service is on, otherwise
            // the name of the reason it is disabled.
            return status.IsEnabled ? "Enabled" : status.DisabledReason.ToString();
        }
        public static dynamic BasicCallLogParticipantDetail(this AppCallLogParticipant participant)
        {
            // A null participant yields an object with no members, so a caller reading a member of
            // the result through dynamic gets a binder error instead of a NullReferenceException
            // here.
            if (participant == null)
            {
                return new { };
            }
            // The three strings are coalesced to empty, so the output never carries null text for
            // them; the member names become the keys callers read, so renaming one changes the
            // output's shape.
            return new
            {
                remoteAdress = participant.RemoteAddress ?? string.Empty,
                remoteNumber = participant.RemoteNumber ?? string.Empty,
                displayName = participant.DisplayName ?? string.Empty,
                sourceType = participant.SourceType.ToString(),
                enterTime = participant.EnterTime.ToUnixTimeSeconds(),
                leaveTime = participant.LeaveTime.ToUnixTimeSeconds(),
                isModerator = participant.IsModerator,
                isRestrictedParticipant = participant.IsRestrictedParticipant
            };
        }
        public static dynamic BasicCallLogDetail(this AppCallLogItem callLog)
        {
            // Returns an empty object for null, matching the other Basic builders.
            if (callLog == null)
            {
                return new { };
            }
            // Unlike the participant builder, the strings here are copied without null coalescing.
            // callEvents feeds each event back through this same method, and remoteParticipants
            // uses the participant builder; both are lazy Select sequences that run only when
            // enumerated, so they read the SDK collections at that later time, and both
            // collections must be non-null or Select throws.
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

        /// <summary>
        /// Projects an email entry down to its address and label, giving an empty object for null
        /// input.
        /// </summary>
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
            // phoneNumbers keeps only the number string of each entry, while emailAddresses keeps
            // label and address through the email builder. Both are lazy sequences that read the
            // contact's collections when enumerated, and the other fields are copied as they are,
            // without null coalescing.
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

        /// <summary>
        /// Builds the participant shape used for a call's remote party.
        /// </summary>
        public static dynamic BasicParticipantDetail(this AppParticipant participant)
        {
            if (participant == null)
            {
                return new { };
            }
            // Id, display name and address are coalesced to empty strings, so a participant object
            // always carries all four members.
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
            // A null call gives an empty object, so the caller does not need a separate null check
            // before building.
            if (call == null)
            {
                return new { };
            }

            // remoteParticipant goes through the participant builder, which itself turns a null
            // participant into an empty object, so a call with no remote participant still
            // produces this full shape. EstablishedTime and HeldTime are converted with
            // ToUnixTimeSeconds like the other timestamps.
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
            // Scans the service's current calls in order and returns the first whose CallId equals
            // the argument, or the default value when none match; the numeric id is the key that
            // links a plain output object back to a live SDK call.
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
            // Stays null unless a second call is given; only then is the transfer-to-that-call
            // capability queried, with the first call as the source.
            string transferToCapability = null;
            if (toCall != null)
            {
                transferToCapability = call.GetTransferToCapability(toCall).CapabilityToAllowedDenied();
            }

            // An ExpandoObject is used instead of an anonymous type because the transferToTheCall
            // member must appear only in some cases, and an anonymous type has a fixed set of
            // members.
            dynamic caps = new ExpandoObject();

            // Each of the 14 fixed members follows the same pattern: one capability on the call
            // becomes one string through CapabilityToAllowedDenied. The call itself is not
            // null-checked, so a null call throws on this line.
            caps.holdCapability = call.HoldCapability.CapabilityToAllowedDenied();
            caps.unholdCapability = call.UnholdCapability.CapabilityToAllowedDenied();
            caps.muteCapability = call.MuteCapability.CapabilityToAllowedDenied();
            caps.unmuteCapability = call.UnmuteCapability.CapabilityToAllowedDenied();
            caps.transferCapability = call.TransferCapability.CapabilityToAllowedDenied();
            caps.denialCapability = call.DenialCapability.CapabilityToAllowedDenied();
            caps.joinCapability = call.JoinCapability.CapabilityToAllowedDenied();
            // The output key says sendDigit while the source property is SendDtmfCapability, so
            // the key and the property name differ here.
            caps.sendDigitCapability = call.SendDtmfCapability.CapabilityToAllowedDenied();
            caps.silenceSpeakerCapability = call.SilenceSpeakerCapability.CapabilityToAllowedDenied();
            caps.unsilenceSpeakerCapability = call.UnsilenceSpeakerCapability.CapabilityToAllowedDenied();
            caps.transferToVoicemailCapability = call.TransferToVoicemailCapability.CapabilityToAllowedDenied();
            caps.updateVideoModeCapability = call.UpdateVideoModeCapability.CapabilityToAllowedDenied();
            caps.multiVideoChannelsCapability = call.MultiVideoChannelsCapability.CapabilityToAllowedDenied();
            caps.addCollaborationCapability = call.AddCollaborationCapability.CapabilityToAllowedDenied();
            // The extra member is added only when a non-empty result was computed. Example: with
            // toCall null the object has 14 members; with a second call it has 15, the last
            // holding "Allowed" or the reason the transfer is denied.
            if (!string.IsNullOrEmpty(transferToCapability))
            {
                caps.transferToTheCall = transferToCapability;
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
            // Same optional-member scheme as the call capabilities: the add-participant-from-call
            // check runs only for a non-null toCall. The parameter has no default value, so
            // callers must pass null explicitly to skip it.
            string addParticipantFromCallCapability = null;
            if (toCall != null)
            {
                addParticipantFromCallCapability = conference.GetAddParticipantFromCallCapability(toCall)
                               .CapabilityToAllowedDenied();
            }

            // Expando again, so the optional member can be left out entirely instead of being set
            // to null.
            dynamic caps = new ExpandoObject();

            // The 36 fixed members each map one conference capability through
            // CapabilityToAllowedDenied. Several keys differ from their source property names
            // (moderation from ModerateConference, update prefixes from Set properties), so the
            // keys cannot be derived mechanically from the SDK names. A null conference throws
            // here.
            caps.moderationCapability = conference.ModerateConferenceCapability.CapabilityToAllowedDenied();
            caps.signInCapability = conference.SignInCapability.CapabilityToAllowedDenied();
            caps.retrieveParticipantListCapability = conference.ParticipantListRetrievalCapability.CapabilityToAllowedDenied();
            caps.inConferenceChatCapability = conference.InConferenceChatCapability.CapabilityToAllowedDenied();
            caps.meetingMinutesCapability = conference.MeetingMinutesCapability.CapabilityToAllowedDenied();
            caps.mobileLinkCapability = conference.MobileLinkCapability.CapabilityToAllowedDenied();
            caps.conferenceSlideViewerCapability = conference.ContentSlideViewerCapability.CapabilityToAllowedDenied();
            caps.requestToBecomeModeratorCapability = conference.RequestToBecomeModeratorCapability.CapabilityToAllowedDenied();
            caps.activeTalkerCapability = conference.ActiveTalkerCapability.CapabilityToAllowedDenied();
            caps.updateLockCapability = conference.SetLockStatusCapability.CapabilityToAllowedDenied();
            caps.updateLectureModeCapability = conference.SetLectureModeStatusCapability.CapabilityToAllowedDenied();
            caps.updateContinuationStatusCapability = conference.SetContinuationStatusCapability.CapabilityToAllowedDenied();
            caps.startRecordingCapability = conference.StartRecordingCapability.CapabilityToAllowedDenied();
            caps.stopRecordingCapability = conference.StopRecordingCapability.CapabilityToAllowedDenied();
            caps.pauseRecordingCapability = conference.PauseRecordingCapability.CapabilityToAllowedDenied();
            caps.resumeRecordingCapability = conference.ResumeRecordingCapability.CapabilityToAllowedDenied();
            caps.assignRecordingNameCapability = conference.AssignRecordingNameCapability.CapabilityToAllowedDenied();
            caps.updateVideoAllowedCapability = conference.SetVideoAllowedStatusCapability.CapabilityToAllowedDenied();
            caps.updateEntryExitToneStatusCapability = conference.SetEntryExitToneStatusCapability.CapabilityToAllowedDenied();
            caps.updateMultiplePresentersCapability = conference.MultiplePresentersAllowedCapability.CapabilityToAllowedDenied();
            caps.updateVideoSelfSeeCapability = conference.SetVideoSelfSeeCapability.CapabilityToAllowedDenied();
            caps.updateDisplayVideoParticipantNameCapability = conference.SetDisplayVideoParticipantNameCapability.CapabilityToAllowedDenied();
            caps.updateVideoLayoutCapability = conference.SetVideoLayoutCapability.CapabilityToAllowedDenied();
            caps.extendMeetingCapability = conference.ExtendMeetingCapability.CapabilityToAllowedDenied();
            caps.endConferenceCapability = conference.EndConferenceCapability.CapabilityToAllowedDenied();
            caps.retrieveDialInInformationCapability = conference.RetrieveDialInInformationCapability.CapabilityToAllowedDenied();
            caps.videoPinCapability = conference.VideoPinCapability.CapabilityToAllowedDenied();
            caps.raiseHandCapability = conference.RaiseHandCapability.CapabilityToAllowedDenied();
            caps.lowerHandCapability = conference.LowerHandCapability.CapabilityToAllowedDenied();
            caps.muteAllParticipantsCapability = conference.MuteAllParticipantsCapability.CapabilityToAllowedDenied();
            caps.unmuteAllParticipantsCapability = conference.UnmuteAllParticipantsCapability.CapabilityToAllowedDenied();
            caps.addParticipantViaDialoutCapability = conference.AddParticipantViaDialoutCapability.CapabilityToAllowedDenied();
            caps.addTerminalIPAddressViaDialoutCapability = conference.AddTerminalIPAddressViaDialoutCapability.CapabilityToAllowedDenied();
            caps.removeParticipantCapability = conference.RemoveParticipantCapability.CapabilityToAllowedDenied();
            caps.removeLastParticipantCapability = conference.RemoveLastParticipantCapability.CapabilityToAllowedDenied();
            caps.acceptDenyPendingParticipantCapability = conference.AcceptDenyPendingParticipantCapability.CapabilityToAllowedDenied();
            // With a non-null toCall the result has 37 members, matching the example above; with
            // null it has 36.
            if (!string.IsNullOrEmpty(addParticipantFromCallCapability))
            {
                caps.addParticipantFromCallCapability = addParticipantFromCallCapability;
            }

            return caps;
        }

        /// <summary>
        /// Projects an audio device to its name, GUID and two flags, giving an empty object for
        /// null; the output key isBuildIn is read from the device's isBuiltIn property, and the
        /// flag keys keep the device's own names.
        /// </summary>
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

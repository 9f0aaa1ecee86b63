/*
 * Checks that ObjectFactory discovers exactly the expected request handlers, each bound to the
 * right request type. Setup fills a static dictionary once per test class, mapping each request
 * type string to the handler class expected for it. The test then asks ObjectFactory.GetAll for
 * every IRequestTypeHandler, looks up the handler for each dictionary key and compares its
 * concrete type. A final count check makes any discovered handler that is absent from the
 * dictionary fail the test too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AuraPlugin.Helper;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.SocketHandling.RequestTypeHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AuraPlugin.UT.Helper
{
    [TestClass]
    public class ObjectFactory_Test
    {
        /// <summary>
        /// Shared by the whole test class and filled only by Setup. Dictionary.Add throws on a
        /// duplicate key, so listing one request type twice makes class initialization fail before
        /// any test runs.
        /// </summary>
        static Dictionary<string, Type> mapping = new Dictionary<string, Type>();

        /// <summary>
        /// Runs once before any test in this class, so the dictionary is complete before
        /// VerifyAllRequestHandlers reads it.
        /// </summary>
        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            // WE HAVE TO EXPLICITLY MENTION HANDLERS, AS DLLS DON'T LOAD WHILE RUNNING UT
            mapping.Add(RequestTypes.AddParticipant, typeof(AddParticipantHandler));
            mapping.Add(RequestTypes.AddRemoteAddressDigit, typeof(AddRemoteAddressDigitHandler));
            mapping.Add(RequestTypes.AnswerCall, typeof(AnswerHandler));
            mapping.Add(RequestTypes.AttendedTransfer, typeof(AttendedTransferHandler));
            mapping.Add(RequestTypes.CanAccessMicrophoneWin, typeof(CanAccessMicrophoneWinHandler));
            mapping.Add(RequestTypes.DeleteAllCallLogs, typeof(DeleteAllCallLogsHandler));
            mapping.Add(RequestTypes.DeleteCallLogs, typeof(DeleteCallLogsHandler));
            mapping.Add(RequestTypes.DenyCall, typeof(DenyCallHandler));
            mapping.Add(RequestTypes.EndCall, typeof(EndCallHandler));
            mapping.Add(RequestTypes.ExportDebugLog, typeof(ExportDebugLogHandler));
            mapping.Add(RequestTypes.GetAllCalls, typeof(GetAllCallsHandler));
            mapping.Add(RequestTypes.GetAudioSourceInfo, typeof(GetAudioSourceInfoHandler));
            mapping.Add(RequestTypes.GetCallCapabilities, typeof(GetCallCapabilitiesHandler));
            mapping.Add(RequestTypes.GetCallLogServiceCapabilities, typeof(GetCallLogServiceCapabilitiesHandler));
            mapping.Add(RequestTypes.GetCallLogs, typeof(GetCallLogsHandler));
            mapping.Add(RequestTypes.GetCallServiceCapabilities, typeof(GetCallServiceCapabilitiesHandler));
            mapping.Add(RequestTypes.GetConferenceCapabilities, typeof(GetConferenceCapabilitiesHandler));
            mapping.Add(RequestTypes.GetContacts, typeof(GetContactsHandler));
            mapping.Add(RequestTypes.GetLoginStatus, typeof(GetLoginStatusHandler));
            mapping.Add(RequestTypes.GetMicrophoneDevice, typeof(GetMicrophoneDevicesHandler));
            mapping.Add(RequestTypes.GetMicrophoneVolume, typeof(GetMicrophoneVolumeHandler));
            mapping.Add(RequestTypes.GetSpeakerDevices, typeof(GetSpeakerDevicesHandler));
            mapping.Add(RequestTypes.GetSpeakerVolume, typeof(GetSpeakerVolumeHandler));
            mapping.Add(RequestTypes.GetVoicemailNumber, typeof(GetVoicemailNumberHandler));
            mapping.Add(RequestTypes.GetVoiceMessagingStatus, typeof(GetVoiceMessagingStatusHandler));
            mapping.Add(RequestTypes.HoldCall, typeof(HoldCallHandler));
            mapping.Add(RequestTypes.IgnoreCall, typeof(IgnoreHandler));
            mapping.Add(RequestTypes.Login, typeof(LoginHandler));
            mapping.Add(RequestTypes.Logout, typeof(LogoutHandler));
            mapping.Add(RequestTypes.MakeCall, typeof(MakeCallHandler));
            mapping.Add(RequestTypes.Mute, typeof(MuteHandler));
            mapping.Add(RequestTypes.openMicrophoneOSPermissionSettingWin, typeof(OpenMicrophoneOSPermissionSettingWinHandler));
            mapping.Add(RequestTypes.ParkCall, typeof(ParkHandler));
            mapping.Add(RequestTypes.Ping, typeof(PingHandler));
            mapping.Add(RequestTypes.RecoverRemoteCall, typeof(RecoverRemoteCallHandler));
            mapping.Add(RequestTypes.SetMicrophoneDevice, typeof(SetMicrophoneDeviceHandler));
            mapping.Add(RequestTypes.SetMicrophoneVolume, typeof(SetMicrophoneVolumeHandler));
            mapping.Add(RequestTypes.SetSpeakerDevice, typeof(SetSpeakerDeviceHandler));
            mapping.Add(RequestTypes.SetSpeakerVolume, typeof(SetSpeakerVolumeHandler));
            mapping.Add(RequestTypes.TransferToVoiceMail, typeof(TransToVoiceMailHandler));
            mapping.Add(RequestTypes.UnattendedTransfer, typeof(UnattendedTransferHandler));
            mapping.Add(RequestTypes.UnholdCall, typeof(UnHoldCallHandler));
            mapping.Add(RequestTypes.Unmute, typeof(UnMuteHandler));
            mapping.Add(RequestTypes.UnparkCall, typeof(UnParkHandler));
            mapping.Add(RequestTypes.GetUserServicesStatus, typeof(GetUserServiceStatusHandler));
        }

        /// <summary>
        /// Checks the Ping handler first, then every mapped pair, then the total count. A new
        /// handler class must therefore be added to Setup, or the count assertion fails.
        /// </summary>
        [TestMethod]
        public void VerifyAllRequestHandlers()
        {
            // ToList runs the discovery once, so the lookups and the final Count all work on the
            // same set of instances.
            var handlers = ObjectFactory.GetAll<IRequestTypeHandler>().ToList();

            // Let also ensure that custom handler type should also be used too
            Assert.AreEqual(
                typeof(PingHandler),
                handlers.FirstOrDefault(c => c.RequestType == RequestTypes.Ping).GetType());


            // now verify each and every handlers
            foreach (var v in mapping)
            {
                // FirstOrDefault returns null when no discovered handler reports this request
                // type. GetType then throws NullReferenceException, and the test fails with that
                // exception instead of the assertion message below.
                var handlerType = handlers.FirstOrDefault(c => c.RequestType == v.Key).GetType();
                // Compares exact types, so a subclass of the expected handler still fails the
                // assertion.
                Assert.AreEqual(
                    v.Value,
                    handlerType,
                    $"We expected request handler for '{v.Key}' should be of type '{v.Value}', but found '{handlerType}'");
            }

            // ensure count also
            Assert.AreEqual(mapping.Count, handlers.Count, $"Count mismatch. All the RequestTypeHandler should be regitered in UT disctionary");
        }
    }
}

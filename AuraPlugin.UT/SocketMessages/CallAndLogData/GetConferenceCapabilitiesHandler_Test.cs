/*
 * Tests GetConferenceCapabilitiesHandler with a mocked ISdkCallFeature. A missing call gives 404,
 * a call without a conference gives a different 404 message, and a call with a conference gives
 * 200 and a capabilities object. The last test builds a conference with 36 capabilities allowed
 * and sends two requests that differ only in toCallId. The mock returns no call for 2 and a call
 * for 99, and the test expects an extra addParticipantFromCallCapability entry, 37 in all, only
 * for 99. Each test replaces the GetCallFromCallId setup on the shared static mock.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class GetConferenceCapabilitiesHandler_Test
    {
        private static Mock<ISdkCallFeature> sdkCallFeatureMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();

            // The mock reaches the handler through its sdkCallHandling property.
            instance = new GetConferenceCapabilitiesHandler()
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };
            // Each test's lambda sets callId again and adds its own requestId.
            request = new WebSocketRequest()
            {
                type = RequestTypes.GetConferenceCapabilities,
                data = new { callId = 1 }
            };

        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("call not found with id 1")]
        public void CallNotFound()
        {
            string reqId = "req#787878";
            // This setup leaves GetCallFromCallId with no call for any id, which the asserts below
            // expect to be reported as not found.
            sdkCallFeatureMock
                .Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                .Returns<int>(null);

            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);

            };

            instance.HandleRequest((res) =>
            {   
                verification(res);

            }, 
            TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));
        }

        [TestMethod("Call found, but no conference")]
        public void ConferenceNotFoundOnCall()
        {

            string reqId = "call-with-no-conference";
            // An AppCall with no Conference set: the call exists, but there is no conference to
            // report capabilities from.
            sdkCallFeatureMock
                .Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                .Returns(new AppCall());


            Action<WebSocketResponse> verification = (res) =>
            {
                // This message differs from the not-found one, which tells the two 404 cases
                // apart.
                Assert.AreEqual("No conference found, but call found: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            

            

            instance.HandleRequest((res) =>
            {
                verification(res);
            },TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {   
                r.requestId = reqId;
                r.data.callId = 1;
            }));
        }

        [TestMethod("Call found and has conference")]
        public void FoundAndReturn()
        {

            string reqId = "conference-capabilties";
            // A Moq mock of the class, so that GetAddParticipantFromCallCapability can be set up
            // while the capability properties are assigned on its object.
            Mock<AppConference> conference = new Mock<AppConference>();

            sdkCallFeatureMock
                .Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                .Returns((int callId) =>
                {
                    // Only id 1 gets a call with a conference; 99 gets a bare call, and any other
                    // id, such as 2, gets null.
                    if (callId == 1)
                    {
                        
                        // These 36 assignments, one per capability, match the 36 entries the first
                        // request expects.
                        conference.Object.ModerateConferenceCapability = new AppCapability() { Allowed = true };
                        conference.Object.SignInCapability = new AppCapability() { Allowed = true };
                        conference.Object.ParticipantListRetrievalCapability = new AppCapability() { Allowed = true };
                        conference.Object.InConferenceChatCapability = new AppCapability() { Allowed = true };
                        conference.Object.MeetingMinutesCapability = new AppCapability() { Allowed = true };
                        conference.Object.MobileLinkCapability = new AppCapability() { Allowed = true };
                        conference.Object.ContentSlideViewerCapability = new AppCapability() { Allowed = true };
                        conference.Object.RequestToBecomeModeratorCapability = new AppCapability() { Allowed = true };
                        conference.Object.ActiveTalkerCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetLockStatusCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetLectureModeStatusCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetContinuationStatusCapability = new AppCapability() { Allowed = true };
                        conference.Object.StartRecordingCapability = new AppCapability() { Allowed = true };
                        conference.Object.StopRecordingCapability = new AppCapability() { Allowed = true };
                        conference.Object.PauseRecordingCapability = new AppCapability() { Allowed = true };
                        conference.Object.ResumeRecordingCapability = new AppCapability() { Allowed = true };
                        conference.Object.AssignRecordingNameCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetVideoAllowedStatusCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetEntryExitToneStatusCapability = new AppCapability() { Allowed = true };
                        conference.Object.MultiplePresentersAllowedCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetVideoSelfSeeCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetDisplayVideoParticipantNameCapability = new AppCapability() { Allowed = true };
                        conference.Object.SetVideoLayoutCapability = new AppCapability() { Allowed = true };
                        conference.Object.ExtendMeetingCapability = new AppCapability() { Allowed = true };
                        conference.Object.EndConferenceCapability = new AppCapability() { Allowed = true };
                        conference.Object.RetrieveDialInInformationCapability = new AppCapability() { Allowed = true };
                        conference.Object.VideoPinCapability = new AppCapability() { Allowed = true };
                        conference.Object.RaiseHandCapability = new AppCapability() { Allowed = true };
                        conference.Object.LowerHandCapability = new AppCapability() { Allowed = true };
                        conference.Object.MuteAllParticipantsCapability = new AppCapability() { Allowed = true };
                        conference.Object.UnmuteAllParticipantsCapability = new AppCapability() { Allowed = true };
                        conference.Object.AddParticipantViaDialoutCapability = new AppCapability() { Allowed = true };
                        conference.Object.AddTerminalIPAddressViaDialoutCapability = new AppCapability() { Allowed = true };
                        conference.Object.RemoveParticipantCapability = new AppCapability() { Allowed = true };
                        conference.Object.RemoveLastParticipantCapability = new AppCapability() { Allowed = true };
                        conference.Object.AcceptDenyPendingParticipantCapability = new AppCapability() { Allowed = true };
                        // The add-participant capability is asked of the conference with a second
                        // call; this setup allows it whatever call is passed.
                        conference.Setup(c => c.GetAddParticipantFromCallCapability(It.IsAny<AppCall>())).Returns(new AppCapability() { Allowed = true });

                        return new AppCall()
                        {
                            Conference = conference.Object
                        };
                    }
                    else if (callId == 99)
                    {
                        // A call for 99 gives the second request a target call, which the expected
                        // 37th entry depends on.
                        return new AppCall();
                    }
                    else return null;

                });

            // Both requests below share this check, so each must report success under the same
            // requestId.
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call conference capabilities.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };



            //### Valid Conference 36 capabilities

            instance.HandleRequest((res) =>
            {
                verification(res);
                var data = res.data.Value<JObject>("capabilities");
                // 36 entries are expected, without the add-participant one, since toCallId 2 finds
                // no call.
                Assert.AreEqual(36, data.Count);
                Assert.IsFalse(data.ContainsKey("addParticipantFromCallCapability"));

            }, 
            TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                // The mock has no call for 2.
                r.data.toCallId = 2;

            }));


            //############ there is a extra addParticipant

            instance.HandleRequest((res) =>
            {
                verification(res);
                var data = res.data.Value<JObject>("capabilities");
                // 36 plus addParticipantFromCallCapability makes 37 when toCallId 99 finds a call.
                Assert.AreEqual(37, data.Count);
                Assert.IsTrue(data.ContainsKey("addParticipantFromCallCapability"));

            },
            TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 99;

            }));
        }

    }
}

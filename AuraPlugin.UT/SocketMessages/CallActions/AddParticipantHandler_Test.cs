/*
 * Unit tests that drive AddParticipantHandler against a mocked ISdkCallFeature and check the
 * WebSocketResponse it passes back. Setup runs before every test, so each test starts with a fresh
 * mock, a fresh handler and the base request. The tests after the type check set GetCallFromCallId
 * to map integer ids to calls or null. Each then derives a request through
 * TestUtility.ConvertObjectToTypeAgain, setting requestId, callId and toCallId, and asserts
 * message, code, success and responseId inside the response callback. The cases run from a missing
 * call (404) through a missing conference (404), a denied capability (403) and a failed add (code
 * 0) to success (200).
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using System;
using Avaya.ClientServices;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Newtonsoft.Json.Linq;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class AddParticipantHandler_Test
    {
        /// <summary>
        /// Stands in for call lookup; each test replaces its GetCallFromCallId setup to decide
        /// which ids resolve.
        /// </summary>
        Mock<ISdkCallFeature> sdkCallFeatureMock;
        IRequestTypeHandler instance;
        WebSocketRequest            request;

        [TestInitialize]
        public void Setup()
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();

            // The handler reaches the SDK only through sdkCallHandling, so assigning the mock here
            // routes every lookup in the tests to it.
            instance = new AddParticipantHandler
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };

            // Base request with the AddParticipant type and empty data; tests build their requests
            // from it with ConvertObjectToTypeAgain and fill requestId, callId and toCallId in its
            // lambda.
            request = new WebSocketRequest
            {
                type = RequestTypes.AddParticipant,
                data = new {}
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // The handler must accept a request whose type is RequestTypes.AddParticipant.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }


        [TestMethod("Call not found with ID")]
        public void CallNotFound()
        {
            // Id 0 resolves to null and any other id to a bare AppCall, so in each request below
            // exactly one of the two ids is missing.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns((int callId) =>
            {
                if (callId == 0)
                    return null;

                return new AppCall();
            });

            var reqId = "not-found";

            // Both requests expect the message to name id 0, whether 0 sits in toCallId or in
            // callId.
            Action<WebSocketResponse> verification = (res) => {
                Assert.AreEqual("No call found with id: 0", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));

                Assert.AreEqual(reqId, res.responseId);
            };

            // Source call 1 exists and the target id 0 does not.
            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 0;
            }));

            // Same ids swapped, so the missing call is now the source.
            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 0;
                r.data.toCallId = 1;
            }));
        }

        [TestMethod("Call found but no conference")]
        public void NoConference()
        {
            var reqId = "req-id-37";
            // Ids 1 and 2 both resolve to an AppCall with no Conference set, so the lookups
            // succeed and the handler answers "No conference found." with 404.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns((int callId) =>
            {
                if (callId == 1)
                    return new AppCall();

                if (callId == 2)
                    return new AppCall();

                return null;
            });

            Action<WebSocketResponse> verification = (res) => {
                Assert.AreEqual("No conference found.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));

                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));

            // Swapping the ids gives the same answer, since neither call carries a conference.
            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 2;
                r.data.toCallId = 1;
            }));
        }
        

        [TestMethod("Call found but not allowed")]
        public void NotAllowed()
        {
            var reqId = "request-number";
            // A class rather than an interface is mocked here, so Moq can only intercept members
            // of AppConference that are overridable.
            Mock<AppConference> confMock = new Mock<AppConference>();
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns((int callId) =>
            {
                if (callId == 1)
                {
                    // The capability is denied with NotLicensed; the expected text "Add
                    // participant is not allowed: NotLicensed." carries that enum name, and the
                    // code is 403.
                    confMock.Setup(c => c.AddParticipantToCallCapability()).Returns(new AppCapability { Allowed = false, DenialReason = CapabilityDenialReason.NotLicensed });
                    return new AppCall { Conference = confMock.Object };
                }

                // Id 2 is the call to be added and needs no conference.
                if (callId == 2)
                    return new AppCall();

                return null;
            });

            Action<WebSocketResponse> verification = (res) => {
                Assert.AreEqual("Add participant is not allowed: NotLicensed.", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));

                Assert.AreEqual(reqId, res.responseId);

                // The capability check must run exactly once for the request.
                confMock.Verify(c => c.AddParticipantToCallCapability(), Times.Once());
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));
        }
        

        [TestMethod("Allowed but failed")]
        public void ButFailed()
        {
            var reqId = "allowed-and-failed";
            Mock<AppConference> confMock = new Mock<AppConference>();
            confMock.Setup(c => c.AddParticipantToCallCapability()).Returns(new AppCapability { Allowed = true });
            // The handler passes a completion Action to AddParticipantFromCall; this callback
            // invokes it straight away with a mocked CallFailureException whose Message is
            // stubbed, so the failure path runs synchronously.
            confMock.Setup(c => c.AddParticipantFromCall(It.IsAny<AppCall>(), It.IsAny<Action<CallFailureException>>())).Callback<AppCall, Action<CallFailureException>>((c, cb) => cb(Mock.Of<CallFailureException>(e => e.Message == "error by mock in add participant event.")));
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns((int callId) =>
            {
                if (callId == 1)
                    return new AppCall { Conference = confMock.Object };

                if (callId == 2)
                    return new AppCall();

                return null;
            });

            Action<WebSocketResponse> verification = (res) => {
                // The exception's Message is relayed unchanged as the response message.
                Assert.AreEqual("error by mock in add participant event.", res.data.Value<string>("message"));
                // Failure from the add call reports code 0, not an HTTP-style status.
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));

                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));
        }

        [TestMethod("Allowed and succeeded")]
        public void Success()
        {
            var reqId = "allowed-and-succeeded";
            Mock<AppConference> confMock = new Mock<AppConference>();
            confMock.Setup(c => c.AddParticipantToCallCapability()).Returns(new AppCapability { Allowed = true });
            // Calling the completion Action with null is the success signal, which the handler
            // answers with "Participant added." and code 200.
            confMock.Setup(c => c.AddParticipantFromCall(It.IsAny<AppCall>(), It.IsAny<Action<CallFailureException>>())).Callback<AppCall, Action<CallFailureException>>((c, cb) => cb(null));
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns((int callId) =>
            {
                if (callId == 1)
                    return new AppCall { Conference = confMock.Object };

                if (callId == 2)
                    return new AppCall();

                return null;
            });

            Action<WebSocketResponse> verification = (res) => {
                Assert.AreEqual("Participant added.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));

                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                // Id 1 holds the conference the participant joins, and toCallId 2 is the plain
                // call being added.
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));
        }
    }
}

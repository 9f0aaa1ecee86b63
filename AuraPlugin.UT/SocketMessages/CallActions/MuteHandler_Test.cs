/*
 * Unit tests for the mute request handler, run against a mocked call feature whose lookup returns
 * a differently configured call for each call id. Setup runs once and fills static fields that
 * every test shares: the mock, the handler wired to it, and a base Mute request. Each test builds
 * a request from that base one with its own requestId and callId, calls HandleRequest, and checks
 * the response given to the callback: message, code, success flag and echoed responseId. Ids 1 to
 * 5 select not found, already muted, not allowed, mute failure and mute success.
 */
using AuraPlugin.SocketHandling;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class MuteHandler_Test
    {
        /// <summary>
        /// These are static because ClassInitialize runs once per class and assigns them before any
        /// test method, so every test reads the same mock, handler and base request.
        /// </summary>
        static Mock<ISdkCallFeature> sdkCallFeatureMock;
        static IRequestTypeHandler instance;
        static WebSocketRequest request;


        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            // The lookup lambda picks the scenario from the requested call id, so a test chooses
            // its case only by the callId it puts in the request.
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns<int>(i => {
                Mock<AppCall> mock = new Mock<AppCall>();
                // Mute is allowed for every id except 3. The NotSupported reason is what the id-3
                // test expects in its message, "Mute is not allowed: NotSupported.", with code
                // 403.
                mock.Object.MuteCapability = new AppCapability { Allowed = i != 3, DenialReason = Avaya.ClientServices.CapabilityDenialReason.NotSupported };
                // By default MuteAudio reports failure at once by invoking the supplied callback
                // with a mocked exception. The id-4 test expects that exception's message back
                // with code 0 and success false.
                mock.Setup(c => c.MuteAudio(It.IsAny<bool>(), It.IsAny<Action<Avaya.ClientServices.CallFailureException>>())).Callback<bool, Action<Avaya.ClientServices.CallFailureException>>
                (
                    (mute, callback) => {
                        Mock<Avaya.ClientServices.CallFailureException> mockException = new Mock<Avaya.ClientServices.CallFailureException>();
                        mockException.Setup(c => c.Message).Returns("test failure for id = 4");
                        callback(mockException.Object);
                    }
                );
                // Id 2 is marked as already muted, and its test expects success, code 200 and
                // "Call already muted.".
                if (i == 2)
                {
                    //For already Muted
                    mock.Object.AudioMuted = true;
                }
                //For try to allow MUTE
                else if (i == 5)
                {
                    // For id 5 this second setup replaces the failing one, because Moq uses the
                    // most recent matching setup. Passing null to the callback means no error, and
                    // the id-5 test expects "Call muted." with code 200.
                    mock.Setup(c => c.MuteAudio(It.IsAny<bool>(), It.IsAny<Action<Avaya.ClientServices.CallFailureException>>())).Callback<bool, Action<Avaya.ClientServices.CallFailureException>>
                    (
                         (mute, callback) => {
                             callback(null);
                         }
                    );
                }
                // Id 1 yields no call at all, which the not-found test expects as a 404 whose
                // message contains the id.
                return i == 1 ? null : mock.Object;
            });

            // The handler gets the mocked feature through sdkCallHandling, so every call lookup in
            // these tests goes through the lambda above.
            instance = new MuteHandler()
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };

            // This base request has type Mute and an anonymous data object. Each test passes it to
            // the conversion helper along with a lambda that sets requestId and data.callId.
            request = new WebSocketRequest()
            {
                type = RequestTypes.Mute,
                data = new { callId = 1 }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // The handler should claim requests whose type is RequestTypes.Mute.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call not found with ID")]
        public void CallNotFound()
        {
            string reqId = "id-for-no-call-found";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            // The assertions run inside the response callback, so they check whatever response
            // HandleRequest passes to it.
            instance.HandleRequest(res =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                // Each test checks that its requestId comes back as the response's responseId.
                req.requestId = reqId;
                req.data.callId = 1;
            }));
        }

        [TestMethod("Call found but muted already")]
        public void CallFoundButMuted()
        {
            string reqId = "id-for-call-found-but-muted";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call already muted.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            instance.HandleRequest(res =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                req.requestId = reqId;
                // Id 2 reaches the already-muted branch of the mock setup.
                req.data.callId = 2;
            }));
        }

        [TestMethod("Call found but not allowed")]
        public void CallFoundButNotAllowed()
        {
            string reqId = "id-for-call-found-not-allowed";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Mute is not allowed: NotSupported.", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            instance.HandleRequest(res =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                req.requestId = reqId;
                // Id 3 gets a call whose MuteCapability is not allowed.
                req.data.callId = 3;
            }));
        }

        [TestMethod("Trying mute - failed")]
        public void TryMuteButFailed()
        {
            string reqId = "try-failed";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("test failure for id = 4", res.data.Value<string>("message"));
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            instance.HandleRequest(res =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                req.requestId = reqId;
                // Id 4 keeps the default MuteAudio setup, which fails with the mocked exception.
                req.data.callId = 4;
            }));
        }

        [TestMethod("Trying mute - success")]
        public void TryMuteAndSuccess()
        {
            string reqId = "muted-succes";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call muted.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            instance.HandleRequest(res =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                req.requestId = reqId;
                // Id 5 gets the MuteAudio setup that completes without an error.
                req.data.callId = 5;
            }));
        }
    }
}

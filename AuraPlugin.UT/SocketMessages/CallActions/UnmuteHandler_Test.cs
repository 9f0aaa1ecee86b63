/*
 * Unit tests for the unmute socket request handler. A mocked call-feature lookup returns a
 * different call state for each call id from 1 to 5. Each test takes the shared Unmute request,
 * reshapes it with its own request id and call id, and sends it to the handler. The handler's
 * response reaches a local verification function through the callback, which checks message, code,
 * success flag and responseId. The mock, handler and base request are built once for the whole
 * class and shared by every test.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Avaya.ClientServices;
using Moq;
using Newtonsoft.Json.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class UnmuteHandler_Test
    {
        /// <summary>
        /// Static because ClassInitialize runs once per class, so these fields are filled a single
        /// time and read by every test method.
        /// </summary>
        static Mock<ISdkCallFeature> sdkCallFeatureMock;
        static IRequestTypeHandler instance;
        static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // It.IsAny lets every integer id reach the switch below, so the call id a test puts
            // into its request picks which call state the handler sees.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                              .Returns((int id) =>
                              {
                                  switch (id)
                                  {
                                      // A null result for id 1 drives the CallNotFound test, which
                                      // expects code 404 and the text "No call found with id: 1".
                                      case 1: return null;

                                      // A call that is not muted takes the already-unmuted path,
                                      // which the AlreadyUnmuted test expects to answer 200 with
                                      // success true.
                                      case 2: return new AppCall() { AudioMuted = false };

                                      // The call is muted but its unmute capability is denied. The
                                      // test expects the denial reason's name in the message, as
                                      // in "Unmute is not allowed: NotSupported.", with code 403.
                                      case 3: return new AppCall()
                                      {
                                          UnmuteCapability = new AppCapability { Allowed = false, DenialReason = CapabilityDenialReason.NotSupported }, AudioMuted = true
                                      };

                                      // The mocked SDK call runs the completion callback straight
                                      // away with a mocked exception. The response can then be
                                      // checked synchronously, and its message becomes "test
                                      // failure for id = 4".
                                      case 4:
                                          Mock<Call> failingCallMock = new Mock<Call>();
                                          failingCallMock.Setup(c => c.MuteAudio(It.IsAny<bool>(), It.IsAny<Action<CallFailureException>>()))
                                                         .Callback<bool, Action<CallFailureException>>((mute, callback) =>
                                                         {
                                                             // Only Message is set up on the mocked exception, so
                                                             // that text is what the ButFailed test compares
                                                             // against the response message.
                                                             Mock<CallFailureException> exception = new Mock<CallFailureException>();
                                                             exception.Setup(c => c.Message).Returns("test failure for id = 4");
                                                             callback(exception.Object);
                                                         });
                                          return new AppCall(failingCallMock.Object)
                                          {
                                              UnmuteCapability = new AppCapability { Allowed = true },
                                              AudioMuted = true
                                          };

                                      // A null exception passed to the completion callback marks a
                                      // successful mute change, so the handler should answer "Call
                                      // unmuted." with 200.
                                      case 5:
                                          Mock<Call> succeedingCallMock = new Mock<Call>();
                                          succeedingCallMock.Setup(c => c.MuteAudio(It.IsAny<bool>(), It.IsAny<Action<CallFailureException>>()))
                                                            .Callback<bool, Action<CallFailureException>>((mute, callback) =>
                                                            {
                                                                callback(null);
                                                            });
                                          return new AppCall(succeedingCallMock.Object)
                                          {
                                              UnmuteCapability = new AppCapability { Allowed = true },
                                              AudioMuted = true
                                          };

                                      // Ids outside 1 to 5 fall back to null, the same as id 1.
                                      default: return null;
                                  }
                              });
            // The handler's sdkCallHandling is pointed at the mock, so its call lookups go through
            // the switch above.
            instance = new UnMuteHandler()
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };

            // Base request typed as Unmute. Its callId of 1 only serves the type-matching test,
            // since each handler test sets its own callId on the reshaped request.
            request = new WebSocketRequest()
            {
                type = RequestTypes.Unmute,
                data = new { callId = 1 }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Checks that the handler claims requests whose type is RequestTypes.Unmute.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call not found with ID")]
        public void CallNotFound()
        {
            string reqId = "not-found";

            // The assertions run inside the response callback, so they check exactly what the
            // handler passes back for this request.
            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                // Id 1 maps to no call in the mock.
                r.data.callId = 1;
            }));
        }

        [TestMethod("Call found but unmuted already")]
        public void AlreadyUnmuted()
        {
            string reqId = "request-id-99";

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("Call already unmuted.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                // Id 2 maps to a call whose audio is already unmuted.
                r.data.callId = 2;
            }));
        }

        [TestMethod("Call found but not allowed")]
        public void NotAllowed()
        {
            string reqId = "request-number";

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("Unmute is not allowed: NotSupported.", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                // Id 3 maps to a muted call whose unmute capability is not allowed.
                r.data.callId = 3;
            }));
        }

        [TestMethod("Allowed but failed")]
        public void ButFailed()
        {
            string reqId = "req-56";

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("test failure for id = 4", res.data.Value<string>("message"));
                // A failure reported by the SDK call is expected to come back with code 0 rather
                // than an HTTP-style status.
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                // Id 4 maps to a call whose mute change reports a failure.
                r.data.callId = 4;
            }));
        }

        [TestMethod("Allowed and success")]
        public void Success()
        {
            string reqId = "unmuted-succes";

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("Call unmuted.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                // Id 5 maps to a muted, allowed call whose mute change completes without an
                // exception.
                r.data.callId = 5;
            }));
        }
    }
}

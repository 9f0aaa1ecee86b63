/*
 * Unit tests for the handler that takes a call off hold, run against a mocked call-feature lookup
 * whose behaviour depends on the call id. Id 1 finds no call, id 2 finds a call whose unhold
 * capability is denied, id 3 finds a call whose unhold reports a failure, and any other id
 * succeeds. Each test copies the shared request with its own requestId and callId and checks
 * message, code, success and responseId in the response callback.
 */
using Avaya.ClientServices;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class UnHoldCallHandler_Test
    {
        private static Mock<ISdkCallFeature> sdkCallFeatureMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            // Built once per class in ClassInitialize and shared by every test, so all tests see
            // the same id-keyed behaviour.
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // Id 1 yields null, giving the not-found path. Every other id yields an AppCall whose
            // unhold is allowed unless the id is 2. DenialReason is always InsufficientPermission,
            // but it only shows up in a response when Allowed is false.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns<int>(id => id == 1?null:new AppCall(CallObj(id)) { 
                    UnholdCapability = new AppCapability { Allowed = id != 2, DenialReason = CapabilityDenialReason.InsufficientPermission }
                });

            // The handler reads calls only through sdkCallHandling, so the mock fully controls
            // which branch is taken.
            instance = new UnHoldCallHandler() { sdkCallHandling = sdkCallFeatureMock.Object };

            // Template request; tests overwrite requestId and callId on a converted copy.
            request = new WebSocketRequest()
            {
                type = RequestTypes.UnholdCall,
                data = new {callId = 1}
            };
        }

        private static Call CallObj(int id)
        {
            var call = new Mock<Call>();
            // Unhold runs the supplied callback at once, so the outcome is reported inside
            // HandleRequest. For id 3 it passes a mocked exception whose Message is "Call Unhold
            // Failed"; otherwise it passes null, which means success.
            call.Setup(c => c.Unhold(It.IsAny<Action<CallFailureException>>()))
                .Callback<Action<CallFailureException>>(cb => cb(id == 3 ? Mock.Of<CallFailureException>(e => e.Message == "Call Unhold Failed") : null));
            return call.Object;
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call not found with ID")]
        public void CallNotFound()
        {
            string reqId = "not-found";
            Action<WebSocketResponse> verification = res =>
            {
                // The message embeds the requested id, here 1.
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));

        }

        [TestMethod("Call found but not allowed")]
        public void NotAllowed()
        {
            string reqId = "request-number";

            Action<WebSocketResponse> verification = res =>
            {
                // The denial reason enum name is appended to the message.
                Assert.AreEqual("Unhold is not allowed: InsufficientPermission", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 2;
            }));

        }

        [TestMethod("Allowed but failed")]
        public void ButFailed()
        {
            string reqId = "req-56";

            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call Unhold Failed", res.data.Value<string>("message"));
                // A failure reported by the SDK is expected with code 0, not an HTTP-style status
                // as in the other three paths.
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 3;
            }));

        }

        [TestMethod("Allowed and succeeded")]
        public void Success()
        {
            string reqId = "unmuted-succes";

            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call unholded.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                // Id 4 hits none of the special cases, so unhold is allowed and its callback gets
                // null.
                r.data.callId = 4;
            }));

        }
    }
}

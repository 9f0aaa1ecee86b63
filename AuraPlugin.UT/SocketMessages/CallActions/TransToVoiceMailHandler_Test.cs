/*
 * Unit tests for TransToVoiceMailHandler that drive it with a mocked ISdkCallFeature whose
 * returned call depends on the requested call id. Id 1 yields no call, id 2 a call whose
 * transfer-to-voicemail capability is denied, id 3 a call whose transfer reports Failed, and any
 * other id a call whose transfer succeeds. Setup runs once and builds the shared mock, handler and
 * base request. Each test derives a request with its own requestId and callId and asserts on the
 * response inside the callback given to HandleRequest.
 */
using System;
using System.Linq.Expressions;
using Avaya.ClientServices;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;

namespace AuraPlugin.UT.SocketMessages.CallActions {
    [TestClass]
    public class TransToVoiceMailHandler_Test {
        public TransToVoiceMailHandler_Test() {
        }

        /// <summary>
        /// Static because ClassInitialize methods are static; all tests in the class share these
        /// three objects.
        /// </summary>
        private static Mock<ISdkCallFeature> sdkCallFeatureMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context) {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // Allowed is false only for id 2, so the NotSupported denial reason matters only
            // there; id 1 returns null before any AppCall is built.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                              .Returns((int id) => id == 1 ? null : new AppCall(CallObj(id)) { CallId = id, TransferToVoicemailCapability = new AppCapability { Allowed = id != 2, DenialReason = CapabilityDenialReason.NotSupported } });

            // The handler reaches the SDK only through sdkCallHandling, so this assignment is what
            // routes every test's lookup to the mock.
            instance = new TransToVoiceMailHandler {sdkCallHandling = sdkCallFeatureMock.Object};

            // callId 1 here is only a default; each test sets requestId and callId on the copy
            // returned by ConvertObjectToTypeAgain.
            request = new WebSocketRequest {type = RequestTypes.TransferToVoiceMail, data = new {callId = 1}};
        }

        /// <summary>
        /// The mocked TransferToVoicemail calls the supplied callback synchronously, so the
        /// handler's completion path runs before the call returns. Id 3 gets Failed with a
        /// CallFailureException, and every other id gets Successful with a null exception.
        /// </summary>
        private static Call CallObj(int id) {
            var call = new Mock<Call>();
            call.Setup(c => c.TransferToVoicemail(It.IsAny<string>(), It.IsAny<Action<TransferStatus, CallFailureException>>()))
                .Callback<string, Action<TransferStatus, CallFailureException>>((n, cb) => cb(id == 3 ? TransferStatus.Failed : TransferStatus.Successful, id == 3 ? new CallFailureException() : null));
            return call.Object;
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType() {
            // Matching relies on the request type being RequestTypes.TransferToVoiceMail, as set
            // in Setup.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call not found with ID")]
        public void CallNotFound() {
            string reqId = "not-found";
            Action<WebSocketResponse> verification = res => {
                // Id 1 makes the mock return null, which the handler reports with a 404 and the
                // requested id in the message.
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            // The response is checked inside this callback, and responseId must echo the request's
            // requestId.
            instance.HandleRequest(res => { verification.Invoke(res); }, TestUtility.ConvertObjectToTypeAgain(request, r => {
                                                                                                              r.requestId  = reqId;
                                                                                                              r.data.callId = 1;
                                                                                                          }));
        }

        [TestMethod("Call found but not allowed")]
        public void NotAllowed() {
            string reqId = "request-number";
            Action<WebSocketResponse> verification = res => {
                // Id 2 yields a call whose capability is not allowed; the expected message embeds
                // the DenialReason name, NotSupported, and the code is 403.
                Assert.AreEqual("Transfer to voicemail is not allowed: NotSupported.", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification.Invoke(res); }, TestUtility.ConvertObjectToTypeAgain(request, r => {
                                                                                                              r.requestId  = reqId;
                                                                                                              r.data.callId = 2;
                                                                                                          }));
        }

        [TestMethod("Allowed but failed")]
        public void ButFailed() {
            string reqId = "req-56";
            Action<WebSocketResponse> verification = res => {
                // Id 3 reaches the mocked transfer, and the status is reported by its enum name,
                // Failed.
                Assert.AreEqual("Failed", res.data.Value<string>("transferStatusString"));
                // A failed transfer is expected with code 0, not an HTTP-style error code as in
                // the 404 and 403 cases.
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification.Invoke(res); }, TestUtility.ConvertObjectToTypeAgain(request, r => {
                                                                                                              r.requestId  = reqId;
                                                                                                              r.data.callId = 3;
                                                                                                          }));
        }

        [TestMethod("Allowed and succeeded")]
        public void Success() {
            string reqId = "unmuted-succes";
            Action<WebSocketResponse> verification = res => {
                Assert.AreEqual("Successful", res.data.Value<string>("transferStatusString"));
                // Id 4 matches none of the special ids, so the capability is allowed and the
                // transfer reports Successful, expected here as code 200 with success true.
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification.Invoke(res); }, TestUtility.ConvertObjectToTypeAgain(request, r => {
                                                                                                              r.requestId  = reqId;
                                                                                                              r.data.callId = 4;
                                                                                                          }));
        }
    }
}

/*
 * Exercises the unpark-call request handler in the same way the park tests do, with one
 * UnParkHandler and one UnparkCall request wired to a single static ISdkCallServices mock. Each
 * test sets up GetCallFeatureService again before calling HandleRequest. Unpark hands an extension
 * to the SDK, so every HandleRequest call sets data.extension on the request alongside the request
 * id. A verification lambda checks each response for message, code, success flag and the echoed
 * response id.
 */
using Avaya.ClientServices;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;
using static AuraPlugin.UT.Helper.TestUtility;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class UnParkHandler_Test
    {
        /// <summary>
        /// Shared by all tests, so a later Setup on GetCallFeatureService overrides the earlier
        /// one; each test therefore arranges the lookup before calling the handler.
        /// </summary>
        private static Mock<ISdkCallServices> sdkCallServicesMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallServicesMock = new Mock<ISdkCallServices>();
            // The handler gets the mock through its sdkCallServices property, so its
            // feature-service lookups hit whatever the running test arranged.
            instance = new UnParkHandler { sdkCallServices = sdkCallServicesMock.Object };

            // The initial data holds only extnNumber; the tests below also set data.extension to
            // the same number before each call.
            request = new WebSocketRequest
            {
                type = RequestTypes.UnparkCall,
                data = new
                {
                    extnNumber = "8989898"
                }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Passes only if the handler claims a request whose type is RequestTypes.UnparkCall.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call Feature Service not found")]
        public void ServiceNotFound()
        {
            string reqId = "12345";

            //setting up the feature service
            sdkCallServicesMock.Setup(c => c.GetCallFeatureService()).Returns(() => null);

            // A missing feature service is expected to yield 404, success false and the request id
            // echoed back as responseId.
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call feature service is not available.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(
                verification,
                TestUtility.ConvertObjectToTypeAgain(
                 request,
                    (r) =>
                    {
                        // Sets the extension the unpark mocks expect, together with this test's
                        // request id, on the request handed to the handler.
                        r.data.extension = "8989898";
                        r.requestId = reqId;
                    }));
        }
        [TestMethod("Service found, but not allowed")]
        public void NotAllowed()
        {
            string reqId = "not-allowed";

            //setting up the feature service
            sdkCallServicesMock.Setup(c => c.GetCallFeatureService()).Returns(new AppCallFeatureService
            {
                UnparkCallCapability = new AppCapability
                {
                    Allowed = false,
                    DenialReason = CapabilityDenialReason.RejectedByServer
                }
            });

            // When Allowed is false, the expected code is 403 and the message carries the denial
            // reason's enum name, for example "Unpark is not allowed: RejectedByServer.".
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Unpark is not allowed: RejectedByServer.", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(
                verification,
                TestUtility.ConvertObjectToTypeAgain(
                 request,
                    (r) =>
                    {
                        r.data.extension = "8989898";
                        r.requestId = reqId;
                    }));
        }

        [TestMethod("Service found and allowed, but the unpark fails")]
        public void UnparkFailed()
        {
            string reqId = "12345";
            // Mocking the concrete class lets Moq intercept UnparkCall, which has to be
            // overridable for that to work, while the capability is set directly on the mock
            // object.
            var callFeatureServiceMock = new Mock<AppCallFeatureService>();
            callFeatureServiceMock.Object.UnparkCallCapability = new AppCapability { Allowed = true };
            // This Setup matches only when UnparkCall receives exactly "8989898". With any other
            // extension the Setup goes unmatched, the callback never fires, and VerifyAll below
            // fails the test.
            callFeatureServiceMock.Setup(s => s.UnparkCall("8989898", It.IsAny<Action<FeatureException>>())).Callback<string, Action<FeatureException>>((extension, callback) => callback(new FeatureException(FeatureExceptionReason.NoParkedCall, "no parked call")));
            sdkCallServicesMock.Setup(c => c.GetCallFeatureService()).Returns(callFeatureServiceMock.Object);

            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Unpark failed: NoParkedCall.", res.data.Value<string>("message"));
                // A failed unpark reports code 0, and the message names the exception reason, so
                // NoParkedCall gives "Unpark failed: NoParkedCall.".
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(
                verification,
                TestUtility.ConvertObjectToTypeAgain(
                 request,
                    (r) =>
                    {
                        r.data.extension = "8989898";
                        r.requestId = reqId;
                    }));
            // Confirms the handler called UnparkCall with the expected extension and a callback.
            callFeatureServiceMock.VerifyAll();
        }

        [TestMethod("Service found and allowed, the unpark succeeds")]
        public void UnparkSucceeded()
        {
            string reqId = "12345";
            var callFeatureServiceMock = new Mock<AppCallFeatureService>();
            callFeatureServiceMock.Object.UnparkCallCapability = new AppCapability { Allowed = true };
            // Calling back with null signals success, so the handler is expected to answer with
            // 200, success true and "Call unparked.".
            callFeatureServiceMock.Setup(s => s.UnparkCall("8989898", It.IsAny<Action<FeatureException>>())).Callback<string, Action<FeatureException>>((extension, callback) => callback(null));
            sdkCallServicesMock.Setup(c => c.GetCallFeatureService()).Returns(callFeatureServiceMock.Object);

            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call unparked.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(
                verification,
                TestUtility.ConvertObjectToTypeAgain(
                 request,
                    (r) =>
                    {
                        r.data.extension = "8989898";
                        r.requestId = reqId;
                    }));
            // Without this check, a handler that skipped UnparkCall would go undetected, because
            // the verification lambda would then never run.
            callFeatureServiceMock.VerifyAll();
        }
    }
}

/*
 * Exercises the park-call request handler against a mocked SDK call-services layer by checking the
 * WebSocket response it reports through a callback. Setup builds one handler and one park request,
 * and every test shares them along with a single static ISdkCallServices mock. Each test sets up
 * GetCallFeatureService on that mock again before it calls HandleRequest, so no test relies on the
 * order the others run in. The assertions live in a verification lambda that runs when the handler
 * reports its response, and they check the message, code, success flag and echoed response id.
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
    public class ParkHandler_Test
    {
        /// <summary>
        /// Static and shared by all tests, so a later Setup on GetCallFeatureService replaces the
        /// earlier one, which is why each test arranges it again.
        /// </summary>
        private static Mock<ISdkCallServices> sdkCallServicesMock;
        /// <summary>
        /// Typed as the IRequestTypeHandler interface, so the tests use only IsMatchingHandler and
        /// HandleRequest.
        /// </summary>
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallServicesMock = new Mock<ISdkCallServices>();
            // The handler receives the mock through its sdkCallServices property, so every
            // feature-service lookup reaches the Setup made by the test that is running.
            instance = new ParkHandler { sdkCallServices = sdkCallServicesMock.Object };

            request = new WebSocketRequest
            {
                type = RequestTypes.ParkCall,
                data = new
                {
                    extnNumber = "8989898"
                }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Passes only if the handler claims a request whose type is RequestTypes.ParkCall.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call Feature Service not found")]
        public void ServiceNotFound()
        {
            string reqId = "12345";

            //setting up the feature service
            sdkCallServicesMock.Setup(c => c.GetCallFeatureService()).Returns(() => null);

            // A missing feature service is expected to map to a 404 failure with success false.
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call feature service is not available.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                // responseId must equal the requestId set below, so the handler has to carry the
                // id from the request into its response.
                Assert.AreEqual(reqId, res.responseId);
            };

            // The shared request goes through ConvertObjectToTypeAgain, whose lambda stamps this
            // test's request id onto it before the handler sees it.
            instance.HandleRequest(
                verification,
                TestUtility.ConvertObjectToTypeAgain(
                 request,
                    (r) =>
                    {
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
                ParkCallCapability = new AppCapability
                {
                    Allowed = false,
                    DenialReason = CapabilityDenialReason.RejectedByServer
                }
            });

            // When the capability has Allowed false, the expected code is 403 and the message
            // embeds the denial reason's enum name, so RejectedByServer gives "Park is not
            // allowed: RejectedByServer.".
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Park is not allowed: RejectedByServer.", res.data.Value<string>("message"));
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
                        r.requestId = reqId;
                    }));
        }

        [TestMethod("Service found and allowed, but the park fails")]
        public void ParkFailed()
        {
            string reqId = "12345";
            // A Moq mock of the concrete class, so ParkCall must be overridable for the Setup
            // below to intercept it, while the capability is assigned straight on the mock object.
            var callFeatureServiceMock = new Mock<AppCallFeatureService>();
            callFeatureServiceMock.Object.ParkCallCapability = new AppCapability { Allowed = true };
            // Invokes the completion callback at once with a NoActiveCall FeatureException, so the
            // handler's failure branch runs inside the HandleRequest call.
            callFeatureServiceMock.Setup(s => s.ParkCall(It.IsAny<Action<FeatureException>>())).Callback<Action<FeatureException>>(callback => callback(new FeatureException(FeatureExceptionReason.NoActiveCall, "no call")));
            sdkCallServicesMock.Setup(c => c.GetCallFeatureService()).Returns(callFeatureServiceMock.Object);

            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Park failed: NoActiveCall.", res.data.Value<string>("message"));
                // A failed park reports code 0 rather than an HTTP-style status, and the message
                // uses the exception reason's enum name.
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
                        r.requestId = reqId;
                    }));
            // VerifyAll fails the test if the handler never called ParkCall, which the Setup above
            // registers as expected.
            callFeatureServiceMock.VerifyAll();
        }

        [TestMethod("Service found and allowed, the park succeeds")]
        public void ParkSucceeded()
        {
            string reqId = "12345";
            var callFeatureServiceMock = new Mock<AppCallFeatureService>();
            callFeatureServiceMock.Object.ParkCallCapability = new AppCapability { Allowed = true };
            // A null exception passed to the callback marks success, and the handler is expected
            // to answer with 200, success true and "Call parked.".
            callFeatureServiceMock.Setup(s => s.ParkCall(It.IsAny<Action<FeatureException>>())).Callback<Action<FeatureException>>(callback => callback(null));
            sdkCallServicesMock.Setup(c => c.GetCallFeatureService()).Returns(callFeatureServiceMock.Object);

            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call parked.", res.data.Value<string>("message"));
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
                        r.requestId = reqId;
                    }));
            callFeatureServiceMock.VerifyAll();
        }
    }
}

/*
 * Unit tests for the answer-call request handler, which is given a mocked SDK call feature. Setup
 * builds a fresh handler and request template before each test. Each handling test copies the
 * template with its own request id and callId 1, then passes HandleRequest a callback whose
 * assertions check the response's message, code, success flag and responseId.
 */
using System;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class AnswerCallHandler_Test
    {
        /// <summary>
        /// Replaces the SDK call lookup; each handling test sets what GetCallFromCallId returns.
        /// </summary>
        private Mock<ISdkCallFeature> sdkCallFeatureMock;
        private IRequestTypeHandler instance;
        private WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();

            // The mock is set through the sdkCallHandling property, so the handler's call lookups
            // reach the mock.
            instance = new AnswerHandler()
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };

            // Template request; the handling tests change its callId from 0 to 1 in their copies
            // and leave the template itself untouched.
            request = new WebSocketRequest()
            {
                type = RequestTypes.AnswerCall,
                data = new { callId = 0 }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Passes the unmodified template, whose type is AnswerCall.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call not find with ID")]
        public void CallNotFound()
        {
            // It.IsAny makes the lookup return null for every id, so the not-found path is taken
            // whatever callId the handler reads.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                              .Returns((AppCall)null);

            // setup req
            var reqId = "not-found";
            // These assertions run only when the handler invokes the response callback; responseId
            // must echo the copied request's requestId.
            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(
                // verification
                res => verification(res),
                // req
                TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>
                (request, r =>
                {
                    // unique request id
                    r.requestId = reqId;
                    // Replaces the template's callId 0, which is why the expected message reads id
                    // 1.
                    r.data.callId = 1;
                })
            );
        }

        [TestMethod("Found and Answer the call")]
        public void AnswerTheCall()
        {
            // setup req
            var reqId = "found-and-answer";
            // A mocked AppCall is returned so the test can check that Accept was invoked.
            var appCallMock = new Mock<AppCall>();

            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                              .Returns(appCallMock.Object);

            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call answered.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
                // Checked inside the callback, so Accept must already have been called exactly
                // once when the handler sends its response.
                appCallMock.Verify(c => c.Accept(), Times.Once);
            };

            instance.HandleRequest(
                // verification
                res => verification(res),
                // req
                TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>
                (request, r =>
                {
                    // unique request id
                    r.requestId = reqId;
                    r.data.callId = 1;
                })
            );
        }
    }
}

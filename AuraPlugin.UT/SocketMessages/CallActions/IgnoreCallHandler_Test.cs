/*
 * Unit tests for the ignore-call request handler. A mocked call feature is injected into the
 * handler, and GetCallFromCallId is stubbed to return a mocked AppCall for any id. Each request
 * goes through HandleRequest with a callback that checks the response fields. The tests cover
 * request type matching, a call whose IsIgnored flag is already set, and a call still to be
 * ignored, where Ignore must be called exactly once.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class IgnoreCallHandler_Test
    {
        private Mock<ISdkCallFeature> sdkCallFeatureMock;
        private IRequestTypeHandler instance;
        private WebSocketRequest request;

        /// <summary>
        /// Runs before each test, so every test starts with a fresh mock and handler; the handler
        /// is given only the call feature mock.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
            this.sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            this.instance = new IgnoreHandler
            {
                sdkCallHandling = this.sdkCallFeatureMock.Object,
            };
            // Template request with the IgnoreCall type and empty data; each test derives its own
            // request from it and sets requestId and callId on that.
            this.request = new WebSocketRequest{type = RequestTypes.IgnoreCall, data = new {}};
        }
        
        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(this.instance.IsMatchingHandler(this.request));
        }
        
        
        [TestMethod("Call Found but already ignored")]
        public void FoundButIgnored()
        {
            var reqId = "already-ignored";
            var callMock = new Mock<AppCall>();
            // Marks the call as already ignored, so the handler is expected to answer with the
            // "already ignored" message, still with code 200 and success true.
            callMock.Object.IsIgnored = true;
            
            // It.IsAny means the callId of 1 set below is not matched; any id returns this call.
            this.sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns(callMock.Object);
            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call already ignored.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                // The response id must equal the request id given in the request.
                Assert.AreEqual(reqId, res.responseId);
            };
            
            // The assertions live in the response callback, so they are checked when the handler
            // responds.
            this.instance.HandleRequest(res=> verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));
        }
        
        
        [TestMethod("Found and ignore")]
        public void CallFoundLetsIgnore()
        {
            var reqId = "to-be-ignore";
            // IsIgnored is not set here, unlike the already-ignored test, so this case expects the
            // call to be ignored now.
            var callMock = new Mock<AppCall>();
            
            this.sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns(callMock.Object);
            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call ignored.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
                // Ignore must have been called exactly once on the call returned by the stub.
                callMock.Verify(c => c.Ignore(), Times.Once);
            };
            
            this.instance.HandleRequest(res=> verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));
        }
    }
}

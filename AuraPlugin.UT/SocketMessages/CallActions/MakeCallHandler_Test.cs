/*
 * Unit tests for the make-call request handler, which is given mocks of both the call feature and
 * the call manager. Each test stubs IsCallServiceEnabled and builds a request from a MakeCall
 * template. It sends that request through HandleRequest and checks the response message, code,
 * success flag and echoed response id inside the callback. The cases cover request type matching,
 * a disabled call service (404), and a target number that is missing, null or empty (400). A last
 * case covers a started call whose id comes back under data.call.callId.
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
    public class MakeCallHandler_Test
    {
        private Mock<ISdkCallFeature> sdkCallFeatureMock;
        private Mock<IAppCallManager> callManagerMock;
        private IRequestTypeHandler instance;
        private WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            // Fresh mocks for every test; the call manager mock is what supplies the started call
            // in the success case.
            this.sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            this.callManagerMock = new Mock<IAppCallManager>();
			this.instance = new MakeCallHandler
            {
                sdkCallHandling = this.sdkCallFeatureMock.Object,
                callManager = this.callManagerMock.Object
            };
            // Template request with the MakeCall type and empty data; each test sets requestId
            // and, where needed, toNumber on a request derived from it.
            this.request = new WebSocketRequest{type = RequestTypes.MakeCall, data = new {}};
        }
        
        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(this.instance.IsMatchingHandler(this.request));
        }
        
        [TestMethod("Call Service not available")]
        public void CallServiceNotFound()
        {
            // With the call service disabled the handler is expected to answer 404 with success
            // false.
            this.sdkCallFeatureMock.Setup(c => c.IsCallServiceEnabled()).Returns(false);
            var reqId = "no-call-service";
            Action<WebSocketResponse> verification = res =>
            {
                
                Assert.AreEqual("Call service not enabled.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            this.instance.HandleRequest(res=> verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, r =>
            {
                r.requestId = reqId;
                // toNumber is empty here, yet the expected code is 404 rather than the 400 of the
                // missing-number test, so the service check must come before number validation.
                r.data.toNumber = "";
            }));
        }

        [TestMethod("Number not provided to call")]
        public void NoNumberToCall()
        {
            var reqId = "no-number-to-call";
            // The service is enabled so that the number check is the one that fails.
            this.sdkCallFeatureMock.Setup(c => c.IsCallServiceEnabled()).Returns(true);
            Action<WebSocketResponse> verification = res =>
            {
                
                Assert.AreEqual("Number not provided.", res.data.Value<string>("message"));
                Assert.AreEqual(400, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            // Three variants of a missing number: the field never set, set to null, and set to an
            // empty string; each must get the same 400 response.
            this.instance.HandleRequest(res=> verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, r =>
            {
                r.requestId = reqId;
            }));
            
            this.instance.HandleRequest(res=> verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, r =>
            {
                r.requestId = reqId;
                r.data.toNumber = null;
            }));
            
            this.instance.HandleRequest(res=> verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, r =>
            {
                r.requestId = reqId;
                r.data.toNumber = "";
            }));
        }
        
        [TestMethod("On call, should get basic call details")]
        public void CallAndGetBasicDetails()
        {
            var reqId = "request-no-88";
            this.sdkCallFeatureMock.Setup(c => c.IsCallServiceEnabled()).Returns(true);
            // A real AppCall rather than a mock, so its CallId can be compared with the id placed
            // in the response.
            var callObj = new AppCall();

            // Any number string returns this call; the "1234567890" set below is not matched by
            // the stub.
            this.callManagerMock.Setup(c => c.CreateAndStartAudioCall(It.IsAny<string>())).Returns(callObj);
            
            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call started.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
                // The call details are nested under data.call, and their callId must equal the
                // CallId of the call the manager returned.
                Assert.AreEqual(callObj.CallId, res.data["call"].Value<int>("callId"));
            };
            this.instance.HandleRequest(res=> verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, r =>
            {
                r.requestId = reqId;
                r.data.toNumber = "1234567890";
            }));
        }
        
    }
}

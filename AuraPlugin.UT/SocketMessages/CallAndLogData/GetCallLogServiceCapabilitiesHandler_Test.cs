/*
 * Unit tests for GetCallLogServiceCapabilitiesHandler, with a mocked ISdkCallServices whose
 * GetCallLogService decides the outcome. The handler, mock and base request are built once for the
 * class. Each test stubs GetCallLogService again before calling the handler, so the two tests do
 * not depend on their order. A null service must give a 404 failure response. A service with four
 * capabilities must give a 200 response whose capabilities object holds those four under
 * camel-cased keys.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class GetCallLogServiceCapabilitiesHandler_Test
    {
        #region Test Initialization
        /// <summary>
        /// Shared by both tests; the latest Setup on GetCallLogService decides what the handler
        /// sees.
        /// </summary>
        private static Mock<ISdkCallServices> sdkCallServicesMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallServicesMock = new Mock<ISdkCallServices>();
            // The mock is assigned to the handler's public sdkCallService member, the only source
            // of the call log service here.
            instance = new GetCallLogServiceCapabilitiesHandler() { sdkCallService = sdkCallServicesMock.Object };

            request = new WebSocketRequest()
            {
                type = RequestTypes.GetCallLogServiceCapabilities
            };
            // This handler needs no request fields, so the data stays empty and the tests only set
            // requestId.
            request.data = new
            {
            };
        }
        #endregion

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call Log Service not found")]
        public void ServiceNotFound()
        {
            string reqId = "req#787878";
            // A null service is the case the handler reports as not available, with code 404.
            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns((AppCallLogService)null);
            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call log service is not available.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            // The assertions run inside the response callback, and responseId must echo the
            // requestId set in the lambda.
            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
            }));
        }

        [TestMethod("Service found, and returning capabilities")]
        public void FoundAndReturnCapabilities()
        {
            string reqId = "call-log-capabilties";
            // All four capabilities are set, so every key checked below should be present in the
            // response.
            AppCallLogService callLogService = new AppCallLogService()
            {
                NetworkCallLogsCapability = new AppCapability() { Allowed = true },
                AddCallLogsCapability = new AppCapability() { Allowed = true },
                RemoveCallLogsCapability = new AppCapability() { Allowed = true },
                MarkCallLogsAsReadCapability = new AppCapability() { Allowed = true },
            };
            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns(callLogService);
            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("'Call Log Service' capabilities.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
                // The keys are the service's property names with a lowercase first letter, for
                // example NetworkCallLogsCapability becomes networkCallLogsCapability.
                JObject capabilities = res.data.Value<JObject>("capabilities");
                Assert.IsTrue(capabilities.ContainsKey("networkCallLogsCapability"));
                Assert.IsTrue(capabilities.ContainsKey("addCallLogsCapability"));
                Assert.IsTrue(capabilities.ContainsKey("removeCallLogsCapability"));
                Assert.IsTrue(capabilities.ContainsKey("markCallLogsAsReadCapability"));
            };
            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
            }));
        }
    }
}

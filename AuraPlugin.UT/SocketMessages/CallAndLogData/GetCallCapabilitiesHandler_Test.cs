/*
 * Unit tests for GetCallCapabilitiesHandler, run against a mocked ISdkCallFeature through the
 * handler's IsMatchingHandler and HandleRequest. The handler, mock and base request are built once
 * for the class and shared by every test. Each test stubs GetCallFromCallId again before it calls
 * the handler, so the newer stub replaces the one left by another test whatever order the tests
 * run in. Each request comes from the base one through TestUtility.ConvertObjectToTypeAgain, whose
 * lambda fills in requestId and the call ids. The assertions run inside the callback passed to
 * HandleRequest.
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
    public class GetCallCapabilitiesHandler_Test
    {
        #region Test Initialization
        /// <summary>
        /// A single mock shared across tests; each test's Setup with It.IsAny&lt;int&gt; replaces
        /// the previous GetCallFromCallId stub.
        /// </summary>
        private static Mock<ISdkCallFeature> sdkCallFeatureMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // The mock goes in through the public sdkCallHandling member, so the handler queries
            // it for every call lookup.
            instance = new GetCallCapabilitiesHandler() { sdkCallHandling = sdkCallFeatureMock.Object };

            request = new WebSocketRequest()
            {
                type = RequestTypes.GetCallCapabilities
            };
            // An empty anonymous object; each test's lambda adds callId and toCallId on top of it.
            request.data = new
            {
            };
        }
        #endregion

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Only the request type set in Setup decides this match, since data is still empty.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("call not found with id 1")]
        public void CallNotFound()
        {
            string reqId = "req#787878";
            // A null result for any id makes the handler take its not-found branch.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns((AppCall)null);
            Action<WebSocketResponse> verification = res =>
            {
                // The id in the message comes from the request's callId, which the lambda sets to
                // 1.
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            // The handler passes its response to this callback, so the assertions run only there.
            instance.HandleRequest(res => verification(res), TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));
        }

        [TestMethod("Call found and Capabilties returned")]
        public void FoundAndReturn()
        {
            string reqId = "call-capabilties";
            Mock<AppCall> call = new Mock<AppCall>();
            // The callback chooses a result by id: 1 gets the fully stubbed call, 99 gets a bare
            // AppCall, and any other id gets null, which stands for a missing call.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns<int>(callId =>
            {
                if (callId == 1)
                {
                    // These are the 14 capability properties the handler reports, matching the
                    // count of 14 asserted below.
                    call.Object.HoldCapability = new AppCapability() { Allowed = true };
                    call.Object.UnholdCapability = new AppCapability() { Allowed = true };
                    call.Object.MuteCapability = new AppCapability() { Allowed = true };
                    call.Object.UnmuteCapability = new AppCapability() { Allowed = true };
                    call.Object.TransferCapability = new AppCapability() { Allowed = true };
                    call.Object.DenialCapability = new AppCapability() { Allowed = true };
                    call.Object.JoinCapability = new AppCapability() { Allowed = true };
                    call.Object.SendDtmfCapability = new AppCapability() { Allowed = true };
                    call.Object.SilenceSpeakerCapability = new AppCapability() { Allowed = true };
                    call.Object.UnsilenceSpeakerCapability = new AppCapability() { Allowed = true };
                    call.Object.TransferToVoicemailCapability = new AppCapability() { Allowed = true };
                    call.Object.UpdateVideoModeCapability = new AppCapability() { Allowed = true };
                    call.Object.MultiVideoChannelsCapability = new AppCapability() { Allowed = true };
                    call.Object.AddCollaborationCapability = new AppCapability() { Allowed = true };
                    // GetTransferToCapability is stubbed for any target call, so the transfer-to
                    // result depends only on whether the target lookup returns a call.
                    call.Setup(c => c.GetTransferToCapability(It.IsAny<AppCall>())).Returns(new AppCapability() { Allowed = true });
                    return call.Object;
                }
                else if (callId == 99)
                {
                    // A non-null but otherwise empty call is enough to count as an existing
                    // transfer target.
                    return new AppCall();
                }
                else
                {
                    return null;
                }
            });
            Action<WebSocketResponse> verification = res =>
            {
                Assert.AreEqual("Call capabilities.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            // With toCallId 2 the lookup returns null, so no transfer target exists and only the
            // 14 base capabilities come back, without transferToTheCall.
            instance.HandleRequest(res =>
            {
                verification(res);
                JObject capabilities = res.data.Value<JObject>("capabilities");
                Assert.AreEqual(14, capabilities.Count);
                Assert.IsFalse(capabilities.ContainsKey("transferToTheCall"));
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));
            // With toCallId 99 the lookup returns a call, so transferToTheCall is added and the
            // count becomes 15.
            instance.HandleRequest(res =>
            {
                verification(res);
                JObject capabilities = res.data.Value<JObject>("capabilities");
                Assert.AreEqual(15, capabilities.Count);
                Assert.IsTrue(capabilities.ContainsKey("transferToTheCall"));
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 99;
            }));
        }
    }
}

/*
 * Unit tests for GetVoiceMessagingStatusHandler with a mocked voicemail feature: a null status
 * must give a 404 failure response, while a returned object must give a 200 success response whose
 * vmCallsStatus holds that object's properties. Each test sends a request copy carrying its own id
 * and checks that the id comes back as responseId and how many times the feature was queried.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using Moq;

using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Cls;
using AuraPlugin.UT.Helper;

namespace AuraPlugin.UT.SocketMessages.Voicemail
{
    [TestClass]
    public class GetVoiceMessagingStatusHandler_Test
    {
        private static Mock<ISdkVoicemailFeature> sdkVoicemailFeatureMock;
        private static IRequestTypeHandler instance = null;
        private static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            sdkVoicemailFeatureMock = new Mock<ISdkVoicemailFeature>();
            instance = new GetVoiceMessagingStatusHandler() { sdkVmFeature = sdkVoicemailFeatureMock.Object };
            // data is an empty anonymous object, so the request carries no parameters.
            request = new WebSocketRequest() { type = RequestTypes.GetVoiceMessagingStatus, data = new { } };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("no voice service found")]
        public void NoVMService()
        {
            // Casting null to object gives it a type so the compiler can choose between the
            // Returns overloads.
            sdkVoicemailFeatureMock.Setup(c => c.GetVoiceMessagingStatus()).Returns((object)null);
            string reqId = "no-service";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("No voice messaging status found.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.AreEqual(false, res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
                // The call count is checked inside the callback, so it covers the calls made
                // before the response was delivered.
                sdkVoicemailFeatureMock.Verify(c => c.GetVoiceMessagingStatus(), Times.Once);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain(request, (r) => { r.requestId = reqId; }));
        }


        [TestMethod("Service found and status returned")]
        public void VMServiceFound()
        {
            object returnObj = new { prop1 = "value1", prop2 = "value2" };
            // The lambda reads returnObj at call time rather than at setup, so reassigning
            // returnObj later changes what the second request receives.
            sdkVoicemailFeatureMock.Setup(c => c.GetVoiceMessagingStatus()).Returns(() => { return returnObj; });
            string reqId = "get-vm-service";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Voice messaging status found.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.AreEqual(true, res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);

            };

            instance.HandleRequest((res) =>
            {
                verification(res);
                // vmCallsStatus mirrors the returned object's properties: two properties in, two
                // keys out.
                Assert.AreEqual(2, res.data.Value<JObject>("vmCallsStatus").Count);
                Assert.IsTrue(res.data.Value<JObject>("vmCallsStatus").ContainsKey("prop1"));
                Assert.IsTrue(res.data.Value<JObject>("vmCallsStatus").ContainsKey("prop2"));
                sdkVoicemailFeatureMock.Verify(c => c.GetVoiceMessagingStatus(), Times.Once);
            }, TestUtility.ConvertObjectToTypeAgain(request, (r) => { r.requestId = reqId; }));

            // The second request reuses the same handler and mock to check that the status is
            // fetched afresh for each request and not cached.
            returnObj = new { newProp1 = "newValue1", newProp2 = "newValue2", newProp3 = "newValue3" };

            instance.HandleRequest((res) =>
            {
                verification(res);
                Assert.AreEqual(3, res.data.Value<JObject>("vmCallsStatus").Count);
                Assert.IsTrue(res.data.Value<JObject>("vmCallsStatus").ContainsKey("newProp1"));
                Assert.IsTrue(res.data.Value<JObject>("vmCallsStatus").ContainsKey("newProp2"));
                Assert.IsTrue(res.data.Value<JObject>("vmCallsStatus").ContainsKey("newProp3"));
                // Call counts accumulate on the mock across both requests, hence Exactly(2) here.
                sdkVoicemailFeatureMock.Verify(c => c.GetVoiceMessagingStatus(), Times.Exactly(2));
            }, TestUtility.ConvertObjectToTypeAgain(request, (r) => { r.requestId = reqId; }));

        }

    }
}

/*
 * Unit tests for GetVoicemailNumberHandler with a mocked voicemail feature: a null or empty number
 * must produce a 404 failure response, and a non-empty number a 200 success response whose message
 * ends with that number. Requests are JSON copies carrying a test-specific id that must come back
 * as responseId.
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
    public class GetVoicemailNumberHandler_Test
    {
        private static Mock<ISdkVoicemailFeature> sdkVoicemailFeatureMock;
        private static IRequestTypeHandler instance = null;
        private static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            sdkVoicemailFeatureMock = new Mock<ISdkVoicemailFeature>();
            instance = new GetVoicemailNumberHandler() { sdkVmFeature = sdkVoicemailFeatureMock.Object };
            request = new WebSocketRequest() { type = RequestTypes.GetVoicemailNumber, data = new { } };
        }


        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("no voicemail number from service")]
        public void NoVMNumber()
        {
            string number = null;
            // Returning through a lambda reads number on each call, so the later assignment of an
            // empty string takes effect without a new setup.
            sdkVoicemailFeatureMock.Setup(c => c.GetVoicemailNumber()).Returns(() => number);
            string reqId = "no-number-from-service";
            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("No voicemail number found.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.AreEqual(false, res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
                // This is the first request, so exactly one call has been made so far.
                sdkVoicemailFeatureMock.Verify(c => c.GetVoicemailNumber(), Times.Once);
            }, TestUtility.ConvertObjectToTypeAgain(request, (r) => { r.requestId = reqId; }));


            // An empty string must be handled like null, with the same 404 response and message.
            number = "";
            instance.HandleRequest((res) =>
            {
                verification(res);
                // The count includes the first request's call on the same mock.
                sdkVoicemailFeatureMock.Verify(c => c.GetVoicemailNumber(), Times.Exactly(2));
            }, TestUtility.ConvertObjectToTypeAgain(request, (r) => { r.requestId = reqId; }));

        }


        [TestMethod("voicemail number found and returned")]
        public void VMNumber()
        {
            // A fresh GUID string cannot match a fixed value by chance, so the message check shows
            // the mocked number is passed through.
            string vmNumber = Guid.NewGuid().ToString();

            // Unlike the lambda form, this returns the value captured when the setup is made.
            sdkVoicemailFeatureMock.Setup(c => c.GetVoicemailNumber()).Returns(vmNumber);
            string reqId = "req-get-vm";
            Action<WebSocketResponse> verification = (res) =>
            {
                // The success message is the fixed text followed by the number exactly as the
                // feature returned it.
                Assert.AreEqual("Voicemail number found : " + vmNumber, res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.AreEqual(true, res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
                sdkVoicemailFeatureMock.Verify(c => c.GetVoicemailNumber(), Times.Once);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain(request, (r) => { r.requestId = reqId; }));

        }
    }
}

/*
 * Unit tests for the handler that adds a remote-address digit to a call over the socket interface.
 * A fresh handler is wired to a mocked SDK call feature before each test, and a shared request
 * template is adapted per test through a lambda that sets the request id, call id and digit. Each
 * test passes a callback to HandleRequest and checks the JSON response fields it receives:
 * message, code, success and the echoed response id.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Avaya.ClientServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class AddRemoteAddressDigitHandler_Test
    {
        Mock<ISdkCallFeature> sdkCallFeatureMock;
        IRequestTypeHandler instance;
        WebSocketRequest request;

        /// <summary>
        /// Runs before every test method, so each test gets new mocks, a new handler and a new
        /// template and no setups carry over.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // The handler looks calls up through sdkCallHandling, so pointing it at the mock lets
            // each test decide what GetCallFromCallId returns.
            instance = new AddRemoteAddressDigitHandler()
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };
            // The type makes IsMatchingHandler accept the request; data starts empty and each test
            // fills in requestId and data fields.
            request = new WebSocketRequest()
            {
                type = RequestTypes.AddRemoteAddressDigit,
                data = new
                {

                }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Only the request type is set at this point, with empty data.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        /// <summary>
        /// No GetCallFromCallId setup exists here, so the loose Moq mock returns null for the
        /// lookup.
        /// </summary>
        [TestMethod("Call not found with ID")]
        public void CallNotFound()
        {
            string reqId = "not-found";

            System.Action<WebSocketResponse> verification = (WebSocketResponse res) =>
            {
                // The id in the message is the callId of 1 set on the request below.
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                // The handler echoes the request's requestId as responseId, which ties this
                // response to this request.
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((WebSocketResponse res) =>
            {
                verification.Invoke(res);

            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (WebSocketRequest r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.digit = 2;
            }));
        }

        [TestMethod("Call found but no DTMF allowed")]
        public void NoDTMF()
        {
            var callMock = new Mock<AppCall>();
            callMock.Object.SendDtmfCapability = new AppCapability()
            {
                Allowed = false
            };
            // It.IsAny<int> matches every call id, so callId 2 below is just a value that reaches
            // this mock.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns(callMock.Object);
            string reqId = "no-dtmf";

            System.Action<WebSocketResponse> verification = (WebSocketResponse res) =>
            {
                // Even with SendDtmfCapability.Allowed set to false, this test expects a 200
                // success response.
                Assert.AreEqual("Digit added.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((WebSocketResponse res) =>
            {
                verification.Invoke(res);

            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (WebSocketRequest r) =>
            {
                r.requestId = reqId;
                r.data.callId = 2;
                r.data.digit = 9;
            }));
        }

        [TestMethod("Call found, and try all digits")]
        public void AllWithDTMF()
        {
            var callMock = new Mock<AppCall>();
            callMock.Object.SendDtmfCapability = new AppCapability()
            {
                Allowed = true
            };
            // Same lookup as the previous test, now with the DTMF capability allowed.
            sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns(callMock.Object);

            // Digit and DtmfTone map (maintained manually via intelli-sense)
            var digitDict = new Dictionary<string, AddressDigit>()
            {
                {"1", AddressDigit.One},
                {"2", AddressDigit.Two},
                {"3", AddressDigit.Three},
                {"4", AddressDigit.Four},
                {"5", AddressDigit.Five},
                {"6", AddressDigit.Six},
                {"7", AddressDigit.Seven},
                {"8", AddressDigit.Eight},
                {"9", AddressDigit.Nine},
                {"0", AddressDigit.Zero},
                {"*", AddressDigit.Star},
                {"#", AddressDigit.Pound},
                {"+", AddressDigit.Plus},
                {"@", AddressDigit.Zero},
                {"99", AddressDigit.Zero},
            };

            var dtmfTone = new Dictionary<string, DtmfTone>()
            {
                {"1", DtmfTone.One},
                {"2", DtmfTone.Two},
                {"3", DtmfTone.Three},
                {"4", DtmfTone.Four},
                {"5", DtmfTone.Five},
                {"6", DtmfTone.Six},
                {"7", DtmfTone.Seven},
                {"8", DtmfTone.Eight},
                {"9", DtmfTone.Nine},
                {"0", DtmfTone.Zero},
                {"*", DtmfTone.Asterisk},
                {"#", DtmfTone.Hash},
            };

            // Only each entry's key is sent as the digit; the keys include "+", "@" and "99"
            // alongside the twelve keypad characters.
            foreach (KeyValuePair<string, AddressDigit> keyVal in digitDict)
            {
                // Declared inside the loop, so each verification closure captures its own id and
                // checks the response to its own request.
                string reqId = "with-dtmf-" + keyVal.Key;  // creating unique identifer for each request

                System.Action<WebSocketResponse> verification = (WebSocketResponse res) =>
                {
                    Assert.AreEqual("Digit added.", res.data.Value<string>("message"));
                    Assert.AreEqual(200, res.data.Value<int>("code"));
                    Assert.IsTrue(res.data.Value<bool>("success"));
                    Assert.AreEqual(reqId, res.responseId);
                };

                instance.HandleRequest((WebSocketResponse res) =>
                {
                    verification.Invoke(res);

                }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (WebSocketRequest r) =>
                {
                    r.requestId = reqId;
                    r.data.callId = 2;
                    // Unlike the other tests, the digit is sent here as a string such as "*" or
                    // "99", not as a number.
                    r.data.digit = keyVal.Key;
                }));
            }
            // Only the tone for "1" is verified, and Times.Once requires SendDtmf(DtmfTone.One) to
            // run exactly once across all fifteen requests.
            callMock.Verify(c => c.SendDtmf(DtmfTone.One), Times.Once());    // no tone for '+', '@' or '99'
        }
    }
}

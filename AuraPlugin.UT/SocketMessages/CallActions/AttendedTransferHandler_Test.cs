/*
 * Unit tests for the attended-transfer socket request handler, driving it through a mocked
 * call-feature service and checking the response for each outcome. Setup builds a handler wired to
 * the mock and a base request whose callId and toCallId are both 0. Each test stubs
 * GetCallFromCallId to map ids to calls, then passes the base request through
 * TestUtility.ConvertObjectToTypeAgain with a callback that sets the request id and the two call
 * ids. The handler is called with a response callback that runs that test's assertions.
 */
using AuraPlugin.Types.Interfaces;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using Newtonsoft.Json.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Avaya.ClientServices;
using AuraPlugin.Types.Cls.sdk_classes;
using System;
using AuraPlugin.UT.Helper;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class AttendedTransferHandler_Test
    {
        /// <summary>
        /// The handler gets calls only through this mock, so each test decides which ids resolve by
        /// setting up GetCallFromCallId.
        /// </summary>
        private Mock<ISdkCallFeature> sdkCallFeatureMock;
        /// <summary>
        /// Typed as the handler interface, so the tests use only IsMatchingHandler and
        /// HandleRequest.
        /// </summary>
        private IRequestTypeHandler instance;
        private WebSocketRequest request;
        /// <summary>
        /// Runs before every test method, so each test starts with a new mock, a new handler and a
        /// new base request.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
            this.sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // The handler reaches the call service through its sdkCallHandling member, which is
            // set to the mock here.
            this.instance = new AttendedTransferHandler() { sdkCallHandling = this.sdkCallFeatureMock.Object };
            // The type AttendedTransfer is what the matching test relies on; the ids of 0 are
            // replaced in each test.
            this.request = new WebSocketRequest()
            {
                type = RequestTypes.AttendedTransfer,
                data = new
                {
                    callId = 0,
                    toCallId = 0
                }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(this.instance.IsMatchingHandler(this.request));
        }

        [TestMethod("Call not found with ID")]
        public void CallNotFound()
        {
            // Id 0 resolves to null and any other id to an empty AppCall, so each request below
            // has exactly one unknown id.
            this.sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns<int>(callId =>
            {
                if (callId == 0)
                    return null;
                return new AppCall();
            });
            string reqId = "not-found";
            // Both requests must give the same reply: a 404 naming id 0, success false, and the
            // request id echoed as responseId.
            Action<WebSocketResponse> verification = (WebSocketResponse res) =>
            {
                Assert.AreEqual("No call found with id: 0", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            // Source call 1 is found but target 0 is not, so the missing target alone must trigger
            // the 404.
            this.instance.HandleRequest((WebSocketResponse res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 0;
            }));
            // Here the source call 0 is the missing one and target 1 is found.
            this.instance.HandleRequest((WebSocketResponse res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 0;
                r.data.toCallId = 1;
            }));
        }

        [TestMethod("Call found but not allowed")]
        public void NotAllowed()
        {
            string reqId = "request-number";
            // Id 1 is a call whose transfer capability is denied with PendingResponse, id 2 is a
            // plain call, and any other id is unknown.
            this.sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns<int>(callId =>
            {
                if (callId == 1)
                {
                    var c = new AppCapability()
                    {
                        Allowed = false,
                        DenialReason = CapabilityDenialReason.PendingResponse
                    };
                    return new AppCall()
                    {
                        TransferCapability = c
                    };
                }
                else if (callId == 2)
                {
                    return new AppCall();
                }
                return null;
            });
            Action<WebSocketResponse> verification = (WebSocketResponse res) =>
            {
                // The denial reason's enum name goes into the message, giving "Transfer is not
                // allowed: PendingResponse." with code 403.
                Assert.AreEqual($"Transfer is not allowed: {nameof(CapabilityDenialReason.PendingResponse)}.", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            this.instance.HandleRequest((WebSocketResponse res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));
        }

        [TestMethod("Allowed but failed")]
        public void ButFailed()
        {
            string reqId = "allowed-and-failed";
            // AppCall is mocked so that the Transfer call can be intercepted and its completion
            // callback called at once, with no real SDK.
            var callMock = new Mock<AppCall>();
            callMock
                .Setup(c => c.Transfer(It.IsAny<AppCall>(), It.IsAny<Action<TransferStatus, CallFailureException>>()))
                .Callback<AppCall, Action<TransferStatus, CallFailureException>>((call, callback) =>
                {
                    Mock<CallFailureException> failMock = new Mock<CallFailureException>();
                    failMock.Setup(c => c.Message).Returns("mocked exception");
                    // Reports a Successful status together with an exception whose Message is
                    // "mocked exception", so the response must come from the error and not from
                    // the status.
                    callback?.Invoke(TransferStatus.Successful, failMock.Object);
                });
            var toCall = new AppCall();
            this.sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns<int>(callId =>
            {
                if (callId == 1)
                {
                    var c = new AppCapability()
                    {
                        Allowed = true
                    };
                    // The allowed capability is put on the mocked call each time id 1 is looked
                    // up, so the transfer passes the capability check.
                    callMock.Object.TransferCapability = c;
                    return callMock.Object;
                }
                else if (callId == 2)
                {
                    return toCall;
                }
                return null;
            });
            Action<WebSocketResponse> verification = (WebSocketResponse res) =>
            {
                // Expected message is "Transfer status: Successful statusValue: Successful, error:
                // mocked exception" with code 0; this case checks the key "status", not "success",
                // and expects false.
                Assert.AreEqual("Transfer status: " + TransferStatus.Successful + " statusValue: Successful, error: mocked exception", res.data.Value<string>("message"));
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("status"));
                Assert.AreEqual(reqId, res.responseId);
            };
            this.instance.HandleRequest((WebSocketResponse res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));
        }

        [TestMethod("Allowed and succeeded")]
        public void Success()
        {
            string reqId = "allowed-and-succeeded";
            var callMock = new Mock<AppCall>();
            callMock
                .Setup(c => c.Transfer(It.IsAny<AppCall>(), It.IsAny<Action<TransferStatus, CallFailureException>>()))
                .Callback<AppCall, Action<TransferStatus, CallFailureException>>((call, callback) =>
                {
                    // A null exception with a Successful status is the success path.
                    callback?.Invoke(TransferStatus.Successful, null);
                });
            var toCall = new AppCall();
            this.sdkCallFeatureMock.Setup(c => c.GetCallFromCallId(It.IsAny<int>())).Returns<int>(callId =>
            {
                if (callId == 1)
                {
                    var c = new AppCapability()
                    {
                        Allowed = true
                    };
                    callMock.Object.TransferCapability = c;
                    return callMock.Object;
                }
                else if (callId == 2)
                {
                    return toCall;
                }
                return null;
            });
            Action<WebSocketResponse> verification = (WebSocketResponse res) =>
            {
                // Without an error the message has no error suffix, the code is 200 and status is
                // true.
                Assert.AreEqual("Transfer status: " + TransferStatus.Successful + " statusValue: Successful", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("status"));
                Assert.AreEqual(reqId, res.responseId);
            };
            this.instance.HandleRequest((WebSocketResponse res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(this.request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toCallId = 2;
            }));
        }
    }
}

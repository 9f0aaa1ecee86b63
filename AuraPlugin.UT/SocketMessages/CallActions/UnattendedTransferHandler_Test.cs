/*
 * Unit tests for the unattended-transfer socket handler, run against a mocked call feature instead
 * of a live call stack. Each test makes the mock's GetCallFromCallId return null, a call whose
 * transfer is denied, or a call whose Transfer invokes its callback at once. The test then passes
 * a copy of the base request, carrying its own requestId, to HandleRequest. Assertions run inside
 * the response callback and check the message, code, flag and echoed responseId for each outcome.
 */
using System;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Avaya.ClientServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;

namespace AuraPlugin.UT.SocketMessages.CallActions {
    [TestClass]
    public class UnattendedTransferHandler_Test {
        /// <summary>
        /// Stands in for the call lookup the handler uses; each test configures GetCallFromCallId
        /// on it.
        /// </summary>
        private Mock<ISdkCallFeature> sdkCallFeatureMock;
        private IRequestTypeHandler instance;
        private WebSocketRequest request;

        [TestInitialize]
        public void Setup() {
            this.sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // The handler's sdkCallHandling property is assigned directly, so every call lookup it
            // makes goes to the mock.
            this.instance = new UnattendedTransferHandler {
                sdkCallHandling = this.sdkCallFeatureMock.Object
            };
            // The shared base request; tests build modified copies of it through TestUtility
            // rather than changing this instance.
            this.request = new WebSocketRequest {
                type = RequestTypes.UnattendedTransfer,
                data = new {
                    callId = 1,
                    toNumber = "1234567890"
                }
            };
        }


        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType() {
            // Only the request type is checked here, so the callId and toNumber in the data play
            // no part.
            Assert.IsTrue(this.instance.IsMatchingHandler(this.request));
        }

        [TestMethod("Call not found with ID")]
        public void CallNotFound() {
            // Null is returned for any id, so the lookup for callId 1 fails and the handler must
            // take its not-found path.
            this.sdkCallFeatureMock
                .Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                .Returns((AppCall)null);
            var reqId = "not-found";

            Action<WebSocketResponse> verification = res => {
                // The expected text ends with the id from the request data, here 1.
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                // The handler is expected to echo the incoming requestId as the response's
                // responseId.
                Assert.AreEqual(reqId, res.responseId);
            };

            this.instance.HandleRequest(res => {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain(this.request, r => {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toNumber = "1234567890";
            }));
        }

        [TestMethod("Call found but not allowed")]
        public void NotAllowed() {
            var reqId = "request-number";
            this.sdkCallFeatureMock
                .Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                .Returns((int callId) => {
                    // Only id 1 resolves to a call and any other id gets null, so reaching the 403
                    // response also shows that the handler looked up the callId from the request
                    // data.
                    if (callId == 1) {
                        var c = new AppCapability {
                            Allowed = false,
                            DenialReason = CapabilityDenialReason.All
                        };
                        return new AppCall {
                            TransferCapability = c
                        };
                    }
                    else {
                        return null;
                    }
                });
            Action<WebSocketResponse> verification = res => {
                // The expected message names the DenialReason value, here All, followed by a
                // period.
                Assert.AreEqual("Transfer is not allowed: All.",
                    res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            this.instance.HandleRequest(res => {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain(this.request, r => {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toNumber = "1234567890";
            }));
        }

        [TestMethod("Allowed but failed")]
        public void ButFailed() {
            var reqId = "allowed-and-failed";
            // The mock is created outside the lookup lambda so its Transfer setup and capability
            // are attached when the handler fetches the call.
            var callMock = new Mock<AppCall>();

            this.sdkCallFeatureMock
                .Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                .Returns((int callId) => {
                    if (callId == 1) {
                        var c = new AppCapability {
                            Allowed = true
                        };

                        callMock.Object.TransferCapability = c;

                        // Transfer is mocked to run the handler's callback synchronously, so the
                        // response is produced before HandleRequest returns.
                        callMock
                            .Setup(co => co.Transfer(It.IsAny<string>(),
                                It.IsAny<Action<TransferStatus, CallFailureException>>()))
                            .Callback((string toNumber,
                                Action<TransferStatus, CallFailureException> callback) => {
                                var mockCallFailureException = new Mock<CallFailureException>();
                                mockCallFailureException
                                    .Setup(ex => ex.Message)
                                    .Returns("mocked exception");
                                // Reports a Failed status together with an exception whose Message
                                // is the fixed text checked below.
                                callback?.Invoke(TransferStatus.Failed, mockCallFailureException.Object);
                            });
                        return callMock.Object;
                    }

                    return null;
                });

            Action<WebSocketResponse> verification = res => {
                // The expected text holds the status twice, then ", error: " and the exception's
                // Message.
                Assert.AreEqual("Transfer status: Failed statusValue: Failed, error: mocked exception", res.data.Value<string>("message"));
                // A failure with an exception is expected to give code 0 and a false "status"
                // flag; note this test reads "status", while the earlier ones read "success".
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("status"));
                Assert.AreEqual(reqId, res.responseId);
            };
            this.instance.HandleRequest(res => {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain(this.request, r => {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toNumber = "1234567890";
            }));
        }

        [TestMethod("Allowed and succeeded")]
        public void Success() {
            var reqId = "allowed-and-succeeded";
            var callMock = new Mock<AppCall>();
            this.sdkCallFeatureMock
                .Setup(c => c.GetCallFromCallId(It.IsAny<int>()))
                .Returns((int callId) => {
                    if (callId == 1) {
                        var c = new AppCapability {
                            Allowed = true
                        };

                        callMock.Object.TransferCapability = c;

                        callMock
                            .Setup(co => co.Transfer(It.IsAny<string>(),
                                It.IsAny<Action<TransferStatus, CallFailureException>>()))
                            .Callback((string toNumber,
                                Action<TransferStatus, CallFailureException> callback) => {
                                // Same Failed status as the previous test, but with no exception
                                // passed.
                                callback?.Invoke(TransferStatus.Failed, null);
                            });
                        return callMock.Object;
                    }

                    return null;
                });

            Action<WebSocketResponse> verification = res => {
                // With a null exception the expected message has no error part.
                Assert.AreEqual("Transfer status: Failed statusValue: Failed", res.data.Value<string>("message"));
                // This test expects code 200 and a true status even though the status passed in is
                // Failed, so here the result follows from the exception being null.
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("status"));
                Assert.AreEqual(reqId, res.responseId);
            };
            this.instance.HandleRequest(res => {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain(this.request, r => {
                r.requestId = reqId;
                r.data.callId = 1;
                r.data.toNumber = "1234567890";
            }));
        }
    }
}

/*
 * Tests the handler for deny-call requests through its IRequestTypeHandler interface, with the SDK
 * call feature replaced by a Moq mock. Setup builds a fresh handler and a base DenyCall request
 * with callId 1 before every test. Each test makes GetCallFromCallId return either no call, a call
 * whose denial is not allowed, or an allowed call whose Deny mock answers its callback with or
 * without an exception. Each request is the base request passed through
 * TestUtility.ConvertObjectToTypeAgain with requestId, callId and sometimes reason set. The
 * assertions live inside the response callback given to HandleRequest, so they run only when the
 * handler invokes that callback.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.UT.Helper;
using AuraPlugin.Types.Cls;
using Avaya.ClientServices;
using System.Runtime.ExceptionServices;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class DenyCallHandler_Test
    {
        /// <summary>
        /// Recreated in Setup before every test, so setups made by one test do not carry over to
        /// the next.
        /// </summary>
        private Mock<ISdkCallFeature> sdkCallFeatureMock;

        /// <summary>
        /// Held as the interface type, so the tests exercise only IsMatchingHandler and
        /// HandleRequest; the mocked feature is injected through the public sdkCallHandling member.
        /// </summary>
        private IRequestTypeHandler instance;
        /// <summary>
        /// Base request that each test turns into an adjusted copy before handing it to the
        /// handler.
        /// </summary>
        private WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();

            instance = new DenyCallHandler
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };
            // The DenyCall type is what IsMatchingHandler is expected to accept; callId 1 is the
            // id that the not-found message later echoes.
            request = new WebSocketRequest()
            {
                type = RequestTypes.DenyCall,
                data = new
                {
                    callId = 1
                }
            };
        }

        #region isMatchingMethod

        /// <summary>
        /// Passes the unmodified base request, so a match depends only on its DenyCall type.
        /// </summary>
        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // act
            var result = instance.IsMatchingHandler(request);
            // assert

            Assert.IsTrue(result);

        }

        #endregion


        #region HandleRequest Insufficient data exists
        /*
         * what if I fail to find the relevant call?
         */
        [TestMethod("Call not find with ID")]
        public void CallNotFound()
        {
            // arrange
            sdkCallFeatureMock.Setup(s => s.GetCallFromCallId(It.IsAny<int>()))
                .Returns((AppCall)null);

            // Set as the request's requestId and expected back as the response's responseId.
            string reqId = "not-found";

            // prepare verification method
            Action<WebSocketResponse> verification = (res) =>
            {
                // The id in the message is the callId 1 from the request, because the mock returns
                // null for any id.
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            // act
            instance.HandleRequest(
                // response
                (res) => verification(res),
                // request
                TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
                {
                    // Whatever the lambda assigns is the request the handler sees, so requestId
                    // and callId here decide what the response must echo.
                    r.requestId = reqId;
                    r.data.callId = 1;
                })
            );
        }
        #endregion

        #region Call found but deny not allowed
        /// <summary>
        /// The lookup returns a call whose DenialCapability has Allowed false and reason
        /// NotLicensed; the handler should refuse with code 403 and name that reason in the
        /// message.
        /// </summary>
        [TestMethod("Call found but not allowed")]
        public void NotAllowed()
        {
            // arrange
            string reqId = "request-number";

            // prepare the mocked object under test
            sdkCallFeatureMock.Setup(s => s.GetCallFromCallId(It.IsAny<int>()))
                .Returns((int callId) =>
                {
                    // any call found is not allowed
                    return new AppCall
                    {
                        DenialCapability = new AppCapability
                        {
                            Allowed = false,
                            DenialReason = CapabilityDenialReason.NotLicensed
                        }
                    };
                });

            // prepare verification method
            Action<WebSocketResponse> verification = (res) =>
            {
                // call exists but was not permissible
                Assert.AreEqual("Deny is not allowed: NotLicensed", ((dynamic)res.data).message.Value);
                // The payload is read through dynamic member access, and .Value unwraps the JSON
                // token to a plain value before the comparison.
                Assert.AreEqual(403, ((dynamic)res.data).code.Value);
                Assert.IsFalse(((dynamic)res.data).success.Value);
                Assert.AreEqual(reqId, res.responseId);
            };

            // act
            instance.HandleRequest(
                // response
                (res) => verification(res),
                // request
                TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
                {
                    r.requestId = reqId;
                    r.data.callId = 1;
                })
            );
        }
        #endregion

        #region Deny allowed but failed
        /// <summary>
        /// The capability is allowed, but every Deny call reports a failure; the repeated requests
        /// check which DenialReason each numeric reason maps to: none gives Busy, 0 Forbidden, 1
        /// TemporarilyUnavailable, 2 Busy, 3 Declined and 99 Busy.
        /// </summary>
        [TestMethod("Allowed but failed")]
        public void ButFailed()
        {
            // prepare request
            string reqId = "allowed-and-failed";

            // prepare the mocked object under test

            var callMock = new Mock<AppCall>();
            // Assigned on the mocked object itself, so the handler's capability check sees Allowed
            // true.
            callMock.Object.DenialCapability = new AppCapability { Allowed = true };

            sdkCallFeatureMock.Setup(s => s.GetCallFromCallId(It.IsAny<int>()))
                .Returns((int callId) =>
                {
                    // The Deny setup is registered again on every lookup; its callback receives
                    // the DenialReason the handler chose, which is how the test observes the
                    // mapping.
                    callMock.Setup(s => s.Deny(It.IsAny<DenialReason>(), It.IsAny<Action<CallFailureException>>()))
                        .Callback((DenialReason reason, Action<CallFailureException> callback) =>
                        {
                            // prepare a mocked exception
                            var exceptionMock = new Mock<CallFailureException>();
                            // The message carries the reason name, so a wrong mapping appears as a
                            // mismatched message in the verification.
                            exceptionMock.Setup(e => e.Message)
                                .Returns("mocked exception while denying with " + reason.ToString());

                            // inform client about failure
                            if (null != callback)
                            {
                                // Passing a non-null exception simulates the SDK reporting that
                                // the denial failed.
                                callback.Invoke(exceptionMock.Object);
                            }
                        });
                    // The same call object is returned for every lookup, whatever callId is asked
                    // for.
                    return callMock.Object;
                });

            // define what the denial should mean to the test verification
            Action<WebSocketResponse, DenialReason> verification = (res, reason) =>
            {
                // The expected text is rebuilt from the reason bound in each response lambda, so
                // each request checks its own mapping.
                Assert.AreEqual("mocked exception while denying with " + reason.ToString(), ((dynamic)res.data).message.Value);
                // A failed denial is expected to report code 0, not an HTTP-style status.
                Assert.AreEqual(0, ((dynamic)res.data).code.Value);
                Assert.IsFalse(((dynamic)res.data).success.Value);
                Assert.AreEqual(reqId, res.responseId);
            };

            // act
            instance.HandleRequest(
              // response
              (res) => verification(res, DenialReason.Busy),
              // request
              TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
              {
                  r.requestId = reqId;
                  r.data.callId = 1;
              })
            );
            // deny all known implemented reasons
            instance.HandleRequest(
              // response
              (res) => verification(res, DenialReason.Forbidden),
              // request
              TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
              {
                  r.requestId = reqId;
                  r.data.callId = 1;
                  // Reason 0 is expected to map to Forbidden.
                  r.data.reason = 0;
              })
            );
            instance.HandleRequest(
              // response
              (res) => verification(res, DenialReason.TemporarilyUnavailable),
              // request
              TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
              {
                  r.requestId = reqId;
                  r.data.callId = 1;
                  // Reason 1 is expected to map to TemporarilyUnavailable.
                  r.data.reason = 1;
              })
            );
            instance.HandleRequest(
              // response
              (res) => verification(res, DenialReason.Busy),
              // request
              TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
              {
                  r.requestId = reqId;
                  r.data.callId = 1;
                  // Reason 2 maps to Busy, the same value as when no reason is given.
                  r.data.reason = 2;
              })
            );
            instance.HandleRequest(
              // response
              (res) => verification(res, DenialReason.Declined),
              // request
              TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
              {
                  r.requestId = reqId;
                  r.data.callId = 1;
                  // Reason 3 is expected to map to Declined.
                  r.data.reason = 3;
              })
            );
            instance.HandleRequest(
              // response
              (res) => verification(res, DenialReason.Busy),
              // request -- an unknown reason
              TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
              {
                  r.requestId = reqId;
                  r.data.callId = 1;
                  // 99 matches no known reason and is expected to fall back to Busy.
                  r.data.reason = 99;
              })
            );
        }
        #endregion

        #region Found and denied
        /// <summary>
        /// Allowed call whose Deny callback gets null, which the handler should treat as success
        /// with code 200.
        /// </summary>
        [TestMethod("Found and Denied")]
        public void FoundAndDenied()
        {
            // arrange
            string reqId = "found-and-denied";

            // prepare the mocked object under test

            var callMock = new Mock<AppCall>();
            callMock.Object.DenialCapability = new AppCapability { Allowed = true };

            sdkCallFeatureMock.Setup(s => s.GetCallFromCallId(It.IsAny<int>()))
                .Returns((int callId) =>
                {
                    callMock.Setup(s => s.Deny(It.IsAny<DenialReason>(), It.IsAny<Action<CallFailureException>>()))
                        .Callback((DenialReason reason, Action<CallFailureException> callback) =>
                        {
                            // callback and do not send an exception
                            if (null != callback)
                            {
                                // A null exception is the success signal; any exception here would
                                // turn the response into a failure.
                                callback.Invoke(null);
                            }
                        });
                    return callMock.Object;
                });

            // define what the denial should mean to the test verification
            Action<WebSocketResponse, DenialReason> verification = (res, reason) =>
            {
                // No reason is set in this request, so the message is expected to quote Busy, for
                // example "Call denied as 'Busy'.".
                Assert.AreEqual($"Call denied as '{reason}'.", ((dynamic)res.data).message.Value);
                Assert.AreEqual(200, ((dynamic)res.data).code.Value);
                Assert.IsTrue(((dynamic)res.data).success.Value);
                Assert.AreEqual(reqId, res.responseId);
            };

            // act
            instance.HandleRequest(
               // response
               (res) => verification(res, DenialReason.Busy),
               // request
               TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
               {
                   r.requestId = reqId;
                   r.data.callId = 1;
               })
            );
        }
        #endregion
    }
}

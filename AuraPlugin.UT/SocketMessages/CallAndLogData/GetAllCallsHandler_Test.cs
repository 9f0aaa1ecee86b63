/*
 * Unit tests for GetAllCallsHandler, which answers a GetAllCalls WebSocket request with the calls
 * held by the SDK call service. A mocked ISdkCallServices is injected once. Each test stubs
 * GetCallService again before calling HandleRequest, and the reply callback runs the checks. The
 * three cases are no service, a service whose Calls is null or empty (both give 404 "No call
 * found."), and a service with calls (200 "All Calls." with one data entry per call). Every reply
 * must echo the request id as responseId.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using Avaya.ClientServices;
using AuraPlugin.Types.Cls.sdk_classes;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class GetAllCallsHandler_Test
    {
        /// <summary>
        /// Created once and shared by all tests. Moq applies the latest Setup, so each test's own
        /// Setup of GetCallService decides what the handler sees.
        /// </summary>
        static Mock<ISdkCallServices> sdkCallServicesMock;

        static IRequestTypeHandler instance;

        static WebSocketRequest request;

        /// <summary>
        /// ClassInitialize runs once before any test in the class, so the handler and the template
        /// request are shared rather than rebuilt for each test.
        /// </summary>
        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallServicesMock = new Mock<ISdkCallServices>();

            // The mock is injected through the handler's settable sdkCallService member.
            instance = new GetAllCallsHandler
            {
                sdkCallService = sdkCallServicesMock.Object
            };

            // Template request with empty data. Each test passes it through
            // TestUtility.ConvertObjectToTypeAgain with a lambda that sets requestId, and the
            // reply must carry that id back.
            request = new WebSocketRequest
            {
                type = RequestTypes.GetAllCalls,
                data = new { }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call Feature Service not found")]
        public void ServiceNotFound()
        {
            var reqId = "12345";

            // Covers the case where no call service is available. The expected reply is the same
            // 404 "No call found." used when the call list is null or empty.
            sdkCallServicesMock.Setup(c => c.GetCallService())
                .Returns<AppCallFeatureService>(null);

            Action<WebSocketResponse> verification = res =>
            {
                // Assert response values
                Assert.AreEqual(
                    expected: "No call found.",
                    actual: res.data.Value<string>("message")
                );

                Assert.AreEqual(
                    expected: 404,
                    actual: res.data.Value<int>("code")
                );

                Assert.IsFalse(condition: res.data.Value<bool>("success"));

                // Assert out request id
                Assert.AreEqual(
                    expected: reqId,
                    actual: res.responseId
                );
            };

            instance.HandleRequest(
                reply: res => verification(res),
                request: TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r => r.requestId = reqId)
            );
        }


        [TestMethod("Service found, but no call")]
        public void NoCall()
        {
            var reqId = "no-calls";

            // Null Calls is the first of two "no calls" cases checked against one shared
            // verification.
            ReadOnlyCollection<AppCall> calls = null;
            // Create service object
            Mock<AppCallService> callServiceMock = new Mock<AppCallService>();
            // Calls is set directly on the mock's object, so the handler gets a service whose call
            // list is null.
            callServiceMock.Object.Calls = calls;

            sdkCallServicesMock.Setup(c => c.GetCallService())
                .Returns(callServiceMock.Object);

            Action<WebSocketResponse> verification = res =>
            {
                // Assert response values
                Assert.AreEqual(
                    expected: "No call found.",
                    actual: res.data.Value<string>("message")
                );

                Assert.AreEqual(
                    expected: 404,
                    actual: res.data.Value<int>("code")
                );

                Assert.IsFalse(condition: res.data.Value<bool>("success"));

                // Assert out request id
                Assert.AreEqual(
                    expected: reqId,
                    actual: res.responseId
                );
            };

            instance.HandleRequest(
                reply: res => verification(res),
                request: TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r => r.requestId = reqId)
            );

            // when call Count = 0
            callServiceMock.Object.Calls = new List<AppCall>().AsReadOnly();
            // Second run, with Calls as an empty read-only list. A count of zero must give the
            // same 404 reply as null.
            instance.HandleRequest(
                reply: res => verification(res),
                request: TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r => r.requestId = reqId)
            );
        }

        [TestMethod("Found and returned")]
        public void CallReturned()
        {
            var reqId = "found-returned";

            // Create service object
            Mock<AppCallService> callServiceMock = new Mock<AppCallService>();
            // Two default AppCall objects are enough, because only the length of the returned
            // array is checked, not its contents.
            callServiceMock.Object.Calls = (new List<AppCall>
                {
                    new AppCall(), new AppCall()
                }).AsReadOnly();

            sdkCallServicesMock.Setup(c => c.GetCallService())
                .Returns(callServiceMock.Object);

            Action<WebSocketResponse> verification = res =>
            {
                // Assert response values
                Assert.AreEqual(
                    expected: "All Calls.",
                    actual: res.data.Value<string>("message")
                );

                Assert.AreEqual(
                    expected: 200,
                    actual: res.data.Value<int>("code")
                );

                Assert.IsTrue(condition: res.data.Value<bool>("success"));
                // data must be a JSON array with one element per call, which is 2 here.
                Assert.AreEqual(
                    expected: 2,
                    actual: res.data.Value<JArray>("data").Count
                );

                // Assert out request id
                Assert.AreEqual(
                    expected: reqId,
                    actual: res.responseId
                );
            };

            instance.HandleRequest(
                reply: res => verification(res),
                request: TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r => r.requestId = reqId)
            );
        }
    }
}

/*
 * Unit tests for GetCallLogsHandler, which answers a GetCallLogs request from the SDK call log
 * service. A shared mocked ISdkCallServices is injected once per class. Each test stubs
 * GetCallLogService before calling HandleRequest, whose reply callback runs the assertions. A null
 * service gives 404 "Call log service is not available.". A present service succeeds with 200 "All
 * Call Logs." and returns its logs in a callLogs array, even when it holds none. Every reply
 * echoes the request id.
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
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using Avaya.ClientServices;
using AuraPlugin.Types.Cls.sdk_classes;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class GetCallLogsHandler_Test
    {
        /// <summary>
        /// Shared by all tests. The latest Setup of GetCallLogService in each test decides what the
        /// handler receives.
        /// </summary>
        static Mock<ISdkCallServices> sdkCallServicesMock;

        static IRequestTypeHandler instance;

        static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallServicesMock = new Mock<ISdkCallServices>();

            // The mock is injected through the handler's settable sdkCallService member, the same
            // injection used for the all-calls handler.
            instance = new GetCallLogsHandler
            {
                sdkCallService = sdkCallServicesMock.Object
            };

            // Template request. Each test sets its own requestId through
            // TestUtility.ConvertObjectToTypeAgain and expects that id back as responseId.
            request = new WebSocketRequest
            {
                type = RequestTypes.GetCallLogs,
                data = new { }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Call Log Service not found")]
        public void ServiceNotFound()
        {
            var reqId = "12345";

            // Casting null to AppCallLogService types the argument as the return type, so
            // Returns(value) is chosen and the stub returns no service.
            sdkCallServicesMock.Setup(c => c.GetCallLogService())
                .Returns((AppCallLogService)null);

            Action<WebSocketResponse> verification = res =>
            {
                // Assert response values
                Assert.AreEqual(
                    expected: "Call log service is not available.",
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

        [TestMethod("Service found, and returning 0 logs")]
        public void FoundAndReturnZero()
        {
            var reqId = "call-logs-request";

            // Create service object
            Mock<AppCallLogService> callLogServiceMock = new Mock<AppCallLogService>();
            // The log list is an empty read-only list, not null, so this case tests a present
            // service that holds zero logs.
            callLogServiceMock.Object.CallLogs = new List<AppCallLogItem>().AsReadOnly();

            sdkCallServicesMock.Setup(c => c.GetCallLogService())
                .Returns(callLogServiceMock.Object);

            Action<WebSocketResponse> verification = res =>
            {
                // Assert response values
                Assert.AreEqual(
                    expected: "All Call Logs.",
                    actual: res.data.Value<string>("message")
                );

                Assert.AreEqual(
                    expected: 200,
                    actual: res.data.Value<int>("code")
                );

                Assert.IsTrue(condition: res.data.Value<bool>("success"));
                // Zero logs still count as success with an empty callLogs array, whereas
                // GetAllCallsHandler answers zero calls with 404.
                Assert.AreEqual(
                    expected: 0,
                    actual: res.data.Value<JArray>("callLogs").Count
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

        [TestMethod("Service found, and returning 3 logs")]
        public void FoundAndReturnThree()
        {
            // This test reuses the request id of the zero-log test. Each test checks only the
            // reply from its own HandleRequest call.
            var reqId = "call-logs-request";

            // Create service object
            List<AppCallLogItem> logs = new List<AppCallLogItem>
            {
                new AppCallLogItem(), new AppCallLogItem(), new AppCallLogItem()
            };

            // Each default log gets empty read-only CallEvents and RemoteParticipants, matching
            // how the update-handler tests build their items.
            logs.ForEach(l => { 
                l.CallEvents = new List<AppCallLogItem> { }.AsReadOnly();
                l.RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly();
            });

            Mock<AppCallLogService> callLogServiceMock = new Mock<AppCallLogService>();
            // The mocked service exposes the three logs through CallLogs, the same property set in
            // the zero-log test.
            callLogServiceMock.Object.CallLogs = logs.AsReadOnly();

            sdkCallServicesMock.Setup(c => c.GetCallLogService())
                .Returns(callLogServiceMock.Object);

            Action<WebSocketResponse> verification = res =>
            {
                // Assert response values
                Assert.AreEqual(
                    expected: "All Call Logs.",
                    actual: res.data.Value<string>("message")
                );

                Assert.AreEqual(
                    expected: 200,
                    actual: res.data.Value<int>("code")
                );

                Assert.IsTrue(condition: res.data.Value<bool>("success"));
                // Three input logs must map to three callLogs entries. Their field contents are
                // not checked here.
                Assert.AreEqual(
                    expected: 3,
                    actual: res.data.Value<JArray>("callLogs").Count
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

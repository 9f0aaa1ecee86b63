/*
 * Unit tests for DeleteAllCallLogsHandler, run against a mocked ISdkCallServices. Every test
 * except the type check first stubs GetCallLogService to give a missing service, a denied
 * capability, or a service mock whose RemoveAllCallLogItems reports a status. It then calls
 * HandleRequest with a per-test requestId and checks the response's message, code, success flag
 * and responseId. The handler, the services mock and the base request are static, so they are
 * shared by all tests. Each test therefore replaces the GetCallLogService stub before calling the
 * handler.
 */
using System;
using System.Collections.Generic;
using Avaya.ClientServices;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using AuraPlugin.UT.Helper;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class DeleteAllCallLogsHandler_Test
    {
        /// <summary>
        /// Shared by every test. Each test calls Setup on GetCallLogService again, and the newest
        /// setup is the one the handler sees during that test.
        /// </summary>
        private static Mock<ISdkCallServices> sdkCallServicesMock;
        /// <summary>
        /// The handler under test is built once, with the mocked services injected through its
        /// sdkCallServices member.
        /// </summary>
        private static IRequestTypeHandler instance;
        /// <summary>
        /// The base request uses type DeleteAllCallLogs and an empty anonymous data object; each
        /// test derives its own request from it.
        /// </summary>
        private static WebSocketRequest request;

        /// <summary>
        /// MSTest runs ClassInitialize once before the first test, so these static fields exist
        /// before any test method uses them.
        /// </summary>
        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallServicesMock = new Mock<ISdkCallServices>();
            instance = new DeleteAllCallLogsHandler { sdkCallServices = sdkCallServicesMock.Object };
            request = new WebSocketRequest { type = RequestTypes.DeleteAllCallLogs, data = new { } };
        }

        [TestMethod ("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // The type check only needs the request's type, which is DeleteAllCallLogs.
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }
        
        [TestMethod ("Call Log Feature Service not found")]
        public void ServiceNotFound()
        {
            var reqId = "12345";
            // Returning null drives the not-found branch. The cast to AppCallLogService makes Moq
            // pick its value overload of Returns, because a bare null would be ambiguous.
            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns((AppCallLogService)null);

            // These assertions run inside the response callback, so they execute only when the
            // handler invokes it.
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("Call log service is not available.", res.data.Value <string>("message"));
                Assert.AreEqual(404, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            
            // The request comes from TestUtility.ConvertObjectToTypeAgain applied to the shared
            // request, with the lambda setting requestId so the check on responseId has a known
            // value to compare.
            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req => { req.requestId = reqId; }));
        }
        
        [TestMethod ("Service found, but no permission")]
        public void NoPermission()
        {
            var reqId = "no-permission";

            // A plain service object whose remove capability is denied. The expected message ends
            // with the denial reason's name, InsufficientPermission, and the expected code is 403.
            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns(new AppCallLogService
            {
                RemoveCallLogsCapability = new AppCapability
                {
                    Allowed = false,
                    DenialReason = CapabilityDenialReason.InsufficientPermission
                }
            });
            
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("Delete call log is not allowed: InsufficientPermission.", res.data.Value <string>("message"));
                Assert.AreEqual(403, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            
            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req => { req.requestId = reqId; }));
        }
        
        [TestMethod ("have permission, user cancel delete")]
        public void UserCancelDelete()
        {
            var reqId = "all-user-cancel-delete";
            
            // A Moq class mock, so RemoveAllCallLogItems can be intercepted. The capability and
            // CallLogs are assigned straight onto the mock object.
            var service = new Mock<AppCallLogService>();
            service.Object.RemoveCallLogsCapability = new AppCapability { Allowed = true, DenialReason = CapabilityDenialReason.Unset };
            service.Object.CallLogs = new List<AppCallLogItem>().AsReadOnly();
            
            
            // The stub calls the completion callback synchronously with UserCanceled, so the
            // response is sent before HandleRequest returns.
            service.Setup(x => x.RemoveAllCallLogItems(It.IsAny <Action < AppCallLogOperationStatusArgs >> ()))
                .Callback((Action < AppCallLogOperationStatusArgs > callback) =>
                {
                    if (callback != null)
                    {
                        callback(new AppCallLogOperationStatusArgs
                        {
                            OperationStatus = CallLogOperationStatus.UserCanceled
                        });
                    }
                });

            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns(service.Object);
            
            
            // For UserCanceled the expected response carries the success message and code 200,
            // while success is false.
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("All call logs deleted successfully.", res.data.Value <string>("message"));
                Assert.AreEqual(200, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req => { req.requestId = reqId; }));
        }
        [TestMethod ("delete failed")]
        public void DeleteFailed()
        {
            var reqId = "delete-failed";

            // Same service setup as the cancel test; only the status passed to the callback
            // differs.
            var service = new Mock<AppCallLogService>();
            service.Object.RemoveCallLogsCapability = new AppCapability { Allowed = true, DenialReason = CapabilityDenialReason.Unset };
            service.Object.CallLogs = new List<AppCallLogItem>().AsReadOnly();

            // Reports Failure through the callback, again synchronously.
            service.Setup(x => x.RemoveAllCallLogItems(It.IsAny<Action<AppCallLogOperationStatusArgs>>()))
                .Callback((Action<AppCallLogOperationStatusArgs> callback) =>
                {
                    if (callback != null)
                    {
                        callback(new AppCallLogOperationStatusArgs
                        {
                            OperationStatus = CallLogOperationStatus.Failure
                        });
                    }
                });

            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns(service.Object);
            
            // For Failure the expected code is 0, with the generic error message and success
            // false.
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("Something went wrong, couldn't delete all call logs.", res.data.Value <string>("message"));
                Assert.AreEqual(0, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req => { req.requestId = reqId; }));
        }
    }
}

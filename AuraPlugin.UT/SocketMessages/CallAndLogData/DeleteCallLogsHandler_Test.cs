/*
 * Unit tests for DeleteCallLogsHandler, which deletes selected call logs, run against a mocked
 * ISdkCallServices. Every test except the type check stubs GetCallLogService and calls
 * HandleRequest with its own requestId. Some tests also send callLogIds, a string holding an array
 * of ids. The service mocks match requested ids against each stored log's
 * GenerateUniqueIdForCallLog value. RemoveCallLogItem is stubbed to report a status through its
 * callback, and the tests check the response's message, code, success flag and responseId. The
 * static fields are shared by all tests, so each test stubs GetCallLogService again before it
 * runs.
 */
using Avaya.ClientServices;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using AuraPlugin.UT.Helper;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class DeleteCallLogsHandler_Test
    {
        /// <summary>
        /// Shared by every test. Each test calls Setup on GetCallLogService again, so the handler
        /// sees the stub from the current test.
        /// </summary>
        private static Mock<ISdkCallServices> sdkCallServicesMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallServicesMock = new Mock<ISdkCallServices>();
            // The handler is created once, with the mocked services assigned to its
            // sdkCallServices member.
            instance = new DeleteCallLogsHandler { sdkCallServices = sdkCallServicesMock.Object };
            // The base request uses type DeleteCallLogs with empty data; tests that need ids add
            // callLogIds when building their request.
            request = new WebSocketRequest { type = RequestTypes.DeleteCallLogs, data = new { } };
        }

        /// <summary>
        /// Uses the base request unchanged, so only its type is checked.
        /// </summary>
        [TestMethod ("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }
        
        [TestMethod ("Call Log Feature Service not found")]
        public void ServiceNotFound()
        {
            var reqId = "12345";
            // The cast lets Moq pick its value overload of Returns for null; a null service is
            // expected to give 404.
            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns((AppCallLogService)null);

            // These assertions run only if the handler invokes the response callback passed in
            // below.
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("Call log service is not available.", res.data.Value <string>("message"));
                Assert.AreEqual(404, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };
            
            // No callLogIds is set here, because the expected 404 depends only on the missing
            // service.
            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req => { req.requestId = reqId; }));
        }
        
        [TestMethod ("Service found, but not permission")]
        public void NoPermission()
        {
            var reqId = "no-permission";

            // The capability is denied with InsufficientPermission. The expected message ends with
            // that reason's name and the code is 403, the same as in the delete-all handler tests.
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

        [TestMethod ("have permission but nothing to be deleted")]
        public void NothingToDelete()
        {
            var reqId = "nothing-to-delete";

            // The capability is allowed, DenialReason keeps its default, and CallLogs is empty.
            // Neither requested id can match a stored log, so the expected result is 404 "No call
            // logs found to delete."
            sdkCallServicesMock.Setup(c => c.GetCallLogService()).Returns(new AppCallLogService
            {
                RemoveCallLogsCapability = new AppCapability
                {
                    Allowed = true,
                },
                CallLogs = new List<AppCallLogItem>().AsReadOnly(),
            });
            
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("No call logs found to delete.", res.data.Value <string>("message"));
                Assert.AreEqual(404, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                req.requestId = reqId;
                // The ids go in as one string shaped like an array with single-quoted items, not
                // as a list object.
                req.data.callLogIds = "['call-id-1', 'call-id-2']";
            }));
        }

        [TestMethod ("have permission, user cancel delete")]
        public void UserCancelDelete()
        {
            var reqId = "user-cancel-delete";
            var service = new Mock<AppCallLogService>();
            // The mocked item's GenerateUniqueIdForCallLog returns "call-id-1". Of the requested
            // 'call-id-1' and 'call-id-2', only the first has a matching log in CallLogs.
            var callLog = new Mock<AppCallLogItem>();
            callLog.Setup(x => x.GenerateUniqueIdForCallLog()).Returns("call-id-1");
            service.Object.RemoveCallLogsCapability = new AppCapability { Allowed = true, DenialReason = CapabilityDenialReason.Unset };
            service.Object.CallLogs = new List<AppCallLogItem>{callLog.Object}.AsReadOnly();
            
            // The stub accepts any list and any callback and reports UserCanceled synchronously.
            // It never looks at the list, so this test does not check which items were selected
            // for removal.
            service.Setup(x => x.RemoveCallLogItem(It.IsAny<List<AppCallLogItem>>(), It.IsAny<Action < AppCallLogOperationStatusArgs > >()))
                .Callback((List < AppCallLogItem > list, Action < AppCallLogOperationStatusArgs > callback) =>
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
            
            
            // With UserCanceled the expected response is code 200 and "Call logs deleted
            // successfully.", while success is false.
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("Call logs deleted successfully.", res.data.Value <string>("message"));
                Assert.AreEqual(200, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                req.requestId = reqId;
                // The same two ids are sent: one matches the mocked log and one matches nothing.
                req.data.callLogIds = "['call-id-1', 'call-id-2']";
            }));
        }
        [TestMethod ("delete failed")]
        public void DeleteFailed()
        {
            var reqId = "delete-failed";
            
            var service = new Mock<AppCallLogService>();
            // The same one-item setup as the cancel test; "call-id-1" is the only stored id that
            // matches.
            var callLog1 = new Mock<AppCallLogItem>();
            callLog1.Setup(x => x.GenerateUniqueIdForCallLog()).Returns("call-id-1");
            service.Object.RemoveCallLogsCapability = new AppCapability { Allowed = true, DenialReason = CapabilityDenialReason.Unset };
            service.Object.CallLogs = new List<AppCallLogItem>{callLog1.Object}.AsReadOnly();
            
            // The stub ignores the list it receives and reports Failure through the callback.
            service.Setup(x => x.RemoveCallLogItem(It.IsAny<List<AppCallLogItem>>(), It.IsAny<Action < AppCallLogOperationStatusArgs > >()))
                .Callback((List < AppCallLogItem > list, Action < AppCallLogOperationStatusArgs > callback) =>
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
            
            // On Failure the expected code is 0. The message reads "the call logs", where the
            // delete-all handler reads "all call logs".
            Action < WebSocketResponse > verification = res =>
            {
                Assert.AreEqual("Something went wrong, couldn't delete the call logs.", res.data.Value <string>("message"));
                Assert.AreEqual(0, res.data.Value <int>("code"));
                Assert.IsFalse(res.data.Value <bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest(res => { verification(res); }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, req =>
            {
                req.requestId = reqId;
                // The request matches the cancel test, so only the status reported by
                // RemoveCallLogItem changes the outcome.
                req.data.callLogIds = "['call-id-1', 'call-id-2']";
            }));
        }
    }
}

/*
 * Unit tests for CallLogUpdateHandler, an IResponseTypeHandler that turns a CallLogEventArgs
 * holding AppCallLogItem objects into a WebSocketResponse. Each test first defines its checks as
 * an Action. It then calls HandleEvent with a reply callback that runs those checks on the
 * response the handler emits, so the assertions execute when the handler invokes reply. A new
 * handler is built before every test. The tests fix the response shape (exactly two data keys, a
 * null responseId, 24 fields per log) and the order of logs, which is by start time with the
 * latest first.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Avaya.ClientServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class CallLogUpdateHandler_Test
    {
        /// <summary>
        /// Static handler under test, reassigned before each test by Setup, so every test works on
        /// its own CallLogUpdateHandler.
        /// </summary>
        static IResponseTypeHandler instance;

        static WebSocketRequest request;

        /// <summary>
        /// TestInitialize runs before every test method, unlike the once-per-class ClassInitialize
        /// used by the request-handler tests below.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
            instance = new CallLogUpdateHandler();
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // This handler is matched on the response type value ResponseTypes.CallLogUpdate
            // itself, not on a request object as the request handlers are.
            Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.CallLogUpdate));
        }

        [TestMethod("Log Updated event with 1 entry")]
        public void LogUpdated()
        {
            // The checks live in a lambda because the response exists only inside the reply
            // callback passed to HandleEvent below.
            Action<WebSocketResponse> verification = res =>
            {
                // Assert values
                Assert.AreEqual(
                    expected: 2,
                    actual: res.data.Count
                );

                // With the count of 2 checked above, these two key checks mean the data object
                // holds exactly callLogs and success and nothing else.
                Assert.IsTrue(res.data.ContainsKey("callLogs"));
                Assert.IsTrue(res.data.ContainsKey("success"));

                // Assert out request id
                Assert.AreEqual(
                    expected: null,
                    actual: res.responseId
                );

                // An event-driven reply answers no request, so there is no request id to echo,
                // hence the null responseId checked above; success must still be true.
                Assert.IsTrue(res.data.Value<bool>("success"));

                // callLogs must be a JSON array, and one input item must yield exactly one entry.
                var callLogs = res.data.Value<JArray>("callLogs");

                Assert.AreEqual(
                    expected: 1,
                    actual: callLogs.Count
                );

                // The as cast gives null if the entry is not a JSON object, and the Count access
                // below then throws, failing the test.
                JObject callLog_0 = callLogs[0] as JObject;
                Assert.AreEqual(
                    expected: 24,
                    actual: callLog_0.Count
                );

                // These are the 24 serialized property names each log must carry. The list's own
                // size is asserted to be 24, every name must be present, and the log has exactly
                // 24 properties, so the log's keys must match this list exactly. One extra or
                // renamed field fails the test.
                var callLogProperties = new List<string>
                {
                     "remoteNumber",
                     "localUserName",
                     "startTime",
                     "endTime",
                     "callType",
                     "isIgnored",
                     "actionType",
                     "sourceType",
                     "durationInSeconds",
                     "totalCallDurationInSeconds",
                     "instanceId",
                     "isRemote",
                     "isConference",
                     "wasCallAConference",
                     "isAutomaticCallDistributionCall",
                     "isCallerIdPrivate",
                     "subject",
                     "callLogUniqueId",
                     "callCount",
                     "redialCapability",
                     "missedCallReason",
                     "readStatus",
                     "callEvents",
                     "remoteParticipants"
                };

                // Guards the list itself, so adding or deleting a name here without updating the
                // expected 24 is caught.
                Assert.AreEqual(
                    expected: 24,
                    actual: callLogProperties.Count
                );

                callLogProperties.ForEach(key =>
                {
                    Assert.IsTrue(callLog_0.ContainsKey(key));
                });
            };

            // Feeds a single item. CallEvents and RemoteParticipants are given empty read-only
            // lists rather than being left unset.
            instance.HandleEvent(
                reply: res => verification(res),
                args: new CallLogEventArgs(new List<AppCallLogItem>
                {
                    new AppCallLogItem { 
                        // Only a few fields are set. The other properties keep their default
                        // values but must still appear among the 24 keys checked above.
                        StartTime= DateTime.Parse("2024-08-27T12:26:39"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.CALL_TYPE_OUTGOING,
                        ActionType = CallLogItemActionType.CALL_LOG_MODIFIED,
                        SourceType = CallLogItemSourceType.CALL_LOG_SOURCE_COMMUNICATION_MANAGER,
                        MissedCallReason = MissedCallReason.CALL_ACCEPTED_ELSEWHERE,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                    }
                })
            );
        }

        /// <summary>
        /// Same event path as LogUpdated, but with three items, to check both the count and the
        /// output order.
        /// </summary>
        [TestMethod("Log Updated event with X records and in-order")]
        public void LogUpdatedAndOrdered()
        {
            // Applies the same shape checks as the single-item test: two data keys, a null
            // responseId, and 24 fields for each of the three entries.
            Action<WebSocketResponse> verification = res =>
            {
                // Assert values
                Assert.AreEqual(
                    expected: 2,
                    actual: res.data.Count
                );

                Assert.IsTrue(res.data.ContainsKey("callLogs"));
                Assert.IsTrue(res.data.ContainsKey("success"));

                // Assert out request id
                Assert.AreEqual(
                    expected: null,
                    actual: res.responseId
                );

                Assert.IsTrue(res.data.Value<bool>("success"));

                var callLogs = res.data.Value<JArray>("callLogs");

                Assert.AreEqual(
                    expected: 3,
                    actual: callLogs.Count
                );

                // The entries are taken by position so that the subject checks below can confirm
                // the order.
                JObject callLog_0 = callLogs[0] as JObject;
                JObject callLog_1 = callLogs[1] as JObject;
                JObject callLog_2 = callLogs[2] as JObject;

                Assert.AreEqual(
                    expected: 24,
                    actual: callLog_0.Count
                );

                Assert.AreEqual(
                    expected: 24,
                    actual: callLog_1.Count
                );

                Assert.AreEqual(
                    expected: 24,
                    actual: callLog_2.Count
                );

                // Assert the log and into the order of start date

                // First  2024-08-27T12:26:40
                // Second 2024-08-27T12:26:39
                // Third  2024-08-27T12:26:38

                Assert.AreEqual(
                    expected: "should-be-1",
                    actual: callLog_0.Value<string>("subject")
                );

                Assert.AreEqual(
                    expected: "should-be-2",
                    actual: callLog_1.Value<string>("subject")
                );

                Assert.AreEqual(
                    expected: "should-be-3",
                    actual: callLog_2.Value<string>("subject")
                );

            };

            // The items are supplied out of order, with start seconds 39, 38 and 40. Apart from
            // Subject, StartTime is their only differing field, so the expected output order 40,
            // 39, 38 can only come from sorting on StartTime with the latest first.
            instance.HandleEvent(
                reply: res => verification(res),
                args: new CallLogEventArgs(new List<AppCallLogItem>
                {
                    new AppCallLogItem {
                        // position-2
                        Subject = "should-be-2",
                        StartTime= DateTime.Parse("2024-08-27T12:26:39"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.CALL_TYPE_OUTGOING,
                        ActionType = CallLogItemActionType.CALL_LOG_MODIFIED,
                        SourceType = CallLogItemSourceType.CALL_LOG_SOURCE_COMMUNICATION_MANAGER,
                        MissedCallReason = MissedCallReason.CALL_ACCEPTED_ELSEWHERE,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                    },
                    new AppCallLogItem {
                        // position-3
                        Subject = "should-be-3",
                        StartTime= DateTime.Parse("2024-08-27T12:26:38"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.CALL_TYPE_OUTGOING,
                        ActionType = CallLogItemActionType.CALL_LOG_MODIFIED,
                        SourceType = CallLogItemSourceType.CALL_LOG_SOURCE_COMMUNICATION_MANAGER,
                        MissedCallReason = MissedCallReason.CALL_ACCEPTED_ELSEWHERE,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                    },
                    new AppCallLogItem {
                        // position-1
                        Subject = "should-be-1",
                        StartTime= DateTime.Parse("2024-08-27T12:26:40"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.CALL_TYPE_OUTGOING,
                        ActionType = CallLogItemActionType.CALL_LOG_MODIFIED,
                        SourceType = CallLogItemSourceType.CALL_LOG_SOURCE_COMMUNICATION_MANAGER,
                        MissedCallReason = MissedCallReason.CALL_ACCEPTED_ELSEWHERE,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                    },
                })
            );
        }
    }
}

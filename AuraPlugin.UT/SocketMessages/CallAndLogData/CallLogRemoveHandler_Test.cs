/*
 * Unit tests for CallLogRemoveHandler that feed CallLogEventArgs into HandleEvent and inspect the
 * WebSocketResponse delivered to the callback. The expected payload matches the add-handler tests:
 * a data object with exactly success set to true and a callLogs array, a null responseId, and each
 * call log serialized with the same 24 keys. Assertions live inside the callback, so they run when
 * the handler invokes it. Setup creates a new handler before every test, and the ordering test
 * requires the removed items to come back newest first rather than in input order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class CallLogRemoveHandler_Test
    {
        /// <summary>
        /// Static, but Setup replaces it before every test method, so no test sees a handler used
        /// by another.
        /// </summary>
        private static IResponseTypeHandler instance;
        private static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            instance = new CallLogRemoveHandler();
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Only CallLogRemove is checked; whether the handler also answers true for other
            // ResponseTypes values is not tested.
            Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.CallLogRemove));
        }

        [TestMethod("Log Remove event with 1 entry")]
        public void LogRemoved()
        {
            // The callback is the only place the response can be examined, so all checks on it sit
            // in this lambda.
            var callback = new Action<WebSocketResponse>(res =>
            {
                Assert.AreEqual(2, res.data.Count);                                 // Expected 'data' should contain 2 entries in json object
                Assert.IsTrue(res.data.ContainsKey("callLogs"));                    // Expected 'data' should have the entry 'callLogs'
                Assert.IsTrue(res.data.ContainsKey("success"));                   // Expected 'data' should have the entry 'success'
                Assert.AreEqual(null, res.responseId);                              // Expected responseId to be null
                Assert.IsTrue(res.data.Value<bool>("success"));                   // Expected 'success' to be true
                
                var callLogs = res.data.Value<Newtonsoft.Json.Linq.JArray>("callLogs"); 
                // A remove event with one item must yield exactly one serialized call log, the
                // same shape an add event produces.
                Assert.AreEqual(1, callLogs.Count);                                                         // Expect there to be 1 call log

                var firstItem = callLogs[0] as Newtonsoft.Json.Linq.JObject;
                // Each removed item is serialized with the full 24 properties, not just an
                // identifier, so the receiver gets the whole record.
                Assert.AreEqual(24, firstItem.Count);

                List<string> keysExpected = new List<string>() {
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
                // Keeps the expected-key list in step with the count of 24; with distinct names
                // all present and exactly 24 properties, the item's keys must be exactly this set.
                Assert.AreEqual(24, keysExpected.Count);
                keysExpected.ForEach(key =>
                {
                    Assert.IsTrue(firstItem.ContainsKey(key));
                });
            });

            instance.HandleEvent(
                callback, 
                new CallLogEventArgs(new List<AppCallLogItem>()
                {
                    new AppCallLogItem()
                    {
                        // Only times, enums and the two collections are set, yet all 24 keys must
                        // appear, so default-valued fields still have to be serialized.
                        StartTime = DateTime.Parse("2024-08-27T12:26:39"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.Unknown,
                        ActionType = CallLogItemActionType.Successful,
                        SourceType = CallLogItemSourceType.ServerConference,
                        MissedCallReason = MissedCallReason.Unknown,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly()
                    }
                })
            );
        }

        /// <summary>
        /// Same ordering rule as for added logs: input order second-oldest, oldest, newest must
        /// come out newest first.
        /// </summary>
        [TestMethod("Log Removed event with X records and in-order")]
        public void LogRemovedAndOrdered()
        {
            var callback = new Action<WebSocketResponse>(res =>
            {
                Assert.AreEqual(2, res.data.Count);                             // Expected 'data' should contain 2 entries in json object
                Assert.IsTrue(res.data.ContainsKey("callLogs"));                // Expected 'data' should have the entry 'callLogs'
                Assert.IsTrue(res.data.ContainsKey("success"));               // Expected 'data' should have the entry 'success'
                Assert.AreEqual(null, res.responseId);                          // Expected responseId to be null
                Assert.IsTrue(res.data.Value<bool>("success"));               // Expected 'success' to be true

                var callLogs = res.data.Value<Newtonsoft.Json.Linq.JArray>("callLogs");
                // All three items must survive even though they differ only in Subject and
                // StartTime.
                Assert.AreEqual(3, callLogs.Count);                             // Expect to all 3 call logs are preserved
                var firstItem = callLogs[0] as Newtonsoft.Json.Linq.JObject;
                var secondItem = callLogs[1] as Newtonsoft.Json.Linq.JObject;
                var thirdItem = callLogs[2] as Newtonsoft.Json.Linq.JObject;
                Assert.AreEqual(24, firstItem.Count);                           // Expected amount of properties
                Assert.AreEqual(24, secondItem.Count);                          // Expected amount of properties
                Assert.AreEqual(24, thirdItem.Count);                           // Expected amount of properties

                // Worked order: start times t, t minus one second and t plus one second, sorted
                // newest first, give should-be-1, should-be-2, should-be-3, matching these checks.
                Assert.AreEqual("should-be-1", firstItem.Value<string>("subject"));                 // Should be most recent
                Assert.AreEqual("should-be-2", secondItem.Value<string>("subject"));                // Should be second most recent
                Assert.AreEqual("should-be-3", thirdItem.Value<string>("subject"));                 // Should be oldest
            });

            // EndTime and every other set field are equal across the three items, leaving
            // StartTime, one second apart per item, as the only field besides Subject that tells
            // them apart.
            instance.HandleEvent(
                callback,
                new CallLogEventArgs(new List<AppCallLogItem>()
                {
                    new AppCallLogItem()                                // Second Oldest
                    {
                        Subject = "should-be-2",
                        StartTime = DateTime.Parse("2024-08-27T12:26:39"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.Unknown,
                        ActionType = CallLogItemActionType.Successful,
                        SourceType = CallLogItemSourceType.ServerConference,
                        MissedCallReason = MissedCallReason.Unknown,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly()
                    },
                    new AppCallLogItem()                                // Oldest
                    {
                        Subject = "should-be-3",
                        StartTime = DateTime.Parse("2024-08-27T12:26:38"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.Unknown,
                        ActionType = CallLogItemActionType.Successful,
                        SourceType = CallLogItemSourceType.ServerConference,
                        MissedCallReason = MissedCallReason.Unknown,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly()
                    },
                    new AppCallLogItem()                                // Most Recent
                    {
                        Subject = "should-be-1",
                        StartTime = DateTime.Parse("2024-08-27T12:26:40"),
                        EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                        CallType = CallType.Unknown,
                        ActionType = CallLogItemActionType.Successful,
                        SourceType = CallLogItemSourceType.ServerConference,
                        MissedCallReason = MissedCallReason.Unknown,
                        CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                        RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly()
                    }
                })
            );
        }
    }
}

/*
 * Unit tests for CallLogLoadHandler, which turns a CallLogEventArgs holding AppCallLogItem records
 * into a WebSocketResponse passed to a callback. Each test builds its assertions into an
 * Action<WebSocketResponse> and hands it to HandleEvent, so the checks run on whatever response
 * the handler produces. Together the tests fix the response shape: exactly two keys ("callLogs"
 * and "success"), a null responseId, 24 properties per serialized log item, and items ordered by
 * StartTime with the latest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avaya.ClientServices;
using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using Moq;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class CallLogLoadHandler_Test
    {
        /// <summary>
        /// Static, but Setup assigns a new handler before every test, so no test sees an instance
        /// used by another.
        /// </summary>
        static IResponseTypeHandler instance;
        static WebSocketRequest request;

        /// <summary>
        /// MSTest runs this before each test method.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
            instance = new CallLogLoadHandler();
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Confirms the handler reports itself as the match for the CallLogLoad response type.
            Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.CallLogLoad));
        }

        [TestMethod("Call log load with 0 entries")]
        public void ZeroCallLogItems()
        {
            Action<WebSocketResponse> callback = res => {
                // Even with no logs the payload must hold exactly two keys; any extra top-level
                // field added by the handler breaks this count.
                Assert.AreEqual(2, res.data.Count);

                Assert.IsTrue(res.data.ContainsKey("callLogs"));
                Assert.IsTrue(res.data.ContainsKey("success"));
                // HandleEvent receives no request, and the response it produces carries a null
                // responseId.
                Assert.AreEqual(null, res.responseId);

                Assert.IsTrue(res.data.Value<bool>("success"));
                // An empty input list still reports success true, with an empty array rather than
                // a missing or null "callLogs".
                Assert.AreEqual(0, res.data.Value<JArray>("callLogs").Count);
            };

            // The list is empty but not null, so this exercises the zero-item path only.
            instance.HandleEvent(callback, new CallLogEventArgs(new List<AppCallLogItem>()));
        }

        [TestMethod("Log loaded with X records")]
        public void LogLoaded()
        {
            Action<WebSocketResponse> callback = res => {
                Assert.AreEqual(2, res.data.Count);

                Assert.IsTrue(res.data.ContainsKey("callLogs"));
                Assert.IsTrue(res.data.ContainsKey("success"));
                Assert.AreEqual(null, res.responseId);

                Assert.IsTrue(res.data.Value<bool>("success"));
                var logArray = res.data.Value<JArray>("callLogs");
                Assert.AreEqual(1, logArray.Count);

                var firstItem = (logArray[0] as JObject);
                // Every serialized item must expose exactly 24 properties; adding or removing a
                // field in the item serialization changes this number and fails the test.
                Assert.AreEqual(24, firstItem.Count);

                var expectedProperties = new List<string> {
                    "remoteNumber", "localUserName", "startTime", "endTime", "callType",
                    "isIgnored", "actionType", "sourceType", "durationInSeconds",
                    "totalCallDurationInSeconds", "instanceId", "isRemote", "isConference",
                    "wasCallAConference", "isAutomaticCallDistributionCall", "isCallerIdPrivate", "subject", "callLogUniqueId",
                    "callCount", "redialCapability", "missedCallReason", "readStatus",
                    "callEvents", "remoteParticipants",
                };

                // Keeps the expected key list in step with the count asserted above, so the two
                // checks cannot drift apart.
                Assert.AreEqual(24, expectedProperties.Count);
                expectedProperties.ForEach(key => {
                    Assert.IsTrue(firstItem.ContainsKey(key));
                });
            };

            var eventArgs = new CallLogEventArgs(new List<AppCallLogItem> {
                new AppCallLogItem {
                    // Only enum fields, times and the two nested collections are set; the
                    // collections are given as empty read-only lists and every other property
                    // keeps its default.
                    StartTime = DateTime.Parse("2024-08-27T12:26:39"),
                    EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                    CallType = CallType.Audio,
                    ActionType = CallLogItemActionType.Ignored,
                    SourceType = CallLogItemSourceType.MissedCall,
                    MissedCallReason = MissedCallReason.BriefCall,
                    CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                    RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                }
            });

            instance.HandleEvent(callback, eventArgs);
        }

        [TestMethod("Log loaded with X records with Order")]
        public void LogLoadedAndOrdered()
        {
            Action<WebSocketResponse> callback = res => {
                Assert.AreEqual(2, res.data.Count);

                Assert.IsTrue(res.data.ContainsKey("callLogs"));
                Assert.IsTrue(res.data.ContainsKey("success"));
                Assert.AreEqual(null, res.responseId);

                Assert.IsTrue(res.data.Value<bool>("success"));
                var logArray = res.data.Value<JArray>("callLogs");
                // Three records in give three records out; nothing is filtered or merged.
                Assert.AreEqual(3, logArray.Count);

                var firstItem = (logArray[0] as JObject);
                var secondItem = (logArray[1] as JObject);
                var thirdItem = (logArray[2] as JObject);

                Assert.AreEqual(24, firstItem.Count);
                Assert.AreEqual(24, secondItem.Count);
                Assert.AreEqual(24, thirdItem.Count);

                // The subjects show the order is by StartTime, newest first: inputs at 12:26:39,
                // 12:26:38 and 12:26:40 come out as 12:26:40 ("should-be-1"), 12:26:39
                // ("should-be-2") and 12:26:38 ("should-be-3").
                Assert.AreEqual("should-be-1", firstItem.Value<String>("subject"));
                Assert.AreEqual("should-be-2", secondItem.Value<String>("subject"));
                Assert.AreEqual("should-be-3", thirdItem.Value<String>("subject"));
            };

            var eventArgs = new CallLogEventArgs(new List<AppCallLogItem> {
                new AppCallLogItem {
                    // Each Subject names the position the item is expected to take in the output.
                    // The input order is scrambled so that only sorting by StartTime can produce
                    // the asserted sequence.
                    Subject = "should-be-2",
                    StartTime = DateTime.Parse("2024-08-27T12:26:39"),
                    EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                    CallType = CallType.Audio,
                    ActionType = CallLogItemActionType.Ignored,
                    SourceType = CallLogItemSourceType.MissedCall,
                    MissedCallReason = MissedCallReason.BriefCall,
                    CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                    RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                },
                new AppCallLogItem {
                    Subject = "should-be-3",
                    StartTime = DateTime.Parse("2024-08-27T12:26:38"),
                    EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                    CallType = CallType.Audio,
                    ActionType = CallLogItemActionType.Ignored,
                    SourceType = CallLogItemSourceType.MissedCall,
                    MissedCallReason = MissedCallReason.BriefCall,
                    CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                    RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                },
                new AppCallLogItem {
                    Subject = "should-be-1",
                    StartTime = DateTime.Parse("2024-08-27T12:26:40"),
                    EndTime = DateTime.Parse("2024-08-27T12:23:57"),
                    CallType = CallType.Audio,
                    ActionType = CallLogItemActionType.Ignored,
                    SourceType = CallLogItemSourceType.MissedCall,
                    MissedCallReason = MissedCallReason.BriefCall,
                    CallEvents = new List<AppCallLogItem>().AsReadOnly(),
                    RemoteParticipants = new List<AppCallLogParticipant>().AsReadOnly(),
                }
            });

            // All three items share the same EndTime, so only StartTime can account for the order
            // the callback checks.
            instance.HandleEvent(callback, eventArgs);
        }
    }
}

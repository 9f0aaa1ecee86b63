/*
 * Unit tests for the handler that reports a missed call over the socket. They follow the
 * incoming-call tests, but the call object is nested under "call" rather than "data" and the event
 * type is MissCallEventArgs. Each test passes a callback that receives the finished
 * WebSocketResponse and checks it there. A null call must yield an empty "call" object, and a
 * filled AppCall must yield 23 fields with times given as seconds since 1970-01-01.
 */
using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace AuraPlugin.UT.SocketMessages.CallHandle
{
    [TestClass]
    public class MissCallHandler_Test
    {
        static IResponseTypeHandler instance;
        static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            // A new handler is built before each test, so state set in one test cannot affect
            // another.
            instance = new MissCallHandler();
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType() => Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.MissIncomingCall));

        [TestMethod("Return empty object if Call is NULL")]
        public void ReturnEmptyObj()
        {
            Action<WebSocketResponse> sendMessage = (WebSocketResponse res) =>
                {
                    // The response data must hold only the single "call" key.
                    Assert.AreEqual(1, res.data.Count);
                    // With "call" as the only key, "message" is absent and reads as null.
                    Assert.AreEqual(null, res.data.Value<string>("message"));
                    // No request is passed to HandleEvent, so responseId has nothing to echo and
                    // must stay null.
                    Assert.AreEqual(null, res.responseId);
                    Assert.IsTrue(res.data.ContainsKey("call"));
                    // A null call still produces the "call" key, holding an object with no
                    // properties.
                    Assert.AreEqual(0, res.data.Value<Newtonsoft.Json.Linq.JObject>("call").Count);
                };

            instance.HandleEvent(sendMessage, new MissCallEventArgs(null));
        }

        [TestMethod("Return call details if not null")]
        public void ReturnCallDetails()
        {
            DateTime EstablishedTime = DateTime.Parse("1970-01-02");
            DateTime HeldTime = DateTime.Parse("1980-01-03");
            Action<WebSocketResponse> sendMessage = (WebSocketResponse res) =>
            {
                Assert.AreEqual(1, res.data.Count);
                Assert.IsTrue(res.data.ContainsKey("call"));
                // The serialized call must carry exactly 23 properties, no more and no fewer than
                // the list below.
                Assert.AreEqual(23, res.data.Value<Newtonsoft.Json.Linq.JObject>("call").Count);

                var callKeys = new System.Collections.Generic.List<string>
                {
                    "callId",
                    "state",
                    "callType",
                    "alertType",
                    "subject",
                    "remoteNumber",
                    "remoteDisplayName",
                    "remoteAddres",
                    "remoteDialedNumber",
                    "remoteParticipant",
                    "answered",
                    "audioMuted",
                    "missed",
                    "speakerSilenced",
                    "incoming",
                    "remote",
                    "isIgnored",
                    "isEmergencyCall",
                    "isPickupCall",
                    "isConference",
                    "canAutoAnswer",
                    "establishedTime",
                    "heldTime"
                };

                // Checks the list length against the count above, so an added or removed name
                // shows up as a failure here.
                Assert.AreEqual(23, callKeys.Count);

                callKeys.ForEach(key => Assert.IsTrue(res.data.Value<Newtonsoft.Json.Linq.JObject>("call").ContainsKey(key)));

                // One day past 1970-01-01 gives 86400 seconds.
                double expectedEstablished = (EstablishedTime - DateTime.Parse("1970-01-01")).TotalSeconds;
                // The field is read as int, so a fractional value would fail; the int is widened
                // to double for the comparison.
                Assert.AreEqual(expectedEstablished, res.data.Value<Newtonsoft.Json.Linq.JObject>("call").Value<int>("establishedTime"));

                // Ten years from 1970 hold 3652 days (1972 and 1976 are leap years); adding two
                // more days gives 3654 × 86400 = 315705600 seconds.
                double expectedHeld = (HeldTime - DateTime.Parse("1970-01-01")).TotalSeconds;
                Assert.AreEqual(expectedHeld, res.data.Value<Newtonsoft.Json.Linq.JObject>("call").Value<int>("heldTime"));
            };

            // Most AppCall members are left at their defaults, which checks that every key is
            // written even when no value was set.
            instance.HandleEvent(sendMessage, new MissCallEventArgs(
                new AppCall
                {
                    CallId = 1,
                    State = Avaya.ClientServices.CallState.Connected,
                    CallType = Avaya.ClientServices.CallType.Normal,
                    AlertType = Avaya.ClientServices.AlertType.Ringer,
                    EstablishedTime = EstablishedTime,
                    HeldTime = HeldTime
                }));
        }
    }
}

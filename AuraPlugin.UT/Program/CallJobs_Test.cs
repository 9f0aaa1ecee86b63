/*
 * Integration tests that drive the running plugin's call jobs over one websocket client. For each
 * job they check the reply code and message, and the call events pushed afterwards. The client is
 * connected once for the class. Each test logs in first, and cleanup ends every call still listed,
 * so no test inherits calls. Ask checks a reply's code and message. Call starts an outgoing call.
 * Ring calls the user's own extension, so both legs belong to this client. Updated waits for a
 * call to reach a given state. Within a test, the order of requests matters, because the allowed
 * actions depend on call state.
 */
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace AuraPlugin.UT.Program
{
    [TestClass]
    public class CallJobs_Test
    {
        /// <summary>
        /// Static and shared by every test in the class; Setup assigns it once before any test
        /// runs.
        /// </summary>
        private static TestWebSocket client;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            client = RunningProgram.Connect();
        }

        [TestInitialize]
        public void LogIn()
        {
            // WithoutUser logs out, so logging in before every test keeps each test independent of
            // the one before it; Clear comes after the login so the login's own pushes are not
            // left for later waits.
            RunningProgram.LogIn(client);
            client.Clear();
        }

        [TestCleanup]
        public void EndCalls()
        {
            // When there are no calls, the reply can lack "data" (WithoutUser shows GetAllCalls
            // answering 404), so the null is replaced by an empty array and the loop does nothing.
            foreach (JToken call in client.Request(RequestTypes.GetAllCalls)["data"] ?? new JArray())
            {
                client.Request(RequestTypes.EndCall, new { callId = (int)call["callId"] });
            }
        }

        /// <summary>
        /// Sends one request and asserts its code. When a message is given, the reply's message
        /// only has to contain it, so a trailing period may be left out. Returns the whole reply so
        /// callers can read other fields.
        /// </summary>
        private static JObject Ask(string type, object data, int code, string message = null)
        {
            JObject reply = client.Request(type, data);
            // The whole reply is the failure text, so a wrong code shows the server's message too.
            Assert.AreEqual(code, (int)reply["code"], reply.ToString());
            if (message != null)
            {
                StringAssert.Contains((string)reply["message"], message);
            }
            return reply;
        }

        /// <summary>
        /// Expects 200 with "Call started." and returns the new outgoing call's id.
        /// </summary>
        private static int Call(string number) => (int)Ask(RequestTypes.MakeCall, new { toNumber = number }, 200, "Call started.")["call"]["callId"];

        /// <summary>Calls the user's own extension: returns the incoming leg's id, and the outgoing one's.</summary>
        private static int Ring(out int outgoing)
        {
            // The first ReceiveIncomingCall seen is taken as this ring's incoming leg, so no other
            // incoming call may be ringing at the same time.
            outgoing = Call(RunningProgram.UserName);
            return (int)client.WaitFor(ResponseTypes.ReceiveIncomingCall, c => true)["data"]["callId"];
        }

        /// <summary>
        /// Waits for a CallUpdated push for this call id in exactly this state and returns its
        /// "call" object.
        /// </summary>
        private static JObject Updated(int callId, string state) =>
            (JObject)client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] == callId && (string)c["call"]["state"] == state)["call"];

        [TestMethod("A call to the own extension rings back; answer, hold, unhold, mute, unmute, digits and end push call updates")]
        public void AnswerHoldMuteDigitsEnd()
        {
            int incoming = Ring(out int outgoing);
            // The outgoing leg reaching Alerting shows the far end is ringing before any action is
            // taken on the incoming leg.
            Updated(outgoing, "Alerting");
            // An unanswered call cannot be held or muted: both answer 403 with InvalidState.
            Ask(RequestTypes.HoldCall, new { callId = incoming }, 403, "Hold is not allowed: InvalidState");
            Ask(RequestTypes.Mute, new { callId = incoming }, 403, "Mute is not allowed: InvalidState.");

            Ask(RequestTypes.AnswerCall, new { callId = incoming }, 200, "Call answered.");
            // The caller's leg reports answered, so both ends of the call are connected before
            // hold is tried.
            client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] == outgoing && (bool)c["call"]["answered"]);
            // Unhold before any hold is refused the same way.
            Ask(RequestTypes.UnholdCall, new { callId = incoming }, 403, "Unhold is not allowed: InvalidState");
            Ask(RequestTypes.HoldCall, new { callId = incoming }, 200, "Call holded.");
            Updated(incoming, "Held");
            // Waits until unhold is pushed as allowed, so the unhold below is not sent while the
            // call still refuses it.
            client.WaitFor(ResponseTypes.CallCapabilitiesChanged, c => (string)c["capabilities"]["unholdCapability"] == "Allowed");
            Ask(RequestTypes.UnholdCall, new { callId = incoming }, 200, "Call unholded.");
            Ask(RequestTypes.Mute, new { callId = incoming }, 200, "Call muted.");
            client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] == incoming && (bool)c["call"]["audioMuted"]);
            // Muting twice is not an error: the second request still answers 200, with its own
            // message; the same holds for unmuting below.
            Ask(RequestTypes.Mute, new { callId = incoming }, 200, "Call already muted.");
            Ask(RequestTypes.Unmute, new { callId = incoming }, 200, "Call unmuted.");
            Ask(RequestTypes.Unmute, new { callId = incoming }, 200, "Call already unmuted.");
            // All 12 dial-pad characters are sent, one per request, and each one is accepted.
            foreach (char digit in "0123456789*#")
            {
                Ask(RequestTypes.AddRemoteAddressDigit, new { callId = incoming, digit = digit.ToString() }, 200, "Digit added.");
            }
            var calls = client.Request(RequestTypes.GetAllCalls)["data"].Select(c => (int)c["callId"]).ToList();
            // IsSubsetOf allows other calls in the list; only the presence of both legs is
            // required.
            CollectionAssert.IsSubsetOf(new[] { outgoing, incoming }, calls);

            // Ending the incoming leg alone ends both legs, as the two waits below show.
            Ask(RequestTypes.EndCall, new { callId = incoming }, 200, "Call ended.");
            Updated(incoming, "Ended");
            Updated(outgoing, "Ended");
            // A number made only of a space counts as not provided and answers 400.
            Ask(RequestTypes.MakeCall, new { toNumber = " " }, 400, "Number not provided.");
        }

        [TestMethod("An incoming call that ends unanswered is reported missed, once")]
        public void MissedCall()
        {
            int first = Ring(out int outgoing);
            // The caller hangs up before the incoming leg is answered, which is what makes that
            // leg missed.
            Ask(RequestTypes.EndCall, new { callId = outgoing }, 200);
            JObject missed = client.WaitFor(ResponseTypes.MissIncomingCall, c => true);
            Assert.AreEqual(first, (int)missed["call"]["callId"]);
            Assert.IsTrue((bool)missed["call"]["missed"]);

            // An unrelated outgoing call is made and ended in between; the second miss must then
            // carry the second ring's id, so the first miss is not reported again.
            Ask(RequestTypes.EndCall, new { callId = Call("3001") }, 200);
            int second = Ring(out outgoing);
            Ask(RequestTypes.EndCall, new { callId = outgoing }, 200);
            Assert.AreEqual(second, (int)client.WaitFor(ResponseTypes.MissIncomingCall, c => true)["call"]["callId"]);
        }

        [TestMethod("Deny gives the reason of each code and ends the caller's leg; an answered call cannot be denied")]
        public void Deny()
        {
            string[] reasons = { "Forbidden", "TemporarilyUnavailable", "Busy", "Declined" };
            // The reason code indexes the array above: for example, code 2 must answer "Call
            // denied as 'Busy'.", and each denial ends the caller's leg.
            for (int code = 0; code < 4; code++)
            {
                int incoming = Ring(out int outgoing);
                Ask(RequestTypes.DenyCall, new { callId = incoming, reason = code }, 200, $"Call denied as '{reasons[code]}'.");
                Updated(outgoing, "Ended");
            }
            int answered = Ring(out _);
            Ask(RequestTypes.AnswerCall, new { callId = answered }, 200);
            // Once answered, a call answers 403 to deny for any reason.
            Ask(RequestTypes.DenyCall, new { callId = answered, reason = 3 }, 403, "Deny is not allowed: InvalidState");
        }

        [TestMethod("An ignored call can be recovered, once; an incoming call goes to voicemail until answered")]
        public void IgnoreRecoverVoicemail()
        {
            int incoming = Ring(out _);
            Ask(RequestTypes.IgnoreCall, new { callId = incoming }, 200, "Call ignored.");
            // Ignoring does not end the call; it only sets isIgnored on the pushed update.
            client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] == incoming && (bool)c["call"]["isIgnored"]);
            Ask(RequestTypes.IgnoreCall, new { callId = incoming }, 200, "Call already ignored.");
            // Recovering an ignored call answers it, as the following wait on answered shows.
            Assert.AreEqual("Call recovered.", (string)Ask(RequestTypes.RecoverRemoteCall, new { callId = incoming }, 200)["message"]);
            client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] == incoming && (bool)c["call"]["answered"]);
            // After one recovery, the same id answers 404 to recover.
            Ask(RequestTypes.RecoverRemoteCall, new { callId = incoming }, 404, $"No call found with id: {incoming}");
            // An answered call cannot be sent to voicemail.
            Ask(RequestTypes.TransferToVoiceMail, new { callId = incoming }, 403, "Transfer to voicemail is not allowed: InvalidState.");

            incoming = Ring(out int outgoing);
            // A ringing call sent to voicemail ends the incoming leg, and the caller's leg is
            // re-targeted to 8000, the voicemail number the data job tests read.
            Assert.AreEqual("Successful", (string)Ask(RequestTypes.TransferToVoiceMail, new { callId = incoming }, 200)["transferStatusString"]);
            Updated(incoming, "Ended");
            client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] == outgoing && (string)c["call"]["remoteNumber"] == "8000");
        }

        [TestMethod("Transfers end the transferred calls; a transfer without a number or to a ringing call fails")]
        public void Transfers()
        {
            int first = Call("3001");
            // Without toNumber, the transfer is refused with code 0 and status false rather than
            // an HTTP-style code.
            JObject failed = Ask(RequestTypes.UnattendedTransfer, new { callId = first }, 0, "No number to transfer the call to.");
            Assert.IsFalse((bool)failed["status"]);
            Assert.IsTrue((bool)Ask(RequestTypes.UnattendedTransfer, new { callId = first, toNumber = "3002" }, 200)["status"]);
            Updated(first, "Ended");

            first = Call("3001");
            int second = Call("3002");
            // An attended transfer joins the two calls and ends both of them on this side.
            Assert.IsTrue((bool)Ask(RequestTypes.AttendedTransfer, new { callId = first, toCallId = second }, 200)["status"]);
            Updated(first, "Ended");
            Updated(second, "Ended");

            first = Call("3001");
            // Ring's out value is the outgoing leg, which is still alerting here; it is the call
            // named ringing below.
            Ring(out int ringing);
            // A ringing call cannot be the target of an attended transfer: code 0, status false.
            Assert.IsFalse((bool)Ask(RequestTypes.AttendedTransfer, new { callId = first, toCallId = ringing }, 0)["status"]);
            // A ringing call cannot be the source of either kind of transfer: both answer 403.
            Ask(RequestTypes.AttendedTransfer, new { callId = ringing, toCallId = first }, 403, "Transfer is not allowed: InvalidState.");
            Ask(RequestTypes.UnattendedTransfer, new { callId = ringing, toNumber = "3002" }, 403, "Transfer is not allowed: InvalidState.");
            Ask(RequestTypes.AttendedTransfer, new { callId = first, toCallId = -1 }, 404, "No call found with id: -1");
        }

        [TestMethod("Capabilities of calls, conference and call service; a call's far party joins another call's conference")]
        public void CapabilitiesAndConference()
        {
            int first = Call("3001");
            int second = Call("3002");
            JObject caps = (JObject)Ask(RequestTypes.GetCallCapabilities, new { callId = second }, 200)["capabilities"];
            Assert.AreEqual("Allowed", (string)caps["holdCapability"]);
            // transferToTheCall is present only when a toCallId names a second call to transfer
            // to.
            Assert.IsNull(caps["transferToTheCall"]);
            Assert.AreEqual("Allowed", (string)Ask(RequestTypes.GetCallCapabilities, new { callId = second, toCallId = first }, 200)["capabilities"]["transferToTheCall"]);
            caps = (JObject)Ask(RequestTypes.GetConferenceCapabilities, new { callId = first, toCallId = second }, 200)["capabilities"];
            Assert.AreEqual("Allowed", (string)caps["addParticipantFromCallCapability"]);
            // Moderation is not allowed while the call is not yet a conference; it turns Allowed
            // after the join below.
            Assert.AreEqual("InvalidState", (string)caps["moderationCapability"]);
            JObject service = Ask(RequestTypes.GetCallServiceCapabilities, null, 200);
            Assert.AreEqual("Allowed", (string)service["capabilities"]["voice"]);
            // The status list is searched by name, so other services may appear in any order.
            JToken status = Ask(RequestTypes.GetUserServicesStatus, null, 200)["capabilities"].First(c => (string)c["name"] == "callService");
            Assert.AreEqual("Enabled", (string)status["status"]);

            // The second call's far party is moved into the first call: the second call ends and
            // the first becomes a conference.
            Ask(RequestTypes.AddParticipant, new { callId = first, toCallId = second }, 200, "Participant added.");
            Updated(second, "Ended");
            client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] == first && (bool)c["call"]["isConference"]);
            Assert.AreEqual("Allowed", (string)Ask(RequestTypes.GetConferenceCapabilities, new { callId = first }, 200)["capabilities"]["moderationCapability"]);
            int seen = 0;
            // The handler reads the plugin's static participant list in this process; seen keeps
            // the count from the last raise.
            EventHandler read = (sender, e) => seen = CallManager.ParticipantsList.Count;
            CallManager.GetInstance().ParticipantsChangedEvent += read;
            Ask(RequestTypes.AddParticipant, new { callId = first, toCallId = Call("3003") }, 200, "Participant added.");
            // The handler is removed so later raises do not touch this test's variable. seen is
            // read after the reply, so the event must already have been raised by then.
            CallManager.GetInstance().ParticipantsChangedEvent -= read;
            Assert.AreEqual(3, seen);

            Ring(out int ringing);
            // A far party that is still ringing cannot join the conference: code 0 with the
            // message naming both ids.
            Ask(RequestTypes.AddParticipant, new { callId = first, toCallId = ringing }, 0, $"Call {ringing} cannot join the conference of call {first}.");
            // A ringing call cannot host a conference: 403.
            Ask(RequestTypes.AddParticipant, new { callId = ringing, toCallId = first }, 403, "Add participant is not allowed: InvalidState.");
        }

        [TestMethod("The active call is parked under the extension and unparked from it; one at a time")]
        public void ParkUnpark()
        {
            // Park acts on the active call, so with no call it answers 403.
            Ask(RequestTypes.ParkCall, null, 403, "Park is not allowed: InvalidState.");
            int parked = Call("3001");
            Ask(RequestTypes.ParkCall, null, 200, "Call parked.");
            Updated(parked, "Ended");
            Call("3002");
            // Only one call can be parked under the extension: a second park fails with
            // AlreadyParked and code 0.
            Ask(RequestTypes.ParkCall, null, 0, "Park failed: AlreadyParked.");

            Ask(RequestTypes.UnparkCall, new { extension = RunningProgram.UserName }, 200, "Call unparked.");
            // Unparking creates a new call to 3001, so it is matched by number and by an id other
            // than the parked one.
            client.WaitFor(ResponseTypes.CallUpdated, c => (int)c["call"]["callId"] != parked && (string)c["call"]["remoteNumber"] == "3001");
            // Nothing is left to unpark, so a second unpark fails with NoParkedCall.
            Ask(RequestTypes.UnparkCall, new { extension = RunningProgram.UserName }, 0, "Unpark failed: NoParkedCall.");
        }

        [TestMethod("Each call job answers 404 for a call id that does not exist")]
        public void NoSuchCall()
        {
            string[] types = { RequestTypes.AnswerCall, RequestTypes.EndCall, RequestTypes.IgnoreCall, RequestTypes.DenyCall, RequestTypes.HoldCall,
                RequestTypes.UnholdCall, RequestTypes.Mute, RequestTypes.Unmute, RequestTypes.AddRemoteAddressDigit, RequestTypes.UnattendedTransfer,
                RequestTypes.TransferToVoiceMail, RequestTypes.AddParticipant, RequestTypes.RecoverRemoteCall, RequestTypes.GetCallCapabilities,
                RequestTypes.GetConferenceCapabilities };
            foreach (string type in types)
            {
                // One data object carries every field any of these jobs reads, so each job gets as
                // far as looking up id -5 and answers 404.
                Ask(type, new { callId = -5, toCallId = -5, digit = "1" }, 404, "No call found with id: -5");
            }
        }

        [TestMethod("Without a user the call service is not there; after login its capabilities are pushed")]
        public void WithoutUser()
        {
            // After logout, each service job answers 404 with its own message instead of acting.
            client.Request(RequestTypes.Logout);

            Ask(RequestTypes.MakeCall, new { toNumber = "3001" }, 404, "Call service not enabled.");
            Ask(RequestTypes.GetAllCalls, null, 404, "No call found.");
            Ask(RequestTypes.GetCallServiceCapabilities, null, 404, "Call service is not available.");
            Ask(RequestTypes.GetUserServicesStatus, null, 404, "User not found.");
            Ask(RequestTypes.ParkCall, null, 404, "Call feature service is not available.");
            Ask(RequestTypes.UnparkCall, new { extension = "2001" }, 404, "Call feature service is not available.");

            // Cleared before the new login, so the capabilities wait below sees the push that this
            // login causes.
            client.Clear();
            RunningProgram.LogIn(client);
            Assert.AreEqual("Allowed", (string)client.WaitFor(ResponseTypes.CallServiceCapabilitiesChanged, c => true)["capabilities"]["voice"]);
        }
    }
}

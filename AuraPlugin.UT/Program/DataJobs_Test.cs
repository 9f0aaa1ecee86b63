/*
 * Integration tests for the plugin's data jobs: call logs, contacts, voicemail, audio devices,
 * microphone access and log export. They use one websocket client shared by the class and log in
 * before each test. Some tests rewrite the server's JSON file through ChangeServer and then wait
 * for the resulting pushes; each writes the original text back in a finally block. Some tests call
 * the plugin's singletons directly in this process: ContactManager, and the SdkWrapper from
 * ObjectFactory.
 */
using AuraPlugin.Helper;
using AuraPlugin.Shared.Classes;
using AuraPlugin.SocketHandling;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace AuraPlugin.UT.Program
{
    [TestClass]
    public class DataJobs_Test
    {
        private static TestWebSocket client;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            client = RunningProgram.Connect();
        }

        [TestInitialize]
        public void LogIn()
        {
            RunningProgram.LogIn(client);
            client.Clear();
        }

        /// <summary>A call to the number, ended at once; the id of the call log item it adds.</summary>
        private static string CallLogOfCall(string number)
        {
            // The inner MakeCall runs first; its call is ended at once, so only a call log item
            // results.
            client.Request(RequestTypes.EndCall, new { callId = (int)client.Request(RequestTypes.MakeCall, new { toNumber = number })["call"]["callId"] });
            // Only the first item of each CallLogAdd push is matched on the number.
            return (string)client.WaitFor(ResponseTypes.CallLogAdd, c => (string)c["callLogs"][0]["remoteNumber"] == number)["callLogs"][0]["callLogUniqueId"];
        }

        /// <summary>Rewrites the server's file (the stand-in reads it again while the user is registered); returns the text before.</summary>
        private static string ChangeServer(Action<JObject> change)
        {
            // The file is read, changed as a JSON tree and written back whole; callers keep the
            // returned text and write it back in a finally block.
            string text = File.ReadAllText(RunningProgram.ServerFile);
            JObject server = JObject.Parse(text);
            change(server);
            File.WriteAllText(RunningProgram.ServerFile, server.ToString());
            return text;
        }

        [TestMethod("Call logs: an ended call is added, loaded at login, listed newest first with unique ids; deleted by id among many (else 404), then all")]
        public void CallLogs()
        {
            string id = CallLogOfCall("3001");
            client.Request(RequestTypes.Logout);
            // Logging out and in again makes the plugin load the stored logs, which the
            // CallLogLoad wait below checks for the earlier id.
            RunningProgram.LogIn(client);

            Assert.AreEqual("Allowed", (string)client.WaitFor(ResponseTypes.CallLogCapabilitiesChanged, c => true)["removeCallLogsCapability"]);
            Assert.IsTrue(client.WaitFor(ResponseTypes.CallLogLoad, c => true)["callLogs"].Any(c => (string)c["callLogUniqueId"] == id));
            Assert.AreEqual("Allowed", (string)client.Request(RequestTypes.GetCallLogServiceCapabilities)["capabilities"]["removeCallLogsCapability"]);
            string newest = CallLogOfCall("3002");
            // The newest call must be first, ids must be distinct, and start times must not
            // increase. The list is compared with its own descending sort, so equal times still
            // pass.
            var logs = client.Request(RequestTypes.GetCallLogs)["callLogs"].ToList();
            Assert.AreEqual(newest, (string)logs[0]["callLogUniqueId"]);
            Assert.AreEqual(logs.Count, logs.Select(c => (string)c["callLogUniqueId"]).Distinct().Count());
            CollectionAssert.AreEqual(logs.Select(c => (long)c["startTime"]).OrderByDescending(c => c).ToList(), logs.Select(c => (long)c["startTime"]).ToList());

            // 300 ids that match nothing are sent, plus one real id. The reply is still 200, and
            // the pushed removal holds exactly the one real item.
            var manyIds = Enumerable.Range(0, 300).Select(i => "deleted-before-" + i).Append(id).ToArray();
            Assert.AreEqual(200, (int)client.Request(RequestTypes.DeleteCallLogs, new { callLogIds = manyIds })["code"]);
            client.WaitFor(ResponseTypes.CallLogRemove, c => (string)c["callLogs"].Single()["callLogUniqueId"] == id);
            var none = client.Request(RequestTypes.DeleteCallLogs, new { callLogIds = new[] { id } });
            // Once its id is gone, nothing matches the same request, so it answers 404.
            Assert.AreEqual(404, (int)none["code"]);
            Assert.AreEqual("No call logs found to delete.", (string)none["message"]);
            Assert.AreEqual(200, (int)client.Request(RequestTypes.DeleteAllCallLogs)["code"]);
            // Deleting all logs removes the newest item too, and the list is empty afterwards.
            Assert.IsTrue(client.WaitFor(ResponseTypes.CallLogRemove, c => true)["callLogs"].Any(c => (string)c["callLogUniqueId"] == newest));
            Assert.AreEqual(0, client.Request(RequestTypes.GetCallLogs)["callLogs"].Count());
        }

        [TestMethod("Contacts sorted by first, then last name; a changed contact file adds, updates and removes contacts, and renames call log items")]
        public void Contacts()
        {
            // The call log exists before the contact does, so adding the contact below has to
            // update an existing item.
            string id = CallLogOfCall("3210");
            ContactManager.GetInstance().GetContacts();
            // Adds Ann Baker with the number 3210 called above; it goes last in the contacts
            // array.
            string original = ChangeServer(s => ((JArray)s["contacts"]).Add(JObject.FromObject(new { firstName = "Ann", lastName = "Baker", phones = new[] { "3210" } })));
            try
            {
                Assert.AreEqual("Baker", (string)client.WaitFor(ResponseTypes.ContactAdd, c => true)["contacts"].Single()["lastName"]);
                var renamed = client.WaitFor(ResponseTypes.CallLogUpdate, c => c["callLogs"].Any(l => (string)l["callLogUniqueId"] == id))["callLogs"];
                // The existing call log item for 3210 now carries the new contact's full name.
                Assert.AreEqual("Ann Baker", (string)renamed.First(l => (string)l["callLogUniqueId"] == id)["remoteParticipants"][0]["displayName"]);
                var contacts = client.Request(RequestTypes.GetContacts)["data"];
                // Ann Baker comes before Ann Lee because their first names are equal and Baker <
                // Lee. Zoe Adams comes last even though Adams would sort first by last name.
                CollectionAssert.AreEqual(new[] { "Ann Baker", "Ann Lee", "Zoe Adams" }, contacts.Select(c => (string)c["displayName"]).ToArray());

                // The added contact is the last array item, so changing its last name yields an
                // update, not an add.
                ChangeServer(s => s["contacts"].Last["lastName"] = "Barker");
                Assert.AreEqual("Barker", (string)client.WaitFor(ResponseTypes.ContactUpdate, c => true)["contacts"].Single()["lastName"]);
            }
            finally
            {
                // Writing the original file back removes the added contact; the removal push is
                // checked after the finally block.
                File.WriteAllText(RunningProgram.ServerFile, original);
            }
            Assert.AreEqual("3210", (string)client.WaitFor(ResponseTypes.ContactRemove, c => true)["contacts"].Single()["phoneNumbers"][0]);
            Assert.AreEqual(2, client.Request(RequestTypes.GetContacts)["data"].Count());
        }

        [TestMethod("A contact search keeps its results when the contacts are fetched again, and ends once a search")]
        public void ContactSearch()
        {
            // Counts SearchContactDoneEvent raises while the handler is attached.
            int done = 0;
            EventHandler counted = (sender, e) => done++;
            ContactManager.GetInstance().SearchContactDoneEvent += counted;
            ContactManager.GetInstance().SearchContactWithSearchString("Lee");
            ContactManager.GetInstance().SearchContactWithSearchString("Lee");
            ContactManager.GetInstance().GetContacts();
            ContactManager.GetInstance().SearchContactDoneEvent -= counted;
            // The two searches raise the event twice and GetContacts raises it not at all, so the
            // count stays at 2.
            Assert.AreEqual(2, done);
            // The search list still holds only Ann Lee after the contacts are fetched again.
            Assert.AreEqual("Ann Lee", ContactManager.ContactSearchList.Single().DisplayName.Value);
        }

        [TestMethod("Voicemail number and status follow the server; without a voicemail number the service goes and both answer 404")]
        public void Voicemail()
        {
            // The server file starts with voicemail number 8000 and 2 new messages.
            Assert.AreEqual("8000", (string)client.Request(RequestTypes.GetVoicemailNumber)["voicemailNumber"]);
            var status = client.Request(RequestTypes.GetVoiceMessagingStatus)["vmCallsStatus"];
            Assert.IsTrue((bool)status["message_waiting"]);
            Assert.AreEqual(2, (int)status["new_message_count"]);

            // A new message count of 3 in the file is pushed as messageAccount.
            string original = ChangeServer(s => s["messageCount"] = 3);
            try
            {
                Assert.AreEqual(3, (int)client.WaitFor(ResponseTypes.VoiceMessagingStatusChanged, c => true)["messageAccount"]);
                // Without a voicemail number, the service is reported off, and both jobs then
                // answer 404.
                ChangeServer(s => s.Remove("voicemailNumber"));
                client.WaitFor(ResponseTypes.VoiceMessagingServiceStatusChanged, c => !(bool)c["serviceStatus"]);
                Assert.AreEqual(404, (int)client.Request(RequestTypes.GetVoicemailNumber)["code"]);
                var none = client.Request(RequestTypes.GetVoiceMessagingStatus);
                Assert.AreEqual(404, (int)none["code"]);
                Assert.AreEqual("No voice messaging status found.", (string)none["message"]);
            }
            finally
            {
                File.WriteAllText(RunningProgram.ServerFile, original);
            }
            // Restoring the file turns the service back on and pushes the number 8000 again.
            client.WaitFor(ResponseTypes.VoiceMessagingServiceStatusChanged, c => (bool)c["serviceStatus"]);
            Assert.AreEqual("8000", (string)client.WaitFor(ResponseTypes.VoicemailNumberChanged, c => true)["voicemail"]);
        }

        [TestMethod("Microphone and speaker: listed, selected by guid (an unknown guid answers 404), volumes kept; the audio source info follows, and a new login selects the defaults")]
        public void AudioDevices()
        {
            var before = client.Request(RequestTypes.GetAudioSourceInfo)["data"];
            string mic = (string)before["microphone_device_details"]["guid"], speaker = (string)before["speaker_device_details"]["guid"];
            // Picks any microphone other than the current one; First throws when fewer than two
            // exist.
            string otherMic = (string)client.Request(RequestTypes.GetMicrophoneDevice)["data"].First(c => (string)c["guid"] != mic)["guid"];
            // The same choice is made for the speaker.
            string otherSpeaker = (string)client.Request(RequestTypes.GetSpeakerDevices)["data"].First(c => (string)c["guid"] != speaker)["guid"];
            try
            {
                Assert.AreEqual(200, (int)client.Request(RequestTypes.SetMicrophoneDevice, new { guid = otherMic })["code"]);
                Assert.AreEqual(200, (int)client.Request(RequestTypes.SetSpeakerDevice, new { guid = otherSpeaker })["code"]);
                client.Request(RequestTypes.SetMicrophoneVolume, new { volume = 201 });
                client.Request(RequestTypes.SetSpeakerVolume, new { volume = 57 });

                Assert.AreEqual(201, (int)client.Request(RequestTypes.GetMicrophoneVolume)["data"]);
                Assert.AreEqual(57, (int)client.Request(RequestTypes.GetSpeakerVolume)["data"]);
                var after = client.Request(RequestTypes.GetAudioSourceInfo)["data"];
                Assert.AreEqual(otherMic, (string)after["microphone_device_details"]["guid"]);
                Assert.AreEqual(otherSpeaker, (string)after["speaker_device_details"]["guid"]);
                // The audio source info reflects the device and volume just set, not the ones read
                // at the start.
                Assert.AreEqual(201, (int)after["microphone_volume"]);
            }
            finally
            {
                // The new login runs even when an assertion fails, so later tests start with the
                // default devices selected.
                client.Request(RequestTypes.Logout);
                RunningProgram.LogIn(client);
            }
            var again = client.Request(RequestTypes.GetAudioSourceInfo)["data"];
            Assert.AreEqual(mic, (string)again["microphone_device_details"]["guid"], "a new login selects the default devices");
            // After the new login, the microphone volume is back to the value read at the start,
            // not 201.
            Assert.AreEqual((int)before["microphone_volume"], (int)again["microphone_volume"]);
            // A guid matching no device answers 404, for both the microphone and the speaker.
            Assert.AreEqual(404, (int)client.Request(RequestTypes.SetMicrophoneDevice, new { guid = "{unknown}" })["code"]);
            Assert.AreEqual(404, (int)client.Request(RequestTypes.SetSpeakerDevice, new { guid = "{unknown}" })["code"]);
        }

        [TestMethod("A device added, removed or made default, as Windows reports it, pushes the audio devices; the microphone records; no settings page off Windows")]
        public void AudioDevicesChangedAndMicrophone()
        {
            // Takes the NAudio notification callback held by the plugin's SdkWrapper, so calling
            // it stands in for Windows reporting a device change.
            IMMNotificationClient windows = ((SdkWrapper)ObjectFactory.Get<ISdkWrapper>()).DeviceChangeNotifier;
            foreach (Action change in new Action[] { () => windows.OnDeviceAdded("usb"), () => windows.OnDeviceRemoved("usb"),
                () => windows.OnDefaultDeviceChanged(DataFlow.Capture, Role.Communications, "usb") })
            {
                // Cleared before each change, so the wait sees the push caused by this change
                // only.
                client.Clear();
                change();
                // Each of the three changes pushes the device lists, with 2 microphones in each.
                Assert.AreEqual(2, client.WaitFor(ResponseTypes.AudioDevicesChanged, c => true)["audioDevices"]["microphone_devices"].Count());
            }

            var access = client.Request(RequestTypes.CanAccessMicrophoneWin);
            Assert.AreEqual(200, (int)access["code"]);
            Assert.AreEqual("Can access Microphone", (string)access["message"]);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // On Unix, there is no settings page to open, so the job answers 500.
                Assert.AreEqual(500, (int)client.Request(RequestTypes.openMicrophoneOSPermissionSettingWin)["code"]);
            }
        }

        [TestMethod("ExportDebugLog answers the path of a zip of the log files; a zip that cannot be written answers 500")]
        public void ExportDebugLog()
        {
            string path = (string)client.Request(RequestTypes.ExportDebugLog)["data"];

            // The zip is written inside the log directory.
            StringAssert.StartsWith(path, RunningProgram.LoggerDirectory);
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                Assert.IsTrue(zip.Entries.Any(e => e.Name == "CurrentLog.log"));
            }
            File.Delete(path);
            // A folder now sits at the path of the zip just deleted. The next export's write to
            // that path fails, as the reply below shows.
            Directory.CreateDirectory(path);
            try
            {
                var failed = client.Request(RequestTypes.ExportDebugLog);
                Assert.AreEqual(500, (int)failed["code"]);
                // The message must start with "Couldn't create archive.", two spaces and "Error -
                // ", followed by at least one character that is not '$'.
                StringAssert.Matches((string)failed["message"], new Regex(@"^Couldn't create archive\.  Error - [^$]"));
            }
            finally
            {
                // Removes the blocking folder so later exports can write there again.
                Directory.Delete(path);
            }
        }
    }
}

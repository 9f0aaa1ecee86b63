// Stand-in for the Avaya Client SDK and the Aura servers behind it: the servers' own state (parked
// calls, call journals, send-all-calls) kept for the process, and the data the tester gives them.
//
// server.json: what the PPM and voicemail servers know about the user. The tester writes it into the
// client's data directory (the directory given to ClientConfiguration; AuraPlugin passes
// Configuration.DataDirectory, "DataDirectory" under the working directory), so the path is
// <data directory>/server.json. It is read when a user is created and each time the user registers.
// Every field is optional; a missing file is an empty server (no contacts, no voicemail).
// While the user is registered the file is read again every second (ServerFile); when its text has changed
// and reads as JSON, the servers report what changed, as they notify a registered client: contacts added,
// changed or removed (a contact is known by its first e-mail address, else its first phone number) go to
// the contact watchers; call log items whose remote party now has another name in the directory are
// updated; the voicemail server reports a new number, message-waiting state or count, and the service
// coming or going with the number.
// {
//   "voicemailNumber": "8000",   // the voice messaging service is enabled only when this is given
//   "messageWaiting": true,      // message-waiting indicator
//   "messageCount": 2,           // new messages waiting
//   "passwords": { "2001": "1234" }, // where a user's password is given, the SIP server takes only that
//                                    // password or its HA1 digest (MD5 of "user:domain:password")
//   "contacts": [
//     {
//       "firstName": "Ann", "middleName": "", "lastName": "Lee",
//       "displayName": "Ann Lee",            // default: first and last name
//       "phones": ["3001"], "emails": ["ann@example.com"],
//       "title": "", "manager": "", "department": "", "company": "", "location": "",
//       "streetAddress": "", "city": "", "state": "", "country": "", "postalCode": "", "notes": "",
//       "isFavorite": false, "isVip": false
//     }
//   ]
// }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace Avaya.ClientServices
{
    internal sealed class ServerData
    {
        public const string FileName = "server.json";

        public string VoicemailNumber { get; set; }
        public bool MessageWaiting { get; set; }
        public int MessageCount { get; set; }
        public Dictionary<string, string> Passwords { get; set; } = new Dictionary<string, string>();
        public List<ContactData> Contacts { get; set; } = new List<ContactData>();

        /// <summary>The text that this data was read from: "{}" for a missing file, null when it could not be read.</summary>
        [JsonIgnore]
        public string Text { get; private set; }

        public static ServerData Load(string dataDirectory)
        {
            string path = Path.Combine(dataDirectory ?? string.Empty, FileName);
            if (!File.Exists(path))
            {
                return new ServerData { Text = "{}" };
            }
            try
            {
                string text = File.ReadAllText(path);
                ServerData data = JsonConvert.DeserializeObject<ServerData>(text) ?? new ServerData();
                data.Contacts = data.Contacts?.Where(c => c != null).ToList() ?? new List<ContactData>();
                data.Text = string.IsNullOrWhiteSpace(text) ? null : text;
                return data;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                Client.Log(LogLevel.Error, "[Server]", $"Cannot read {path}: {ex.Message}");
                return new ServerData();
            }
        }
    }

    /// <summary>Reads server.json again every second while the user is registered, and reports a changed file.</summary>
    internal sealed class ServerFile : IDisposable
    {
        private const int PollMilliseconds = 1000;

        private readonly User user;
        private readonly string dataDirectory;
        private readonly Timer timer;
        private string text;

        public ServerFile(User user, string dataDirectory, string text)
        {
            this.user = user;
            this.dataDirectory = dataDirectory;
            this.text = text;
            timer = new Timer(c => Poll(), null, PollMilliseconds, PollMilliseconds);
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        private void Poll()
        {
            if (!Monitor.TryEnter(timer))
            {
                return;
            }
            try
            {
                ServerData loaded = ServerData.Load(dataDirectory);
                ServerData before;
                if (loaded.Text == null || loaded.Text == text || (before = user.Swap(loaded)) == null)
                {
                    return;
                }
                text = loaded.Text;
                var notifier = new Notifier();
                user.ContactService.Reload(loaded.Contacts, notifier);
                user.CallLogService.ResolveNames(notifier);
                user.VoiceMessagingService.Changed(before, notifier);
                notifier.Raise();
            }
            finally
            {
                Monitor.Exit(timer);
            }
        }
    }

    internal sealed class ContactData
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public List<string> Phones { get; set; } = new List<string>();
        public List<string> Emails { get; set; } = new List<string>();
        public string Title { get; set; }
        public string Manager { get; set; }
        public string Department { get; set; }
        public string Company { get; set; }
        public string Location { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string Notes { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsVip { get; set; }
    }

    /// <summary>A call parked under an extension: the far party waits at the switch.</summary>
    internal sealed class ParkedCall
    {
        public string RemoteAddress { get; set; }
        public Call Peer { get; set; }
    }

    /// <summary>The switch and the PPM server: state shared by every client in the process.</summary>
    internal static class Switch
    {
        /// <summary>Guards all call, call log, contact and service state; events are raised outside it.</summary>
        public static readonly object Gate = new object();

        public static readonly Dictionary<string, ParkedCall> Parked = new Dictionary<string, ParkedCall>();
        public static readonly Dictionary<string, List<CallLogItem>> Journals = new Dictionary<string, List<CallLogItem>>();
        public static readonly HashSet<string> SendAllCalls = new HashSet<string>();

        private static int lastCallId;
        private static int lastLogInstanceId;

        public static int NextCallId() => Interlocked.Increment(ref lastCallId);

        public static int NextLogInstanceId() => Interlocked.Increment(ref lastLogInstanceId);

        public static List<CallLogItem> Journal(string key)
        {
            if (!Journals.TryGetValue(key, out List<CallLogItem> journal))
            {
                journal = new List<CallLogItem>();
                Journals[key] = journal;
            }
            return journal;
        }

        /// <summary>The user part of an address: no scheme ("sip:", "tel:"), no domain.</summary>
        public static string UserPart(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return string.Empty;
            }
            string value = address.Trim();
            int colon = value.IndexOf(':');
            if (colon > 0 && value.Substring(0, colon).All(char.IsLetter))
            {
                value = value.Substring(colon + 1);
            }
            int at = value.IndexOf('@');
            return (at >= 0 ? value.Substring(0, at) : value).Trim();
        }

        /// <summary>An address as a number to compare: the user part without spaces or separators.</summary>
        public static string Normalize(string address) =>
            new string(UserPart(address).Where(ch => !char.IsWhiteSpace(ch) && ch != '-' && ch != '(' && ch != ')' && ch != '.').ToArray())
                .ToLowerInvariant();

        /// <summary>The far party of a parked call hung up: the parked call is gone.</summary>
        public static void DropParkedWithPeer(Call call)
        {
            foreach (string extension in Parked.Where(p => p.Value.Peer == call).Select(p => p.Key).ToList())
            {
                Parked.Remove(extension);
            }
        }
    }
}

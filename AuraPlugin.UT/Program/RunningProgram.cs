/*
 * Starts the program's request handling once per test run and gives each test a fake WebSocket
 * client wired to it. The first Connect writes a fake server data file into a fresh temp
 * directory, points the app settings and logger at that directory, binds the UI executor to the
 * calling thread's dispatcher and initialises the request handler; later calls reuse that setup.
 * Each TestWebSocket is registered with IAppStatus and then passed to the request handler. Its
 * ReceiveAsync hands out what the test sends. Its SendAsync collects what comes back, which
 * Request and WaitFor then match by type and request id.
 */
using AuraPlugin.Helper;
using AuraPlugin.Shared;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace AuraPlugin.UT.Program
{
    /// <summary>
    /// The program's classes joined as Program.Main joins them, without the tray and the HTTP listener (Mono's
    /// cannot accept WebSockets). Clients connect as WebSocketServer connects them after the accept.
    /// </summary>
    public static class RunningProgram
    {
        /// <summary>
        /// Start stores this user and password in the server file, so LoginData's default
        /// credentials match it.
        /// </summary>
        public const string UserName = "2001";
        public const string Password = "secret";
        /// <summary>
        /// A new GUID per test run gives each run its own directory under the temp path, so runs do
        /// not share log or data files.
        /// </summary>
        public static readonly string LoggerDirectory = Path.Combine(Path.GetTempPath(), "AuraPlugin.UT-" + Guid.NewGuid());
        /// <summary>
        /// Start writes the fake server data here, in a DataDirectory folder under the directory it
        /// passes as --auraLoggerPath.
        /// </summary>
        public static readonly string ServerFile = Path.Combine(LoggerDirectory, "DataDirectory", "server.json");

        /// <summary>
        /// Null until the first Connect runs Start; after that, a non-null value marks the program
        /// as started.
        /// </summary>
        private static IRequestHandler requestHandler;

        public static TestWebSocket Connect()
        {
            // The lock makes the null check and Start one step, so two tests connecting at once
            // start the program only once; Init also finishes inside it before any Connect goes
            // on.
            lock (typeof(RunningProgram))
            {
                if (requestHandler == null)
                {
                    Start();
                }
            }
            var socket = new TestWebSocket();
            // Registering before Handle means the client already counts as connected when the
            // handler begins on it.
            ObjectFactory.Get<IAppStatus>().SocketConnected(WebSocketClientData.Instance("http://localhost", "1", socket));
            // The handling task is kept on the socket so a test can wait for or inspect the
            // handler's work on this client.
            socket.Handling = requestHandler.Handle(socket);
            return socket;
        }

        private static void Start()
        {
            // The directory must exist first, since WriteAllText does not create folders.
            Directory.CreateDirectory(Path.GetDirectoryName(ServerFile));
            File.WriteAllText(ServerFile, new JObject
            {
                ["voicemailNumber"] = "8000",
                ["messageWaiting"] = true,
                ["messageCount"] = 2,
                ["passwords"] = new JObject { [UserName] = Password },
                ["contacts"] = JArray.FromObject(new[]
                {
                    new { firstName = "Zoe", lastName = "Adams", phones = new[] { "3002" } },
                    new { firstName = "Ann", lastName = "Lee", phones = new[] { "3001" } }
                })
            }.ToString());

            var appSettingReader = ObjectFactory.Get<IAppSettingReader>();
            // The arguments are set before the reader is handed to the shared factory, so the
            // reader passed on already carries the temporary logger path.
            appSettingReader.SetCommandLineArgs(new[] { "--auraLoggerPath=" + LoggerDirectory });
            SharedFactoryObject.SetAppSettingReader(appSettingReader);
            SharedFactoryObject.SetLogger(ObjectFactory.Get<IAuraLogger>());
            // Dispatcher.CurrentDispatcher returns the dispatcher of the thread running Start,
            // creating one if needed; that thread is the first test thread to call Connect.
            ObjectFactory.Get<IUIThreadExecutor>().Init(Dispatcher.CurrentDispatcher);

            requestHandler = ObjectFactory.Get<IRequestHandler>();
            requestHandler.Init();
        }

        /// <summary>
        /// Request turns this anonymous object into the message's data through JObject.FromObject,
        /// so these property names become the JSON keys.
        /// </summary>
        public static object LoginData(string user = UserName, string secret = Password) => new
        {
            sipUsername = user,
            sipSecretKey = secret,
            sipSecretKeyType = "Password",
            sipDomain = "example.com",
            sipProxyAddress = "sm.example.com",
            sipTransport = "TLS",
            sipProxyPort = "5061"
        };

        /// <summary>
        /// Logs the user in, unless it is logged in already.
        /// </summary>
        public static void LogIn(TestWebSocket socket)
        {
            if ((int)socket.Request(RequestTypes.GetLoginStatus)["loginStatus"] != 2)
            {
                // Logout is sent and its reply awaited first, so Login always follows a completed
                // logout request, whatever the status was.
                socket.Request(RequestTypes.Logout);
                socket.Request(RequestTypes.Login, LoginData());
                // Request returns on the immediate reply; this wait makes LogIn return only once
                // an update reporting status 2 has arrived, and fails the test after 10 s
                // otherwise.
                socket.WaitFor(ResponseTypes.LoginStatusUpdate, c => (int)c["loginStatus"] == 2);
            }
        }
    }

    /// <summary>
    /// A web client's end of a WebSocket: requests go to the program, and everything the program sends to its
    /// clients is kept in order. As a real WebSocket, it hands a message over in pieces of the receive buffer's
    /// size, and completes a send later, with one send at a time.
    /// </summary>
    public class TestWebSocket : WebSocket
    {
        /// <summary>
        /// Messages from the test to the program, read by ReceiveAsync; a null entry, added by
        /// Dispose, marks the close.
        /// </summary>
        private readonly BlockingCollection<string> toProgram = new BlockingCollection<string>();
        /// <summary>
        /// Messages the program sent, parsed and in arrival order; guarded by locking the list
        /// itself, which SendAsync pulses to wake WaitFor.
        /// </summary>
        private readonly List<JObject> received = new List<JObject>();
        private WebSocketState state = WebSocketState.Open;
        /// <summary>
        /// The part of the current message not yet handed to ReceiveAsync; when it is empty, the
        /// next call takes a new message.
        /// </summary>
        private byte[] unread = new byte[0];
        /// <summary>
        /// 1 while a send is outstanding and 0 otherwise; set through Interlocked.Exchange in
        /// SendAsync.
        /// </summary>
        private int sending;

        public Task Handling { get; set; }

        /// <summary>How long a send takes, in milliseconds, as over a network.</summary>
        public int SendDelay { get; set; }

        /// <summary>
        /// NormalClosure once CloseAsync has run, and null in every other state, including
        /// CloseReceived and Aborted.
        /// </summary>
        public override WebSocketCloseStatus? CloseStatus => state == WebSocketState.Closed ? WebSocketCloseStatus.NormalClosure : (WebSocketCloseStatus?)null;
        public override string CloseStatusDescription => null;
        public override WebSocketState State => state;
        public override string SubProtocol => null;

        /// <summary>
        /// Sends a request and returns the data of the program's reply to it.
        /// </summary>
        public JObject Request(string type, object data = null, string replyType = ResponseTypes.Reply)
        {
            // A fresh id per request lets WaitFor pick this reply by responseId, even when replies
            // to other requests arrive first.
            string requestId = Guid.NewGuid().ToString();
            Send(new JObject { ["type"] = type, ["requestId"] = requestId, ["data"] = JObject.FromObject(data ?? new { }) }.ToString());
            // The match accepts any data, so the reply is chosen by type and responseId alone.
            return WaitFor(replyType, c => true, requestId);
        }

        public void Send(string message)
        {
            toProgram.Add(message);
        }

        /// <summary>
        /// The data of the first message of that type (and reply id) that matches, waiting for it up to 10 s.
        /// A message that is found is taken, so that the next call finds the next one.
        /// </summary>
        public JObject WaitFor(string type, Func<JObject, bool> match, string responseId = null)
        {
            // The deadline is fixed once, so wake-ups for messages that do not match do not
            // stretch the total wait past 10 s.
            DateTime end = DateTime.Now.AddSeconds(10);
            lock (received)
            {
                while (true)
                {
                    // Because && stops at the first false, the match function only sees the data
                    // of messages whose type and responseId already fit.
                    JObject message = received.FirstOrDefault(c => (string)c["type"] == type
                        && (responseId == null || (string)c["responseId"] == responseId)
                        && match((JObject)c["data"]));
                    if (message != null)
                    {
                        // Removing the found message keeps two waits for the same type from
                        // returning the same message.
                        received.Remove(message);
                        return (JObject)message["data"];
                    }
                    TimeSpan left = end - DateTime.Now;
                    // Monitor.Wait releases the lock until SendAsync pulses or the time left runs
                    // out; false means it timed out.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(received, left))
                    {
                        // Assert.Fail throws, which ends the loop; the text lists the types still
                        // unclaimed.
                        Assert.Fail($"No '{type}' message came; received: {string.Join(", ", received.Select(c => c["type"]))}");
                    }
                }
            }
        }

        /// <summary>
        /// Forgets what the program sent so far.
        /// </summary>
        public void Clear()
        {
            lock (received)
            {
                received.Clear();
            }
        }

        public override Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            // Task.Run keeps the blocking Take off the caller's thread.
            return Task.Run(() =>
            {
                if (unread.Length == 0)
                {
                    // Take blocks until the test sends something or Dispose adds the null marker.
                    string message = toProgram.Take();
                    if (message == null)
                    {
                        state = WebSocketState.CloseReceived;
                        return new WebSocketReceiveResult(0, WebSocketMessageType.Close, true, WebSocketCloseStatus.NormalClosure, "closed");
                    }
                    unread = Encoding.UTF8.GetBytes(message);
                }
                // A message larger than the buffer goes over in pieces: a 10-byte message read
                // with a 4-byte buffer gives 4, 4 and 2 bytes, and only the last result has
                // endOfMessage set.
                int count = Math.Min(unread.Length, buffer.Count);
                Array.Copy(unread, 0, buffer.Array, buffer.Offset, count);
                unread = unread.Skip(count).ToArray();
                return new WebSocketReceiveResult(count, WebSocketMessageType.Text, unread.Length == 0);
            });
        }

        public override Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
        {
            // Exchange sets the flag and returns its old value, so a second call while one is
            // outstanding sees 1 and gets a faulted task.
            if (Interlocked.Exchange(ref sending, 1) == 1)
            {
                return Task.FromException(new InvalidOperationException("There is already one outstanding 'SendAsync' call for this WebSocket instance."));
            }
            // Parsing happens before the method returns, so the caller may reuse its buffer at
            // once; each call must carry one whole JSON object, as pieces are not joined.
            var message = JObject.Parse(Encoding.UTF8.GetString(buffer.Array, buffer.Offset, buffer.Count));
            return Task.Run(() =>
            {
                // SendDelay defaults to 0, so sends complete at once unless a test sets it.
                Thread.Sleep(SendDelay);
                lock (received)
                {
                    received.Add(message);
                    // PulseAll wakes every waiting WaitFor, and each one checks again for its own
                    // message.
                    Monitor.PulseAll(received);
                }
                // The flag is cleared only after the message is stored, so the next send stays
                // refused until WaitFor can see this one.
                sending = 0;
            });
        }

        public override Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
        {
            state = WebSocketState.Closed;
            return Task.CompletedTask;
        }

        public override Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken) => CloseAsync(closeStatus, statusDescription, cancellationToken);

        public override void Abort()
        {
            state = WebSocketState.Aborted;
        }

        public override void Dispose()
        {
            // The null marker makes the pending or next ReceiveAsync return a Close result.
            toProgram.Add(null);
        }
    }
}

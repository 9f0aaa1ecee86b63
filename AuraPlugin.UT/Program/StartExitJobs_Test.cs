/*
 * Tests two things against the program that RunningProgram starts. The WebSocket server skips a
 * port already in use and releases its port on cancellation. Disposing the request handler raises
 * its shutdown event once per call, after which the handler is initialised again and the client is
 * logged out for the other tests.
 */
using AuraPlugin.Helper;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace AuraPlugin.UT.Program
{
    [TestClass]
    public class StartExitJobs_Test
    {
        private static TestWebSocket client;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            // Connecting starts the program on first use and gives the class one shared client.
            client = RunningProgram.Connect();
        }

        [TestMethod("The server listens on the first free port of the list, and stops and frees the port when cancelled")]
        public void ServerStartStop()
        {
            // This listener holds 61100, so the server must fall back to 61101.
            var busy = new HttpListener();
            busy.Prefixes.Add("http://localhost:61100/");
            busy.Start();
            var token = new CancellationTokenSource();
            try
            {
                Task server = ObjectFactory.Get<IWebSocketServer>().Start(new List<int> { 61100, 61101 }, token);

                // A plain HTTP GET gets a 400 response, which WebClient raises as a WebException;
                // this shows that the server answers on 61101.
                var error = Assert.ThrowsException<WebException>(() => new WebClient().DownloadString("http://localhost:61101/"));
                Assert.AreEqual(HttpStatusCode.BadRequest, ((HttpWebResponse)error.Response).StatusCode);
                token.Cancel();
                // Wait returns false if the server task has not ended within 5 s.
                Assert.IsTrue(server.Wait(TimeSpan.FromSeconds(5)));
                var again = new HttpListener();
                again.Prefixes.Add("http://localhost:61101/");
                // Start throws if the port is still taken, so success here shows the server freed
                // it.
                again.Start();
                again.Close();
            }
            finally
            {
                busy.Close();
            }
        }

        [TestMethod("Exit shuts the logged-in client down and reports it once, also when asked again")]
        public void Exit()
        {
            RunningProgram.LogIn(client);
            var requestHandler = ObjectFactory.Get<IRequestHandler>();
            int shutdowns = 0;
            EventHandler counted = (s, e) => shutdowns++;
            requestHandler.onClientShutdownCompleted += counted;
            try
            {
                requestHandler.Dispose();
                Assert.AreEqual(1, shutdowns);
                requestHandler.Dispose();
                Assert.AreEqual(2, shutdowns);
            }
            finally
            {
                requestHandler.onClientShutdownCompleted -= counted;
                // Init and the logout leave a running, logged-out handler for the other tests that
                // share the program.
                requestHandler.Init();
                client.Request(RequestTypes.Logout);
                client.WaitFor(ResponseTypes.LoginStatusUpdate, c => (int)c["loginStatus"] == 0);
            }
        }
    }
}

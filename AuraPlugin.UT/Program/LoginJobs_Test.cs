/*
 * Tests the plugin's ping, login, login status and logout jobs over one websocket client shared by
 * the class. This class logs in and out inside each test rather than before it. The login status
 * values checked are 0 after logout, 1 and then 2 during a good login, and 5 after a wrong secret.
 * The saved SIP user name is set on login and emptied on logout.
 */
using AuraPlugin.Types.Cls;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Linq;

namespace AuraPlugin.UT.Program
{
    [TestClass]
    public class LoginJobs_Test
    {
        private static TestWebSocket client;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            client = RunningProgram.Connect();
        }

        [TestMethod("Ping is answered with pong; pings sent together are each answered")]
        public void Ping()
        {
            // The third argument names the reply type to wait for, here Pong.
            var pong = client.Request(RequestTypes.Ping, null, ResponseTypes.Pong);

            Assert.AreEqual(200, (int)pong["code"]);
            Assert.IsTrue((bool)pong["success"]);

            // SendDelay is changed only for this burst and reset in the finally block, so other
            // tests send with no delay.
            client.SendDelay = 10;
            try
            {
                var requestIds = Enumerable.Range(0, 20).Select(i => Guid.NewGuid().ToString()).ToList();
                // All 20 pings are sent raw before any reply is read, each with its own requestId.
                requestIds.ForEach(id => client.Send(new JObject { ["type"] = RequestTypes.Ping, ["requestId"] = id }.ToString()));
                // Each pong is then awaited by its request id, so every ping gets its own answer.
                requestIds.ForEach(id => client.WaitFor(ResponseTypes.Pong, c => true, id));
            }
            finally
            {
                client.SendDelay = 0;
            }
        }

        [TestMethod("Login registers the user, saves the details, and loads the contacts; status and logout follow")]
        public void LoginStatusLogout()
        {
            // Starts from logged out, and clears so the status waits below see only this login's
            // pushes.
            client.Request(RequestTypes.Logout);
            client.Clear();

            var reply = client.Request(RequestTypes.Login, RunningProgram.LoginData());

            // 202 means the login has only started; its progress arrives as status pushes, 1 and
            // then 2.
            Assert.AreEqual(202, (int)reply["code"]);
            Assert.AreEqual("Login started.", (string)reply["message"]);
            client.WaitFor(ResponseTypes.LoginStatusUpdate, c => (int)c["loginStatus"] == 1);
            Assert.AreEqual(RunningProgram.UserName, (string)client.WaitFor(ResponseTypes.LoginStatusUpdate, c => (int)c["loginStatus"] == 2)["userid"]);
            Assert.AreEqual("Ann", (string)client.WaitFor(ResponseTypes.ContactLoad, c => true)["contacts"][0]["firstName"]);

            var status = client.Request(RequestTypes.GetLoginStatus);
            Assert.AreEqual(2, (int)status["loginStatus"]);
            Assert.AreEqual(RunningProgram.UserName, (string)status["loginUserName"]);
            // A second login with the same account does not log in again; it only answers with
            // this message.
            Assert.AreEqual("User already logged in with same account.", (string)client.Request(RequestTypes.Login, RunningProgram.LoginData())["message"]);
            // Reload re-reads the stored settings, so the value the plugin saved at login is seen
            // rather than an earlier copy.
            Properties.Settings.Default.Reload();
            Assert.AreEqual(RunningProgram.UserName, Properties.Settings.Default.SipUserName);

            client.Request(RequestTypes.Logout);

            client.WaitFor(ResponseTypes.LoginStatusUpdate, c => (int)c["loginStatus"] == 0);
            Assert.AreEqual(0, (int)client.Request(RequestTypes.GetLoginStatus)["loginStatus"]);
            Properties.Settings.Default.Reload();
            // Logout empties the saved user name.
            Assert.AreEqual("", Properties.Settings.Default.SipUserName);
        }

        [TestMethod("Login with a missing field is refused; a wrong secret ends in a failed login")]
        public void LoginErrors()
        {
            // No password is given, so the request is refused at once with 400 and no login
            // starts.
            var reply = client.Request(RequestTypes.Login, new { sipUsername = RunningProgram.UserName });

            Assert.AreEqual(400, (int)reply["code"]);
            Assert.AreEqual("Invalid parameters.", (string)reply["message"]);
            Assert.IsFalse((bool)reply["success"]);

            client.Request(RequestTypes.Logout);
            client.Clear();
            client.Request(RequestTypes.Login, RunningProgram.LoginData(RunningProgram.UserName, "wrong"));

            // A wrong secret still starts the login; the failure arrives later as status 5, which
            // GetLoginStatus also reports.
            client.WaitFor(ResponseTypes.LoginStatusUpdate, c => (int)c["loginStatus"] == 5);
            Assert.AreEqual(5, (int)client.Request(RequestTypes.GetLoginStatus)["loginStatus"]);
            // Logs out so the failed state is not left for the tests that follow.
            client.Request(RequestTypes.Logout);
        }
    }
}

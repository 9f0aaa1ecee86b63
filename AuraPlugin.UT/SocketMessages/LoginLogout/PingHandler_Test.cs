/*
 * Unit tests for the ping request handler. A single handler and a Ping request are built once for
 * the whole class. The test checks that HandleRequest replies with a Pong response that returns
 * the request's id and reports success with code 200.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace AuraPlugin.UT.SocketMessages.LoginLogout
{
    [TestClass]
    public class PingHandler_Test
    {
        static IRequestTypeHandler instance;
        static WebSocketRequest request;

        /// <summary>
        /// ClassInitialize runs once before all tests in the class, so instance and request are
        /// shared by every test method.
        /// </summary>
        [ClassInitialize()]
        public static void Setup(TestContext context)
        {
            instance = new PingHandler();
            request = new WebSocketRequest
            {
                type = RequestTypes.Ping
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType() => Assert.IsTrue(instance.IsMatchingHandler(request));

        [TestMethod("Validate Ping Response")]
        public void ReturnTrueOnPing()
        {
            string reqId = "ping-req-id-99";

            // All five conditions must hold: no message, code 200, success true, type Pong, and
            // responseId equal to reqId.
            Func<WebSocketResponse, bool> verification = e => 
                e.data.Value<string>("message") == null &&
                e.data.Value<int>("code") == 200 &&
                e.data.Value<bool>("success") == true &&
                e.type == ResponseTypes.Pong && e.responseId == reqId;

            // The lambda given with the request sets its requestId to reqId, the id the Pong must
            // echo.
            instance.HandleRequest(
                r => Assert.IsTrue(verification(r)),
                TestUtility.ConvertObjectToTypeAgain(request, (WebSocketRequest r) => r.requestId = reqId));
        }
    }
}

/*
 * Unit tests for GetLoginStatusHandler: each test gets a handler wired to an app-status mock and a
 * mock logger, sends a GetLoginStatus request, and checks the response passed to the callback for
 * the login status, a 200 code and the echoed request id.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using Moq;

using AuraPlugin.Types.Cls;
using AuraPlugin.UT.Helper;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Shared;
using AuraPlugin.Types.Enums;

namespace AuraPlugin.UT.SocketMessages.LoginLogout
{
    [TestClass]
    public class GetLoginStatusHandler_Test
    {
        /// <summary>
        /// These static fields are rebuilt by Setup before every test, so a setup change made in
        /// one test does not carry into the next.
        /// </summary>
        private static Mock<IAppStatus> appStatusMock = null;
        private static IRequestTypeHandler instance = null;
        private static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            appStatusMock = AppMockFactory.GetAppStatusMock(LoginStatus.NotLoggedIn);
            var logger = new Moq.Mock<IAuraLogger>();
            // Registers a mock logger in the shared factory before the handler is created, so
            // anything that logs through that factory during these tests writes to a mock.
            SharedFactoryObject.SetLogger(logger.Object);
            instance = new GetLoginStatusHandler() { appStatus = appStatusMock.Object};
            request = new WebSocketRequest() { type = RequestTypes.GetLoginStatus };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }


        [TestMethod("Not loggedin")]
        public void NotLoggedin()
        {
            var reqId = "req-id-not-loggedin";
            // Sets the request id on a JSON copy, leaving the shared request untouched; the
            // handler must echo this id back as responseId.
            var req = TestUtility.ConvertObjectToTypeAgain(request, (o) => o.requestId = reqId);

            Func<WebSocketResponse, bool> verification = (res) =>
            {
                // With the mock reporting NotLoggedIn, the response must carry loginStatus 0.
                return res.data.Value<int>("loginStatus") == 0 &&
                       res.data.Value<int>("code") == 200 &&
                       res.responseId == reqId;
            };

            instance.HandleRequest((res) =>
            {
                Assert.IsTrue(verification(res));
            }, req);
        }


        [TestMethod("Logged-In should be returned")]
        public void LoggedIn()
        {
            var reqId = "req-id-loggedIn";
            // Replaces the factory's NotLoggedIn setup for this test only; with LoggedIn the
            // expected loginStatus becomes 2.
            appStatusMock.Setup((c) => c.LoginStatus).Returns(LoginStatus.LoggedIn);
            var req = TestUtility.ConvertObjectToTypeAgain(request, (o) => o.requestId = reqId);

            Func<WebSocketResponse, bool> verification = (res) =>
            {
                return res.data.Value<int>("loginStatus") == 2 &&
                       res.data.Value<int>("code") == 200 &&
                       res.responseId == reqId;
            };

            instance.HandleRequest((res) =>
            {
                Assert.IsTrue(verification(res));
            }, req);
        }
    }
    
}

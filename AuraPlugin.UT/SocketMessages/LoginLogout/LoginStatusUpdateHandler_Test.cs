/*
 * Tests for LoginStatusUpdateHandler, which is expected to send a WebSocket push for a
 * LoginStatusEventArgs only when the new status differs from the one held in IAppStatus. Setup
 * fixes the mocked status at NotLoggedIn and puts a mock logger into SharedFactoryObject before
 * any handler runs.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using Moq;
using AuraPlugin.Shared;

namespace AuraPlugin.UT.SocketMessages.LoginLogout
{
    [TestClass]
    public class LoginStatusUpdateHandler_Test
    {
        static Mock<IAppStatus> appStatusMock;
        
        static IResponseTypeHandler instance;


        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            appStatusMock = new Mock<IAppStatus>();
            appStatusMock.Setup(c => c.LoginStatus).Returns(LoginStatus.NotLoggedIn);

            // mock logger... due to logging when status changes..
            Mock<IAuraLogger> mockLogger = new Mock<IAuraLogger>();
            SharedFactoryObject.SetLogger(mockLogger.Object);


            instance = new LoginStatusUpdateHandler
            {
                appStatus = appStatusMock.Object,
            };

        }


        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            // Outgoing handlers match on a ResponseTypes value, while the incoming handlers in the
            // other tests match on a request object.
            Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.LoginStatusUpdate));
        }


        [TestMethod("Doesn't send if same status")]
        public void SameStatus_NoSend()
        {
            // case specific setup
            bool hasCalled = false;
            // The callback sets hasCalled when the handler invokes it, and because the event's
            // status equals the mocked current status, the test expects no call at all.
            Func<WebSocketResponse, bool> verification = (res) =>
            {
                hasCalled = true;
                return res != null && res.responseId == null;
            };


            instance.HandleEvent(c => Assert.IsTrue(verification(c)), 
                                    new LoginStatusEventArgs(LoginStatus.NotLoggedIn));
            Assert.IsFalse(hasCalled);
        }

        [TestMethod("Send when Loggedin, prev was not logged-in")]
        public void DoesSendLoggedIn()
        {
            // case specific setup
            bool hasCalled = false;
            Func<WebSocketResponse, bool> verification = (res) =>
            {
                hasCalled = true;
                // A push has no request behind it, so responseId is expected to be null, and
                // loginStatus is carried as the enum's integer value.
                return res?.responseId == null
                        && res?.data.Value<int>("loginStatus") == (int)LoginStatus.LoggedIn;
            };


            instance.HandleEvent(c => Assert.IsTrue(verification(c)),
                                    new LoginStatusEventArgs(LoginStatus.LoggedIn));
            // This confirms that the callback ran, so the assertion inside it was actually
            // checked.
            Assert.IsTrue(hasCalled);
        }

    }

}

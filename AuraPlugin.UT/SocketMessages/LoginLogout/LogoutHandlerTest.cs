/*
 * Tests for LogoutHandler, which is expected to clear stored login details through
 * ISettingsHandler and, when the SDK returns user and client instances, to remove the user and
 * shut the client down before replying with code 200. Setup creates the handler once, with mocked
 * base SDK operations and a mocked settings handler, and builds a logout request with empty data.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Moq;
using static AuraPlugin.UT.Helper.AppMockFactory;


namespace AuraPlugin.UT.SocketMessages.LoginLogout
{
    [TestClass]
    public class LogoutHandlerTest
    {
        /// <summary>
        /// These mocks are static and shared across tests, so Moq call counts on them add up over
        /// every request handled in the class.
        /// </summary>
        static Mock<ISdkBaseOperations> sdkBaseOpMock;
        static Mock<ISettingsHandler> settingsHandlerMock;
        static IRequestTypeHandler instance;
        static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkBaseOpMock = GetSDKBaseOperations();
            settingsHandlerMock = GetSettingsHandler();
            instance = new LogoutHandler
            {
                sdkBaseOperations = sdkBaseOpMock.Object,
                settingsHandler = settingsHandlerMock.Object,
            };

            request = new WebSocketRequest
            {
                type = RequestTypes.Logout,
                data = new { },
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        /// <summary>
        /// Runs two logouts in a row on the same mocks, the first with no user or client instance
        /// set up and the second with both returned, and expects the SDK teardown calls only in the
        /// second.
        /// </summary>
        [TestMethod("Perform Logout when user/client instance ther or not")]
        public void UserInstanceAndClientIsNotSet()
        {
            string reqId = "logout-request-456";
            var messageReq = TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, o => o.requestId = reqId );
            Func<WebSocketResponse, bool> verification = res =>
                                                res.data.Value<string>("message") == null
                                                && res.data.Value<int>("code") == 200
                                                && res.responseId == reqId;
            instance.HandleRequest((res) =>
            {
                // The verifications run inside the callback, so the test expects ClearLoginDetails
                // and any SDK teardown to have happened before the handler sends its response.
                Assert.IsTrue(verification(res));

                //verify below called
                settingsHandlerMock.Verify(c => c.ClearLoginDetails(), Times.Once());
                sdkBaseOpMock.Verify(c => c.RemoveUser(), Times.Never());   // none here because, we have not configured
                sdkBaseOpMock.Verify(c => c.ShutdownClient(), Times.Never());   // none here because, we have not configured

            }, messageReq);


            // verify: when user instance and clients are also set..
            reqId = "logout-request-456";
            messageReq = TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, o => o.requestId = reqId);

            // mock preprequisite for this block..
            sdkBaseOpMock.Setup(c => c.GetUserInstance()).Returns(new Types.Cls.sdk_classes.AppUser());
            sdkBaseOpMock.Setup(c => c.GetClientInstance()).Returns(new Types.Cls.sdk_classes.AppClient());

            verification = res =>
                                                res.data.Value<string>("message") == null
                                                && res.data.Value<int>("code") == 200
                                                && res.responseId == reqId;
            instance.HandleRequest((res) =>
            {
                Assert.IsTrue(verification(res));

                //verify below called
                settingsHandlerMock.Verify(c => c.ClearLoginDetails(), Times.Exactly(2));
                                                      //above has been called twice in this test class
                sdkBaseOpMock.Verify(c => c.RemoveUser(), Times.Once());
                // Each teardown call is expected once, because it happens only in the second
                // logout, while ClearLoginDetails ran in both.
                sdkBaseOpMock.Verify(c => c.ShutdownClient(), Times.Once());

            }, messageReq);

        }

    }
}

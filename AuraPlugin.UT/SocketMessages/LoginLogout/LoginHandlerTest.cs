/*
 * Unit tests for LoginHandler, which reads a login request and replies through a callback with a
 * JSON payload holding message, code and success, and copies the request's requestId into
 * responseId. Setup builds the handler once, with mocked app status, SDK login, runtime data and
 * settings dependencies, and builds one base login request. Each test passes that request through
 * TestUtility.ConvertObjectToTypeAgain to make a variant, sets the mocks to a login state and
 * asserts on the response inside the callback. The mocks are static and shared by every test in
 * the class, so the tests that depend on login state set LoginStatus and the same-user check
 * themselves instead of relying on Setup.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Moq;


namespace AuraPlugin.UT.SocketMessages.LoginLogout
{
    [TestClass]
    public class LoginHandlerTest
    {
        /// <summary>
        /// These shared mocks are created once in Setup, and the handler below holds their Object
        /// instances, so a Setup call on a mock in any test also changes what the handler sees in
        /// later tests.
        /// </summary>
        static Mock<IAppStatus> appStatusMock;
        static Mock<ISdkLoginFeature> sdkLoginMock;
        static Mock<IRuntimeData> runtimeDataMock;
        static Mock<ISettingsHandler> settingsHandlerMock;

        static IRequestTypeHandler instance;
        static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            // The status starts as NotLoggedIn, and tests that need another state override
            // LoginStatus on this same mock.
            appStatusMock = AppMockFactory.GetAppStatusMock(LoginStatus.NotLoggedIn);
            sdkLoginMock = AppMockFactory.GetSdkLoginFeature();
            runtimeDataMock = AppMockFactory.GetRuntimeData();
            settingsHandlerMock = AppMockFactory.GetSettingsHandler();

            instance = new LoginHandler
            {
                appStatus = appStatusMock.Object,
                sdkLoginFeature = sdkLoginMock.Object,
                runtimeData = runtimeDataMock.Object,
                settingsHandler = settingsHandlerMock.Object,
            };


            // The base request has every SIP field filled in, with TLS transport on port 5061, and
            // tests change single fields of it instead of building a new one.
            request = new WebSocketRequest
            {
                type = RequestTypes.Login,
                data = new
                {
                    sipUsername = "user-name",
                    sipSecretKey = "sip-password",
                    sipDomain = "sip-domain",
                    sipProxyAddress = "sip-address",
                    sipTransport = "TLS",
                    sipProxyPort = "5061"
                },
            };
        }


        [TestMethod("Validate TLS is Secure, otherwise not")]
        public void TestIsSecure()
        {
            // With sipTransport "TLS" from the base request, IsSecure is expected to return true,
            // and the second case replaces the transport with a different string and expects
            // false.
            var loginData = new LoginRequestData(TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request));
            Assert.IsTrue(loginData.IsSecure());

            loginData = new LoginRequestData(TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request
                                                              , o => o.data.sipTransport = "other than TLS"));
            Assert.IsFalse(loginData.IsSecure());
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }

        [TestMethod("Check Invalid Request")]
        public void Invalid_NoPort()
        {
            string reqId = "test-req-id-99";
            // An empty sipProxyPort makes the request invalid, and the expected reply is code 400,
            // success false and the message "Invalid parameters.".
            var messageReq = TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, o => { o.requestId = reqId; o.data.sipProxyPort = ""; });
            // Response fields are read from data as JSON values by name, and responseId must equal
            // the requestId set on the request above.
            Func<WebSocketResponse, bool> verification = (res) =>
                                                res.data.Value<string>("message") == "Invalid parameters."
                                                && res.data.Value<int>("code") == 400
                                                && res.data.Value<bool>("success") == false
                                                && res.responseId == reqId;


            instance.HandleRequest((res) =>
            {
                Assert.IsTrue(verification(res));
            }, messageReq);
        }


        


        [TestMethod("Already logged-in same account")]
        public void LoggedInSameAccount()
        {
            string reqId = "already-logged-in-99";
            // LoggedIn status together with a positive same-user check is expected to give code
            // 200 with success true instead of a new login.
            appStatusMock.Setup(c => c.LoginStatus).Returns(LoginStatus.LoggedIn);
            settingsHandlerMock.Setup(c => c.IsSameUserAlreadyLoggedIn(It.IsAny<LoginRequestData>())).Returns(true);

            var messageReq = TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, o => { o.requestId = reqId; });
            Func<WebSocketResponse, bool> verification = (res) =>
                                                res.data.Value<string>("message") == "User already logged in with same account."
                                                && res.data.Value<int>("code") == 200
                                                && res.data.Value<bool>("success") == true
                                                && res.responseId == reqId;


            instance.HandleRequest((res) =>
            {
                Assert.IsTrue(verification(res));
            }, messageReq);
        }


        [TestMethod("Already logging-in with same account - in process")]
        public void SameAccountLoggingInProcess()
        {
            string reqId = "in-process-ID-99";
            // LoggingIn with the same user is expected to give code 202 and a message different
            // from the one for the logged-in case.
            appStatusMock.Setup(c => c.LoginStatus).Returns(LoginStatus.LoggingIn);
            settingsHandlerMock.Setup(c => c.IsSameUserAlreadyLoggedIn(It.IsAny<LoginRequestData>())).Returns(true);

            var messageReq = TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, o => { o.requestId = reqId; });
            Func<WebSocketResponse, bool> verification = (res) =>
                                                res.data.Value<string>("message") == "User already logging-in with same account."
                                                && res.data.Value<int>("code") == 202
                                                && res.data.Value<bool>("success") == true
                                                && res.responseId == reqId;


            instance.HandleRequest((res) =>
            {
                Assert.IsTrue(verification(res));
            }, messageReq);
        }


        [TestMethod("Not loggedin, login start now")]
        public void StartLoginProcess()
        {
            string reqId = "reqest-to-start-login";
            // The same-user check still returns true here, yet the expected reply is "Login
            // started.", so with NotLoggedIn status the test expects a new login whatever that
            // check says; the status is set here because other tests in the class set it to
            // LoggedIn or LoggingIn on the same mock.
            appStatusMock.Setup(c => c.LoginStatus).Returns(LoginStatus.NotLoggedIn);
            settingsHandlerMock.Setup(c => c.IsSameUserAlreadyLoggedIn(It.IsAny<LoginRequestData>())).Returns(true);
            
            var messageReq = TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, o => o.requestId = reqId);
            Func<WebSocketResponse, bool> verification = (res) =>
                                                res.data.Value<string>("message") == "Login started."
                                                && res.data.Value<int>("code") == 202
                                                && res.data.Value<bool>("success") == true
                                                && res.responseId == reqId;


            instance.HandleRequest((res) =>
            {
                Assert.IsTrue(verification(res));
            }, messageReq);
        }

    }
}

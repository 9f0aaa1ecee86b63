/*
 * Unit tests for GetUserServiceStatusHandler, which answers a GetUserServicesStatus request using
 * the user returned by a mocked ISdkWrapper. Setup runs before every test, so each test gets a
 * fresh mock, handler and base request, and no setups carry over between them. Each test sends the
 * base request through TestUtility.ConvertObjectToTypeAgain with its own requestId and checks the
 * reply inside the response callback. A null user gives a 404 "User not found." reply. A user with
 * both a call service and a call log service gives a 200 reply that lists one status entry per
 * service in a fixed order.
 */
using AuraPlugin.SocketHandling.RequestTypeHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace AuraPlugin.UT.SocketMessages.CallAndLogData
{
    [TestClass]
    public class GetUserServiceStatusHandler_Test
    {
        private static Mock<ISdkWrapper> sdkWrapperMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        /// <summary>
        /// This uses TestInitialize rather than ClassInitialize, so mock setups from one test never
        /// reach the next.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
            sdkWrapperMock = new Mock<ISdkWrapper>();
            instance = new GetUserServiceStatusHandler
            {
                sdkWrapper = sdkWrapperMock.Object
            };
            request = new WebSocketRequest
            {
                type = RequestTypes.GetUserServicesStatus,
                data = new
                {

                }
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType()
        {
            Assert.IsTrue(instance.IsMatchingHandler(request));
        }


        [TestMethod("No user found")]
        public void UserNotFound()
        {
            string reqId = "12345";

            // The cast selects the Returns overload that takes an AppUser value, since a bare null
            // would be ambiguous against the overloads that take a function.
            sdkWrapperMock.Setup(c => c.GetUserInstance())
            .Returns((AppUser)null);

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("User not found.", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res =>
           {

               verification(res);
           }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
           {
               r.requestId = reqId;
           }));
        }

        [TestMethod("User and Service found.")]
        public void Found()
        {
            string reqId = "get-user-service";
            // Moq can set up members of a concrete class only if they are overridable, so this
            // setup relies on GetCallServiceCapabilities being virtual. The bare object means the
            // test checks only the shape of each entry, not the contents of the capabilities.
            Mock<AppCallService> callServiceMock = new Mock<AppCallService>();
            callServiceMock.Setup(c => c.GetCallServiceCapabilities())
                .Returns(new object());

            Mock<AppCallLogService> callLogServiceMock = new Mock<AppCallLogService>();
            callLogServiceMock.Setup(c => c.GetCallLogServiceCurrentCapabilities())
                .Returns(new object());

            // One service is enabled and the other is disabled with a reason, so the test covers
            // both ways a status string is produced.
            AppUser user = new AppUser
            {
                CallServiceStatus = new AppServiceStatus
                {
                    IsEnabled = true
                },
                CallLogServiceStatus = new AppServiceStatus
                {
                    IsEnabled = false,
                    DisabledReason = Avaya.ClientServices.ServiceStatus.DisabledReasons.ServiceDisableByAdmin
                },
                CallService = callServiceMock.Object,
                CallLogService = callLogServiceMock.Object
            };

            sdkWrapperMock.Setup(c => c.GetUserInstance())
                .Returns(user);

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("User services capabilities.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res =>
            {

                verification(res);

                // Entries arrive as an array with the call service first and the call log service
                // second, and each entry has exactly three properties.
                JArray services = res.data.Value<JArray>("capabilities");
                Assert.AreEqual(2, services.Count);
                JToken callService = services[0];
                JToken callLogService = services[1];
                Assert.AreEqual(3, callService.Count());
                // An enabled service reports the literal status "Enabled".
                Assert.AreEqual("Enabled", callService["status"]);
                Assert.AreEqual("callService", callService["name"]);
                Assert.AreEqual(3, callLogService.Count());
                // A disabled service reports the name of its DisabledReason value instead, here
                // ServiceDisableByAdmin.
                Assert.AreEqual("ServiceDisableByAdmin", callLogService["status"]);
                Assert.AreEqual("callLogService", callLogService["name"]);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
            }));
        }

    }
}

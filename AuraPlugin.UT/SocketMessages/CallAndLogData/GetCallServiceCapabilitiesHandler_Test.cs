/*
 * Unit tests for GetCallServiceCapabilitiesHandler that drive it through a mocked ISdkWrapper,
 * where the result of GetUserInstance decides the reply. One mock, one handler and one base
 * request are built once for the class and shared by both tests, so each test runs its own Setup
 * on the mock before calling HandleRequest. Each call passes the base request through
 * TestUtility.ConvertObjectToTypeAgain with a callback that sets requestId. The response callback
 * then checks message, code, success and that responseId echoes that id. One test covers the 404
 * reply and the other covers the 200 reply carrying voice and video capabilities.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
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
    public class GetCallServiceCapabilitiesHandler_Test
    {
        /// <summary>
        /// These fields are static and created once in Setup, so a Moq setup made by one test stays
        /// in force until another test replaces it.
        /// </summary>
        private static Mock<ISdkWrapper> sdkWrapperMock;
        private static IRequestTypeHandler instance;
        private static WebSocketRequest request;

        [ClassInitialize()]
        public static void Setup(TestContext context)
        {
            sdkWrapperMock = new Mock<ISdkWrapper>();
            instance = new GetCallServiceCapabilitiesHandler
            {
                sdkWrapper = sdkWrapperMock.Object
            };
            // Only the type and an empty data object are set here, because each test fills in its
            // own requestId on a converted copy.
            request = new WebSocketRequest
            {
                type = RequestTypes.GetCallServiceCapabilities,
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
        [TestMethod("Call Service not found.")]
        public void CallServiceNotFound()
        {

            string reqId = "no-user-no-service";
            AppUser userToReturn = null;

            // Returns takes a lambda, so userToReturn is read on every call, and reassigning it
            // below changes what the handler receives without a new setup.
            sdkWrapperMock.Setup(c => c.GetUserInstance())
                .Returns(() => userToReturn);

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("Call service is not available.", res.data.Value<string>("message"));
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

            // A user whose CallService is left unset must still get the same 404 reply as no user
            // at all.
            userToReturn = new AppUser();
            instance.HandleRequest(res =>
            {
                verification(res);
                // Confirms the mock handed out this exact instance, so the 404 comes from the
                // missing call service and not from a null user.
                Assert.AreEqual(userToReturn,sdkWrapperMock.Object.GetUserInstance());

            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r => {
                r.requestId = reqId;
            }));

        }

        [TestMethod("Call Service found and capabilities returned")]
        public void FoundAndReturn()
        {

            string reqId = "call-service-capabilties";
            // Replaces any earlier setup on the shared mock with a user whose call service allows
            // both VoIP calling and video.
            sdkWrapperMock.Setup(c => c.GetUserInstance())
                .Returns(() =>
            new AppUser
            {
                CallService = new AppCallService
                {
                    VoIPCallingCapability = new AppCapability
                    {
                        Allowed = true
                    },
                    VideoCapability = new AppCapability
                    {
                        Allowed = true
                    }
                }
            });

            void verification(WebSocketResponse res)
            {
                Assert.AreEqual("'Call Service' capabilities.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            }

            instance.HandleRequest(res =>
            {
                verification(res);

                JObject capabilities = res.data.Value<JObject>("capabilities");
                // The capabilities object must hold exactly two keys, voice and video.
                Assert.AreEqual(2, capabilities.Count);
                Assert.IsTrue(capabilities.ContainsKey("voice"));
                Assert.IsTrue(capabilities.ContainsKey("video"));
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, r =>
            {
                r.requestId = reqId;
            }));
        }
    }
}

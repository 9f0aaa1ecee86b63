/*
 * Tests RecoverRemoteCallHandler on its own, with ISdkCallFeature mocked, through four outcomes. A
 * missing call gives 404, and a call whose join capability is denied gives 403 with the denial
 * reason. An allowed join that fails gives code 0 with the exception's message, and a successful
 * join gives 200. Each test sets up GetCallToRecover again on the shared static mock, and Moq uses
 * the latest matching setup. The checks run inside the response callback handed to HandleRequest.
 */
using Avaya.ClientServices;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Newtonsoft.Json.Linq;
using System;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class RecoverRemoteCallHandler_Test
    {
        static Mock<ISdkCallFeature> sdkCallFeatureMock;
        static IRequestTypeHandler instance;
        static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // The handler gets the mock through its sdkCallFeature property.
            instance = new RecoverRemoteCallHandler() { sdkCallFeature=sdkCallFeatureMock.Object };
            // The data starts empty; each test adds callId 1 and its own requestId through the
            // lambda passed to ConvertObjectToTypeAgain.
            request = new WebSocketRequest()
            {
                type = RequestTypes.RecoverRemoteCall,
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


        [TestMethod("call not found with id 1")]
        public void CallNotFound()
        {
            string reqId = "req#787878";

            // The null is cast to AppCall so the overload taking a value is chosen; the lookup
            // then yields no call for any id.
            sdkCallFeatureMock.Setup(c => c.GetCallToRecover(It.IsAny<int>())).Returns((AuraPlugin.Types.Cls.sdk_classes.AppCall)null);
            Action<WebSocketResponse> verification = (res) =>
            {
                // The message names the requested id, 1.
                Assert.AreEqual("No call found with id: 1", res.data.Value<string>("message"));
                Assert.AreEqual(404, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));


        }


        [TestMethod("Call found but not Capabilty")]
        public void FoundButNoCapability()
        {
            string reqId = "found-but-no-capability";

            // The returned call has no SDK call behind it, only a join capability that is denied.
            sdkCallFeatureMock.Setup(c => c.GetCallToRecover(It.IsAny<int>())).Returns((int callId) =>
            {
                return new AppCall()
                {
                    JoinCapability = new AppCapability()
                    {
                        Allowed=false,
                        DenialReason=CapabilityDenialReason.InsufficientPermission
                    }
                };
            });

            Action<WebSocketResponse> verification = (res) =>
            {
                // The denial reason appears in the message under its enum name.
                Assert.AreEqual("Join is not allowed: InsufficientPermission.", res.data.Value<string>("message"));
                Assert.AreEqual(403, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));

        }

        [TestMethod("Allowed but failed")]
        public void AllowedFailed()
        {
            var reqId = "allowed-failed";

            var mockCall = new Mock<Call>();
            // Join calls the given callback at once with Failed and an exception whose Message is
            // the text asserted below.
            mockCall.Setup(c => c.Join(It.IsAny<Action<JoinStatus, CallFailureException>>())).Callback<Action<JoinStatus, CallFailureException>>(cb => cb(JoinStatus.Failed, Mock.Of<CallFailureException>(e => e.Message == "Call recovery failed.")));
            sdkCallFeatureMock.Setup(c => c.GetCallToRecover(It.IsAny<int>())).Returns((int callId) =>
            {

                return new AppCall(mockCall.Object)
                {
                    JoinCapability = new AppCapability()
                    {
                        Allowed = true
                    }
                };
            });

            Action<WebSocketResponse> verification = (res) =>
            {
                Assert.AreEqual("Call recovery failed.", res.data.Value<string>("message"));
                // A failed join is expected to report code 0, unlike the 404 and 403 of the
                // earlier cases.
                Assert.AreEqual(0, res.data.Value<int>("code"));
                Assert.IsFalse(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));

        }


        [TestMethod("Allowed and success")]
        public void AllowedSuccess()
        {
            var reqId = "allowed-success";

            var mockCall = new Mock<Call>();
            // Here the callback gets Successful and no exception.
            mockCall.Setup(c => c.Join(It.IsAny<Action<JoinStatus, CallFailureException>>())).Callback<Action<JoinStatus, CallFailureException>>(cb => cb(JoinStatus.Successful, null));
            sdkCallFeatureMock.Setup(c => c.GetCallToRecover(It.IsAny<int>())).Returns((int callId) =>
            {
                return new AppCall(mockCall.Object)
                {
                    JoinCapability = new AppCapability()
                    {
                        Allowed = true
                    }
                };
            });
            

            Action<WebSocketResponse> verification = (res) =>
            {
                // The success reply carries its own fixed message and code 200, with success true.
                Assert.AreEqual("Call recovered.", res.data.Value<string>("message"));
                Assert.AreEqual(200, res.data.Value<int>("code"));
                Assert.IsTrue(res.data.Value<bool>("success"));
                Assert.AreEqual(reqId, res.responseId);
            };

            instance.HandleRequest((res) =>
            {
                verification(res);
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>(request, (r) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            }));

        }


    }
}

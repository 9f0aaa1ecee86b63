/*
 * Unit tests for the handler that reports whether the voice messaging service is enabled. The
 * handler reads the current user through an injected ISdkWrapper, which the tests replace with a
 * Moq mock. With no user, the send callback must never run. With a user, the sent "serviceStatus"
 * must match IsEnabled, checked first for true and then for false on the same user.
 */
using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using System;

namespace AuraPlugin.UT.SocketMessages.CallHandle
{
    [TestClass]
    public class VoiceMessagingServiceStatusChangedHandler_Test
    {
        /// <summary>
        /// The mock is created again before each test, so a GetUserInstance setup made in one test
        /// does not carry into the next.
        /// </summary>
        static  Mock<ISdkWrapper> sdkWrapperMock;
        static IResponseTypeHandler instance;
        static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            sdkWrapperMock = new Mock<ISdkWrapper>();
            // The wrapper is set through the sdkWrapper property, so the handler uses the mock
            // instead of a real SDK.
            instance = new VoiceMessagingServiceStatusChangedHandler
            {
                sdkWrapper = sdkWrapperMock.Object
            };
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType() => Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.VoiceMessagingServiceStatusChanged));

        [TestMethod("No user found, no event dispatch.")]
        public void NoUserNoCall()
        {
            // A null user is the case in which the handler must send nothing.
            sdkWrapperMock.Setup(sdk => sdk.GetUserInstance()).Returns((AppUser)null);

            bool called = false;
            Action<WebSocketResponse> sendMessage = (WebSocketResponse res) =>
            {
                called = true;
                Assert.Fail("Should not be called.");
            };
            
            instance.HandleEvent(sendMessage, EventArgs.Empty);
            // Both the Fail inside the callback and this flag confirm that no message was sent.
            Assert.IsFalse(called);
        }

        [TestMethod("Sending right status")]
        public void EnableDisableStatusSend()
        {
            var fakeUser = new Mock<AppUser>();
            fakeUser.Object.VoiceMessagingServiceStatus = new AppServiceStatus
            {
                IsEnabled = true
            };

            // The mock returns the same AppUser object on every call, so changing its status later
            // affects the next HandleEvent.
            sdkWrapperMock.Setup(sdk => sdk.GetUserInstance()).Returns(fakeUser.Object);

            bool called = false;
            Action<WebSocketResponse, bool> verification = (WebSocketResponse res, bool expectedValue) =>
                {
                    called = true;
                    Assert.AreEqual(1, res.data.Count);
                    Assert.IsTrue(res.data.ContainsKey("serviceStatus"));
                    Assert.AreEqual(null, res.responseId);
                    Assert.AreEqual(expectedValue, res.data.Value<bool>("serviceStatus"));
                };

            instance.HandleEvent(res => verification(res, true), EventArgs.Empty);
            Assert.IsTrue(called);
            // Clears the flag so the second check can only pass if the second HandleEvent sends a
            // message.
            called = false;

            fakeUser.Object.VoiceMessagingServiceStatus = new AppServiceStatus
            {
                IsEnabled = false
            };

            // Changing the status by itself must not trigger a send; only HandleEvent does.
            Assert.IsFalse(called);
            instance.HandleEvent(res => verification(res, false), EventArgs.Empty);
            Assert.IsTrue(called);
        }
    }
}

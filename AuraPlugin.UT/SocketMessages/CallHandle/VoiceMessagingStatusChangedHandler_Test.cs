/*
 * Unit tests for the handler that forwards a message-waiting change. HandleEvent receives a flag
 * and an account name in VoiceMessagingStatusChangedEventArgs, and the callback checks that both
 * come back as the only two fields of the response data, with no response id.
 */
using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace AuraPlugin.UT.SocketMessages.CallHandle
{
    [TestClass]
    public class VoiceMessagingStatusChangedHandler_Test
    {
        static IResponseTypeHandler instance;
        static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            // TestInitialize builds a new handler before each test.
            instance = new VoiceMessagingStatusChangedHandler();
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType() => Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.VoiceMessagingStatusChanged));

        [TestMethod("send status correctly")]
        public void SendStatusAndValidateIt()
        {
            var messageAccount = "random-message-account";
            Action<WebSocketResponse> sendMessage = (WebSocketResponse res) =>
            {
                // Exactly two keys are allowed, so any extra field in the output fails the test.
                Assert.AreEqual(2, res.data.Count);
                Assert.IsTrue(res.data.ContainsKey("messageWaiting"));
                Assert.IsTrue(res.data.ContainsKey("messageAccount"));
                // No request goes into HandleEvent, so responseId stays null.
                Assert.AreEqual(null, res.responseId);
                Assert.IsTrue(res.data.Value<bool>("messageWaiting"));
                Assert.AreEqual(messageAccount, res.data.Value<string>("messageAccount"));
            };

            // True is passed as the waiting flag, which the callback expects to see as
            // "messageWaiting".
            instance.HandleEvent(sendMessage, new VoiceMessagingStatusChangedEventArgs(true, messageAccount));
        }
    }
}

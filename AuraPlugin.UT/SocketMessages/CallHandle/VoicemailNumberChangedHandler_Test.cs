/*
 * Unit tests for the handler that sends a new voicemail number. It is fed ten StringEventArgs in
 * turn, and each resulting response must hold only "voicemail" set to that same string, with no
 * response id.
 */
using AuraPlugin.SocketHandling.OutgoingHandlers;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Linq;

namespace AuraPlugin.UT.SocketMessages.CallHandle
{
    [TestClass]
    public class VoicemailNumberChangedHandler_Test
    {
        static IResponseTypeHandler instance;
        static WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            // A new handler is built before each test method.
            instance = new VoicemailNumberChangedHandler();
        }

        [TestMethod("Is Matching Request Type")]
        public void MatchingRequestType() => Assert.IsTrue(instance.IsMatchingHandler(ResponseTypes.VoicemailNumberChanged));

        [TestMethod("changed number returned correctly.")]
        public void ReturnCorrect()
        {
            Action<WebSocketResponse, string> verification = (WebSocketResponse res, string vmNumber) =>
            {
                Assert.AreEqual(1, res.data.Count);
                Assert.IsTrue(res.data.ContainsKey("voicemail"));
                Assert.AreEqual(null, res.responseId);
                Assert.AreEqual(vmNumber, res.data.Value<string>("voicemail"));
            };

            // Ten values, 0 to 9, give the numbers "dummy-number-0" to "dummy-number-9".
            var values = Enumerable.Range(0, 10);
            foreach (var index in values)
            {
                // vmNumber is declared inside the loop, so each lambda captures its own value
                // rather than one shared variable.
                string vmNumber = $"dummy-number-{index}";
                instance.HandleEvent(res => verification(res, vmNumber), new StringEventArgs(vmNumber));
            }
        }
    }
}

/*
 * Tests that AppStatus raises OnPropertyChanged only when a stored value actually changes, with
 * the changed property's name. Each raised name is recorded in a list, so counts can be checked
 * after every setter call. Login status gates the extension number: it is not stored while the
 * status stays NotLoggedIn, is stored on logging in, and remains after logging out.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using AuraPlugin;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Enums;
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AuraPlugin.UT.Others
{
    [TestClass]
    public class AppStatus_Test
    {
        private Mock<IAuraLogger> loggerMock;
        private AppStatus instance;
        private WebSocketRequest request;

        [TestInitialize]
        public void Setup()
        {
            loggerMock = new Mock<IAuraLogger>();
            // The logger is injected through a settable member. The mock has no setups and is
            // never verified; it only supplies a non-null logger.
            instance = new AppStatus {
                logger = loggerMock.Object
            };
        }

        [TestMethod("Login Status")]
        public void LoginStatusDefaultAndSet()
        {
            var changedPropName = new List<string>();
            // A named local function is used so the same delegate can be unsubscribed at the end
            // of the test.
            void OnChanged(object sender, PropertyChangedEventArgs e) => changedPropName.Add(e.PropertyName);
            instance.OnPropertyChanged += OnChanged;
            Assert.AreEqual(LoginStatus.NotLoggedIn, instance.LoginStatus);
            Assert.AreEqual(null, instance.ExtensionNo);

            // The status is unchanged, so nothing is raised and the extension is not stored
            // either; it stays null.
            instance.SetLoginStatus(LoginStatus.NotLoggedIn, "different-extension-no");
            Assert.AreEqual(0, changedPropName.Count);
            Assert.AreEqual(LoginStatus.NotLoggedIn, instance.LoginStatus);
            Assert.AreEqual(null, instance.ExtensionNo);

            // Changing to LoggedIn with a new extension raises two events, one per property.
            instance.SetLoginStatus(LoginStatus.LoggedIn, "different-extension-no");
            Assert.AreEqual(2, changedPropName.Count);
            Assert.AreEqual(1, changedPropName.Count(c => c == "ExtensionNo"));
            Assert.AreEqual(1, changedPropName.Count(c => c == "LoginStatus"));
            Assert.AreEqual(LoginStatus.LoggedIn, instance.LoginStatus);
            Assert.AreEqual("different-extension-no", instance.ExtensionNo);

            // Only LoginStatus is raised. The extension passed equals the stored one, no
            // ExtensionNo event follows, and the stored number remains.
            instance.SetLoginStatus(LoginStatus.NotLoggedIn, "different-extension-no");
            Assert.AreEqual(3, changedPropName.Count);
            Assert.AreEqual(1, changedPropName.Count(c => c == "ExtensionNo"));
            Assert.AreEqual(2, changedPropName.Count(c => c == "LoginStatus"));
            Assert.AreEqual(LoginStatus.NotLoggedIn, instance.LoginStatus);
            Assert.AreEqual("different-extension-no", instance.ExtensionNo);
            instance.OnPropertyChanged -= OnChanged;
        }

        [TestMethod("Mute Status")]
        public void MuteStatusSetAndGet()
        {
            var changedPropName = new List<string>();
            void OnChanged(object sender, PropertyChangedEventArgs e) => changedPropName.Add(e.PropertyName);
            instance.OnPropertyChanged += OnChanged;
            Assert.AreEqual(MuteStatus.Unknown, instance.MuteStatus);
            Assert.AreEqual(null, instance.ExtensionNo);

            instance.SetMuteStatus(MuteStatus.Muted);
            Assert.AreEqual(1, changedPropName.Count);
            Assert.AreEqual(MuteStatus.Muted, instance.MuteStatus);

            // Repeating the current value raises nothing, so the count stays at 1.
            instance.SetMuteStatus(MuteStatus.Muted);
            Assert.AreEqual(1, changedPropName.Count);
            Assert.AreEqual(1, changedPropName.Count(c => c == "MuteStatus"));
            Assert.AreEqual(MuteStatus.Muted, instance.MuteStatus);

            // A real change raises again, bringing the count to 2.
            instance.SetMuteStatus(MuteStatus.Unmuted);
            Assert.AreEqual(2, changedPropName.Count);
            Assert.AreEqual(2, changedPropName.Count(c => c == "MuteStatus"));
            Assert.AreEqual(MuteStatus.Unmuted, instance.MuteStatus);
            instance.OnPropertyChanged -= OnChanged;
        }
    }
}

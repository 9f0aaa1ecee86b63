/*
 * Exercises SharedSoftphoneInfoManager with MSTest. The tests cover registering managers under a
 * session Guid and the reference count that follows, property values with their null and length
 * limits, and SharedInfoUpdated reaching another manager of the same session. They also cover the
 * release of session data by the last UnregisterClient and the MAX_CLIENTS limit. Two managers
 * given the same Guid see one set of values and one count, which several tests rely on. Event
 * waits use a five-second timeout so a missing event fails instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace SharedSoftphoneInfo.Tests
{
    [TestClass]
    public class SharedSoftphoneInfoManagerTests
    {
        [TestMethod]
        public void RegisterClient_NewSessionTakesASlot_SameSessionAddsAReference()
        {
            Guid session = Guid.NewGuid();
            using (var first = new SharedSoftphoneInfoManager())
            using (var second = new SharedSoftphoneInfoManager())
            {
                // The first registration of a new session returns true with count 1. A second
                // manager on the same Guid raises the count read through first to 2, so
                // ReferenceCount belongs to the session rather than to the manager.
                Assert.IsTrue(first.RegisterClient(session));
                Assert.AreEqual(1, first.ReferenceCount);

                Assert.IsTrue(second.RegisterClient(session));
                Assert.AreEqual(2, first.ReferenceCount);
            }
        }

        [TestMethod]
        public void Properties_SetValues_ReadBack()
        {
            using (var manager = new SharedSoftphoneInfoManager())
            {
                manager.RegisterClient(Guid.NewGuid());

                manager.SoftphoneName = "Aura";
                manager.SoftphoneVersion = new Version(8, 1, 4);
                manager.IsSoftphoneConnected = true;
                manager.IsSoftphoneReady = true;
                manager.AudioInputDeviceName = "Microphone";
                manager.AudioOutputDeviceName = "Speaker";
                manager.CallControlDeviceName = "Headset";

                Assert.AreEqual("Aura", manager.SoftphoneName);
                Assert.AreEqual(new Version(8, 1, 4), manager.SoftphoneVersion);
                Assert.IsTrue(manager.IsSoftphoneConnected);
                Assert.IsTrue(manager.IsSoftphoneReady);
                Assert.AreEqual("Microphone", manager.AudioInputDeviceName);
                Assert.AreEqual("Speaker", manager.AudioOutputDeviceName);
                Assert.AreEqual("Headset", manager.CallControlDeviceName);
            }
        }

        [TestMethod]
        public void SetProperty_OtherManagerOfTheSession_ReceivesSharedInfoUpdated()
        {
            Guid session = Guid.NewGuid();
            using (var updated = new AutoResetEvent(false))
            using (var alsoUpdated = new AutoResetEvent(false))
            using (var writer = new SharedSoftphoneInfoManager())
            using (var reader = new SharedSoftphoneInfoManager())
            {
                writer.RegisterClient(session);
                reader.RegisterClient(session);
                // Two handlers, each with its own event, check that every subscriber is called,
                // not only the first.
                reader.SharedInfoUpdated += (sender, e) => updated.Set();
                reader.SharedInfoUpdated += (sender, e) => alsoUpdated.Set();

                writer.SoftphoneName = "Aura";

                Assert.IsTrue(updated.WaitOne(TimeSpan.FromSeconds(5)));
                Assert.IsTrue(alsoUpdated.WaitOne(TimeSpan.FromSeconds(5)));
                Assert.AreEqual("Aura", reader.SoftphoneName);
            }
        }

        [TestMethod]
        public void UnregisterClient_DropsTheReference_LastOneFreesTheSessionData()
        {
            Guid session = Guid.NewGuid();
            using (var first = new SharedSoftphoneInfoManager())
            using (var second = new SharedSoftphoneInfoManager())
            {
                first.RegisterClient(session);
                second.RegisterClient(session);
                first.SoftphoneName = "Aura";

                // The count goes 2, then 1 after second leaves, then 0 after first. Re-registering
                // the same Guid starts again at 1 with SoftphoneName null, so the earlier "Aura"
                // was freed with the last reference.
                second.UnregisterClient();
                Assert.AreEqual(1, first.ReferenceCount);

                first.UnregisterClient();
                second.RegisterClient(session);
                Assert.AreEqual(1, second.ReferenceCount);
                Assert.IsNull(second.SoftphoneName);
            }
        }

        [TestMethod]
        public void NotRegistered_PropertiesAndSubscriptionThrow_UnregisterDoesNothing()
        {
            using (var manager = new SharedSoftphoneInfoManager())
            {
                // Before RegisterClient, reading or writing a property and subscribing all throw
                // InvalidOperationException.
                Assert.ThrowsException<InvalidOperationException>(() => manager.SoftphoneName);
                Assert.ThrowsException<InvalidOperationException>(() => manager.IsSoftphoneReady = true);
                Assert.ThrowsException<InvalidOperationException>(() => manager.SharedInfoUpdated += (sender, e) => { });

                // Unregistering a manager that never registered must not throw; the test passes
                // only if this call returns.
                manager.UnregisterClient();
            }
        }

        [TestMethod]
        public void RegisterClient_EmptyIdOrAlreadyRegistered_Throws()
        {
            using (var manager = new SharedSoftphoneInfoManager())
            {
                // Guid.Empty is refused as an argument. A manager that is already registered
                // refuses a second id even when it differs.
                Assert.ThrowsException<ArgumentException>(() => manager.RegisterClient(Guid.Empty));

                manager.RegisterClient(Guid.NewGuid());
                Assert.ThrowsException<InvalidOperationException>(() => manager.RegisterClient(Guid.NewGuid()));
            }
        }

        [TestMethod]
        public void Names_LongerThanMaxNameLength_Throw()
        {
            // The limit is inclusive: exactly MAX_NAME_LENGTH characters is accepted, and one more
            // is rejected by every name property.
            string longest = new string('a', SharedSoftphoneInfoManager.MAX_NAME_LENGTH);
            string tooLong = longest + "a";
            using (var manager = new SharedSoftphoneInfoManager())
            {
                manager.RegisterClient(Guid.NewGuid());

                manager.SoftphoneName = longest;
                Assert.AreEqual(longest, manager.SoftphoneName);
                Assert.ThrowsException<ArgumentOutOfRangeException>(() => manager.SoftphoneName = tooLong);
                Assert.ThrowsException<ArgumentOutOfRangeException>(() => manager.AudioInputDeviceName = tooLong);
                Assert.ThrowsException<ArgumentOutOfRangeException>(() => manager.AudioOutputDeviceName = tooLong);
                Assert.ThrowsException<ArgumentOutOfRangeException>(() => manager.CallControlDeviceName = tooLong);
                // The rejected sets leave the earlier value in place.
                Assert.AreEqual(longest, manager.SoftphoneName);
            }
        }

        [TestMethod]
        public void NullValues_NameAndVersionThrow_DeviceNamesBecomeEmpty()
        {
            using (var manager = new SharedSoftphoneInfoManager())
            {
                manager.RegisterClient(Guid.NewGuid());

                // SoftphoneName and SoftphoneVersion refuse null, while the three device names
                // turn null into an empty string.
                Assert.ThrowsException<ArgumentNullException>(() => manager.SoftphoneName = null);
                Assert.ThrowsException<ArgumentNullException>(() => manager.SoftphoneVersion = null);

                manager.AudioInputDeviceName = null;
                manager.AudioOutputDeviceName = null;
                manager.CallControlDeviceName = null;
                Assert.AreEqual(string.Empty, manager.AudioInputDeviceName);
                Assert.AreEqual(string.Empty, manager.AudioOutputDeviceName);
                Assert.AreEqual(string.Empty, manager.CallControlDeviceName);
            }
        }

        [TestMethod]
        public void RegisterClient_NoFreeSlot_ReturnsFalseAndValuesAreNotKept()
        {
            var managers = new List<SharedSoftphoneInfoManager>();
            try
            {
                // Each of the MAX_CLIENTS managers gets its own new session and each registration
                // must succeed, so the test expects no slot to be taken when it starts.
                for (int i = 0; i < SharedSoftphoneInfoManager.MAX_CLIENTS; i++)
                {
                    var manager = new SharedSoftphoneInfoManager();
                    managers.Add(manager);
                    Assert.IsTrue(manager.RegisterClient(Guid.NewGuid()));
                }
                var extra = new SharedSoftphoneInfoManager();
                managers.Add(extra);

                Assert.IsFalse(extra.RegisterClient(Guid.NewGuid()));
                // After a failed RegisterClient, setting a property does not throw, unlike the
                // never-registered case. The value is not kept: it reads back null and the count
                // is 0.
                extra.SoftphoneName = "Aura";
                Assert.IsNull(extra.SoftphoneName);
                Assert.AreEqual(0, extra.ReferenceCount);
            }
            finally
            {
                // Runs even when an assertion throws, so every manager made here, including extra,
                // is disposed.
                managers.ForEach(manager => manager.Dispose());
            }
        }
    }
}

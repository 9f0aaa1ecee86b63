/*
 * Shows two SharedSoftphoneInfoManager instances joined to one session Guid. A subscription
 * attempted before RegisterClient is caught as an InvalidOperationException, both managers
 * register, the first sets every value and the second reads them back. After the second's
 * UnregisterClient the first is checked again. Each wait is bounded by EventTimeout, so the
 * program prints false instead of hanging when an expected SharedInfoUpdated does not arrive.
 */
using System;
using System.Threading;

namespace SharedSoftphoneInfo.Example
{
    /// <summary>
    /// Two managers of the same client session share the softphone data and notify each other of changes.
    /// </summary>
    public static class Program
    {
        private static readonly TimeSpan EventTimeout = TimeSpan.FromSeconds(5);

        public static int Main()
        {
            Guid session = Guid.NewGuid();
            var firstUpdated = new AutoResetEvent(false);
            var secondUpdated = new AutoResetEvent(false);

            using (var first = new SharedSoftphoneInfoManager())
            using (var second = new SharedSoftphoneInfoManager())
            {
                // Subscribing before RegisterClient throws InvalidOperationException, which the
                // catch prints; the handler is added again once registered.
                try
                {
                    first.SharedInfoUpdated += (sender, e) => firstUpdated.Set();
                }
                catch (InvalidOperationException ex)
                {
                    Console.WriteLine("subscribe before RegisterClient: " + ex.Message);
                }

                Console.WriteLine("first.RegisterClient: " + first.RegisterClient(session));
                first.SharedInfoUpdated += (sender, e) => firstUpdated.Set();
                Console.WriteLine("first subscribed to SharedInfoUpdated");

                Console.WriteLine("second.RegisterClient (same session): " + second.RegisterClient(session));
                // Prints whether first's handler fired after the second registration, along with
                // the session's reference count as seen through first.
                Console.WriteLine("first received SharedInfoUpdated: " + firstUpdated.WaitOne(EventTimeout)
                    + ", ReferenceCount=" + first.ReferenceCount);
                second.SharedInfoUpdated += (sender, e) => secondUpdated.Set();
                Console.WriteLine("second subscribed to SharedInfoUpdated");

                first.SoftphoneName = "Aura softphone";
                first.SoftphoneVersion = new Version(8, 1, 4);
                first.IsSoftphoneConnected = true;
                first.IsSoftphoneReady = true;
                first.AudioInputDeviceName = "Headset microphone";
                first.AudioOutputDeviceName = "Headset earphone";
                first.CallControlDeviceName = "Headset buttons";
                Console.WriteLine("first set name, version, connected, ready and device names");
                Print("first reads", first);

                // An AutoResetEvent keeps at most one pending signal, so the several property
                // changes above count as one signal here.
                Console.WriteLine("second received SharedInfoUpdated: " + secondUpdated.WaitOne(EventTimeout));
                Print("second reads", second);

                second.UnregisterClient();
                Console.WriteLine("second.UnregisterClient; first received SharedInfoUpdated: "
                    + firstUpdated.WaitOne(EventTimeout) + ", ReferenceCount=" + first.ReferenceCount);
            }
            Console.WriteLine("both managers disposed");
            return 0;
        }

        private static void Print(string who, SharedSoftphoneInfoManager manager)
        {
            Console.WriteLine("{0}: name='{1}' version={2} connected={3} ready={4}",
                who, manager.SoftphoneName, manager.SoftphoneVersion, manager.IsSoftphoneConnected, manager.IsSoftphoneReady);
            Console.WriteLine("{0}: input='{1}' output='{2}' call control='{3}'",
                who, manager.AudioInputDeviceName, manager.AudioOutputDeviceName, manager.CallControlDeviceName);
        }
    }
}

/*
 * Runs a console walk-through of a HID device abstraction against an in-memory headset. Main takes
 * the headset's telephony collection and checks that it reports the hook-switch button as an input
 * usage. It then subscribes a handler that mirrors each hook-switch change onto an LED output,
 * opens the collection and simulates a press. Last, it marks the headset as removed, so the next
 * output call throws DeviceRemovedException, and disposes the device. MemoryHeadset owns one
 * TelephonyCollection: presses flow from the headset into the collection, and the collection reads
 * the headset's IsRemoved flag before each guarded call.
 */
using System;
using System.Collections.ObjectModel;

namespace UsbHidDeviceInterface.Example
{
    /// <summary>
    /// A caller of the interfaces: it opens the telephony collection of a headset, lights the off-hook LED
    /// when the hook switch is pressed and meets DeviceRemovedException once the headset is unplugged.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// TelephonyPage and HookSwitch must equal TelephonyCollection's own constants, because its
        /// HasUsage and RaiseButton compare against those values; the two LED numbers are only
        /// printed back by SetHidButtonOutput.
        /// </summary>
        private const int TelephonyPage = 0x0B;
        private const int HookSwitch = 0x20;
        private const int LedPage = 0x08;
        private const int OffHookLed = 0x17;

        public static int Main()
        {
            var headset = new MemoryHeadset();
            IUsbHidDevice device = headset;
            // Index 0 is the only entry, since MemoryHeadset builds its list from the telephony
            // collection alone.
            ITopLevelCollection telephony = device.TopLevelCollections[0];
            Console.WriteLine("device: {0} (VID 0x{1:X4}, PID 0x{2:X4}), collection {3}",
                device.Name, device.VendorId, device.ProductId, telephony.DevicePath);

            // Only page 0x0B, usage 0x20, UsageButton and InputReport together give true; any
            // other page, usage, usage type or report type gives false and Main returns 1 without
            // subscribing or opening.
            bool hasHookSwitch = telephony.HasUsage(TelephonyPage, HookSwitch, UsageType.UsageButton, ReportType.InputReport);
            Console.WriteLine("HasUsage(telephony, hook switch, button, input): " + hasHookSwitch);
            if (!hasHookSwitch)
            {
                return 1;
            }

            // Subscribed before Press, because RaiseButton invokes only the handlers present at
            // that moment.
            telephony.ButtonInputReceived += (sender, e) =>
            {
                Console.WriteLine("ButtonInputReceived: page 0x{0:X2} usage 0x{1:X2} value {2}",
                    e.UsageInfo.UsagePage, e.UsageInfo.Usage, e.Value);
                // Runs inside the Press call and before Unplug, so the removal check passes and
                // the headset prints the LED change, e.g. page 0x08 usage 0x17 set to True.
                telephony.SetHidButtonOutput(LedPage, OffHookLed, e.Value);
            };
            // Must come before Press: RaiseButton drops presses while the collection is closed, so
            // without Open the handler would never run.
            Console.WriteLine("Open: " + telephony.Open());

            // The event is raised synchronously within this call, so both the handler's line and
            // the LED line are printed before Unplug.
            headset.Press(HookSwitch, true);

            // Sets only the removal flag; the collection stays open and its handler stays
            // subscribed, but every call guarded by ThrowIfRemoved now throws.
            headset.Unplug();
            try
            {
                telephony.SetHidButtonOutput(LedPage, OffHookLed, false);
            }
            catch (DeviceRemovedException)
            {
                Console.WriteLine("SetHidButtonOutput after unplug: DeviceRemovedException");
            }
            // Disposal still succeeds after unplugging, because it only closes the collection and
            // Close does no removal check.
            device.Dispose();
            return 0;
        }
    }

    /// <summary>
    /// An in-memory headset with one telephony top-level collection.
    /// </summary>
    public class MemoryHeadset : IUsbHidDevice
    {
        private readonly TelephonyCollection telephony;

        public MemoryHeadset()
        {
            // The collection gets this instance so that its ThrowIfRemoved can read IsRemoved on
            // each guarded call.
            telephony = new TelephonyCollection(this);
            TopLevelCollections = new ReadOnlyCollection<ITopLevelCollection>(new ITopLevelCollection[] { telephony });
        }

        public bool IsRemoved { get; private set; }

        public string Name => "Memory headset";

        public int VendorId => 0x1234;

        public int ProductId => 0x0001;

        public ReadOnlyCollection<ITopLevelCollection> TopLevelCollections { get; }

        public Version FirmwareVersion => throw new NotSupportedException();

        public string SerialNumber => throw new NotSupportedException();

        public string DeviceInstanceId => throw new NotSupportedException();

        public bool IsMsLyncCertified => throw new NotSupportedException();

        public bool HasGnProtocolSupport => throw new NotSupportedException();

        public void Press(int usage, bool value)
        {
            // A usage other than the hook switch, or a press while the collection is closed, is
            // dropped inside RaiseButton with no event.
            telephony.RaiseButton(usage, value);
        }

        public void Unplug()
        {
            // Only the flag changes here; nothing is raised, so the removal shows up only when the
            // next guarded call on the collection throws.
            IsRemoved = true;
            Console.WriteLine("headset unplugged");
        }

        public bool HasUsage(int mainUsagePage, int usagePage, int usage, UsageType usageType, ReportType reportType) => throw new NotSupportedException();

        public void SetHidButtonOutput(int mainUsagePage, int usagePage, int usage, bool value) => throw new NotSupportedException();

        public void SetHidValueArrayOutput(int mainUsagePage, int usagePage, int usage, byte[] value) => throw new NotSupportedException();

        public bool GetHidButtonFeature(int mainUsagePage, int usagePage, int usage) => throw new NotSupportedException();

        public void SetHidButtonFeature(int mainUsagePage, int usagePage, int usage, bool value) => throw new NotSupportedException();

        public void Dispose()
        {
            // Disposing the device closes its collection.
            telephony.Dispose();
        }
    }

    /// <summary>
    /// The telephony collection: a hook switch button as input; button outputs are printed.
    /// </summary>
    public class TelephonyCollection : ITopLevelCollection
    {
        /// <summary>
        /// Typed ushort to fill MainUsagePage and the ButtonUsage entry; comparisons with the int
        /// parameters in HasUsage and RaiseButton widen them.
        /// </summary>
        private const ushort TelephonyPage = 0x0B;
        private const ushort HookSwitch = 0x20;

        private readonly MemoryHeadset parent;

        public TelephonyCollection(MemoryHeadset parent)
        {
            this.parent = parent;
            // This single entry is also the UsageInfo instance handed to every ButtonInputReceived
            // event by RaiseButton.
            InputButtonUsages = new ReadOnlyCollection<ButtonUsage>(new[] { new ButtonUsage { UsagePage = TelephonyPage, Usage = HookSwitch, IsAbsolute = true } });
        }

        public event EventHandler<HidButtonInputEventArgs> ButtonInputReceived;

        public event EventHandler<HidValueArrayInputEventArgs> ValueArrayInputReceived
        {
            // Both accessors discard the handler, so subscribing to value-array input has no
            // effect and the event is never raised.
            add { }
            remove { }
        }

        public string DevicePath => "memory://headset/telephony";

        public ushort MainUsagePage => TelephonyPage;

        public string MainUsagePageName => "Telephony";

        public ReadOnlyCollection<ButtonUsage> InputButtonUsages { get; }

        public ReadOnlyCollection<ButtonUsage> OutputButtonUsages => throw new NotSupportedException();

        public ReadOnlyCollection<ValueUsage> InputValueUsages => throw new NotSupportedException();

        public ReadOnlyCollection<ValueUsage> OutputValueUsages => throw new NotSupportedException();

        public ReadOnlyCollection<ButtonUsage> FeatureButtonUsages => throw new NotSupportedException();

        public ReadOnlyCollection<ValueUsage> FeatureValueUsages => throw new NotSupportedException();

        public IUsbHidDevice ParentDevice => parent;

        public bool IsOpen { get; private set; }

        public bool Open()
        {
            // Removal is checked first, so opening an unplugged headset throws instead of
            // returning false; otherwise it returns true.
            ThrowIfRemoved();
            IsOpen = true;
            return true;
        }

        public void Close()
        {
            // No removal check, so Close and Dispose still work after unplugging.
            IsOpen = false;
        }

        public bool HasUsage(int usagePage, int usage, UsageType usageType, ReportType reportType)
        {
            ThrowIfRemoved();
            // Matches one usage only: for example (0x0B, 0x20, UsageButton, InputReport) gives
            // true, while (0x0B, 0x20, UsageButton, OutputReport) gives false.
            return usageType == UsageType.UsageButton && reportType == ReportType.InputReport
                && usagePage == TelephonyPage && usage == HookSwitch;
        }

        public void SetHidButtonOutput(int usagePage, int usage, bool value)
        {
            ThrowIfRemoved();
            // Nothing is stored: the output is only printed, so repeated calls with the same value
            // print again.
            Console.WriteLine("headset: output page 0x{0:X2} usage 0x{1:X2} set to {2}", usagePage, usage, value);
        }

        public bool IsButtonUsageAbsolute(int usagePage, int usage, ReportType reportType) => throw new NotSupportedException();

        public void SetHidValueArrayOutput(int usagePage, int usage, byte[] value) => throw new NotSupportedException();

        public bool GetHidButtonFeature(int usagePage, int usage) => throw new NotSupportedException();

        public void SetHidButtonFeature(int usagePage, int usage, bool value) => throw new NotSupportedException();

        public void SetHidButtonInputInternalStateToOn(int usagePage, int usage) => throw new NotSupportedException();

        public void Dispose()
        {
            Close();
        }

        internal void RaiseButton(int usage, bool value)
        {
            // Both checks are needed: closed collections and other usages raise nothing. The value
            // is passed through unchanged, so a release (false) is raised too.
            if (IsOpen && usage == HookSwitch)
            {
                var args = new HidButtonInputEventArgs { MainUsagePage = MainUsagePage, UsageInfo = InputButtonUsages[0], Value = value };
                // Handlers run synchronously on the caller's thread, inside Press.
                ButtonInputReceived?.Invoke(this, args);
            }
        }

        private void ThrowIfRemoved()
        {
            // Reads the parent's flag on every call, so no separate notice is needed when the
            // headset is unplugged.
            if (parent.IsRemoved)
            {
                throw new DeviceRemovedException();
            }
        }
    }
}

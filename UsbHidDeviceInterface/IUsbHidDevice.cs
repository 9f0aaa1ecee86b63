using System;
using System.Collections.ObjectModel;

namespace UsbHidDeviceInterface
{
    /// <summary>
    /// A device exposing its top-level collections. Per-usage methods take an extra mainUsagePage
    /// ahead of the usage arguments.
    /// </summary>
    public interface IUsbHidDevice : IDisposable
    {
        /// <summary>
        /// Gets the product string.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the USB VendorID of this device.
        /// </summary>
        int VendorId { get; }

        /// <summary>
        /// Gets the USB ProductID of this device.
        /// </summary>
        int ProductId { get; }

        /// <summary>
        /// Gets the firmware version of this device.
        /// </summary>
        /// <value>
        /// The firmware version reported by the device via Vendor Specific
        /// HID protocol or null, if the device does not support this mechanism.
        /// </value>
        Version FirmwareVersion { get; }

        /// <summary>
        /// Gets the USB serial number of this device.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the unique device ID for this device.
        /// </summary>
        string DeviceInstanceId { get; }

        /// <summary>
        /// Gets a value that indicates whether this device is Lync certified.
        /// </summary>
        bool IsMsLyncCertified { get; }

        /// <summary>
        /// Gets a value that indicates whether this device supports the Vendor Specific
        /// Protocol extensions.
        /// </summary>
        bool HasGnProtocolSupport { get; }

        /// <summary>
        /// Each entry's ParentDevice refers back to this device.
        /// </summary>
        ReadOnlyCollection<ITopLevelCollection> TopLevelCollections { get; }

        /// <summary>
        /// mainUsagePage corresponds to ITopLevelCollection.MainUsagePage. The remaining arguments
        /// mirror the same-named methods on that interface.
        /// </summary>
        bool HasUsage(int mainUsagePage, int usagePage, int usage, UsageType usageType, ReportType reportType);

        void SetHidButtonOutput(int mainUsagePage, int usagePage, int usage, bool value);

        void SetHidValueArrayOutput(int mainUsagePage, int usagePage, int usage, Byte[] value);

        bool GetHidButtonFeature(int mainUsagePage, int usagePage, int usage);

        void SetHidButtonFeature(int mainUsagePage, int usagePage, int usage, bool value);
    }
}

using System;
using System.Collections.ObjectModel;

namespace UsbHidDeviceInterface
{
    /// <summary>
    /// One top-level collection of a device, identified by DevicePath and MainUsagePage. It is
    /// disposable, so release it when done.
    /// </summary>
    public interface ITopLevelCollection : IDisposable
    {
        event EventHandler<HidButtonInputEventArgs> ButtonInputReceived;

        event EventHandler<HidValueArrayInputEventArgs> ValueArrayInputReceived;

        string DevicePath { get; }

        UInt16 MainUsagePage { get; }

        string MainUsagePageName { get; }

        ReadOnlyCollection<ButtonUsage> InputButtonUsages { get; }

        ReadOnlyCollection<ButtonUsage> OutputButtonUsages { get; }

        ReadOnlyCollection<ValueUsage> InputValueUsages { get; }

        ReadOnlyCollection<ValueUsage> OutputValueUsages { get; }

        ReadOnlyCollection<ButtonUsage> FeatureButtonUsages { get; }

        ReadOnlyCollection<ValueUsage> FeatureValueUsages { get; }

        /// <summary>
        /// Points back to the device whose TopLevelCollections list this collection.
        /// </summary>
        IUsbHidDevice ParentDevice { get; }

        bool IsOpen { get; }

        /// <summary>
        /// Success is reported as a bool, and IsOpen exposes the current state.
        /// </summary>
        bool Open();

        void Close();

        /// <summary>
        /// Usage page and usage are taken as int here but held as UInt16 in ButtonUsage and
        /// ValueUsage.
        /// </summary>
        bool HasUsage(int usagePage, int usage, UsageType usageType, ReportType reportType);

        bool IsButtonUsageAbsolute(int usagePage, int usage, ReportType reportType);

        /// <summary>
        /// Output usages are only ever set; there is no getter for them here.
        /// </summary>
        void SetHidButtonOutput(int usagePage, int usage, bool value);

        void SetHidValueArrayOutput(int usagePage, int usage, Byte[] value);

        /// <summary>
        /// Feature buttons, unlike output usages, can be both read and written.
        /// </summary>
        bool GetHidButtonFeature(int usagePage, int usage);

        void SetHidButtonFeature(int usagePage, int usage, bool value);

        /// <summary>
        /// Note: This is a special-purpsoe functions that brute-force sets the internal state
        /// of the specified HID button input usage to ON.  This is used, for example, to force
        /// the system (including the Lync client) to believe that the mute button on a headset
        /// is ON when the headset is opened.
        /// 
        /// Ideally, this function should not be accessible to normal programs.
        /// </summary>
        void SetHidButtonInputInternalStateToOn(int usagePage, int usage);
    }
}

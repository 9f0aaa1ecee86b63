/*
 * Event data for a HID value-array input: the main usage page, the value usage and its raw bytes.
 */
using System;

namespace UsbHidDeviceInterface
{
    public class HidValueArrayInputEventArgs : EventArgs
    {
        public UInt16 MainUsagePage { get; set; }
        public ValueUsage UsageInfo { get; set; }
        public Byte[] Value { get; set; }
    }
}

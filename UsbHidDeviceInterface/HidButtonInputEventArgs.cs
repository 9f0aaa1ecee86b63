/*
 * Event data for a HID button input: the main usage page, the button usage and its boolean value.
 */
using System;

namespace UsbHidDeviceInterface
{
    public class HidButtonInputEventArgs : EventArgs
    {
        public UInt16 MainUsagePage { get; set; }
        public ButtonUsage UsageInfo { get; set; }
        public bool Value { get; set; }
    }
}

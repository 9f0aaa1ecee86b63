/*
 * Mutable record identifying one HID button usage by report ID, usage page, usage and absolute
 * flag.
 */
using System;

namespace UsbHidDeviceInterface
{
    public class ButtonUsage
    {
        public Byte ReportId { get; set; }
        public UInt16 UsagePage { get; set; }
        public UInt16 Usage { get; set; }
        public bool IsAbsolute { get; set; }
    }
}

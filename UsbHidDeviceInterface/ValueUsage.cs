/*
 * Mutable record describing one HID value usage by report ID, usage kind, usage page, usage,
 * absolute flag and value size in bytes.
 */
using System;

namespace UsbHidDeviceInterface
{
    public class ValueUsage
    {
        public Byte ReportId { get; set; }
        public UsageType UsageType { get; set; }
        public UInt16 UsagePage { get; set; }
        public UInt16 Usage { get; set; }
        public bool IsAbsolute { get; set; }
        public int ValueBytes { get; set; }
    }
}

/*
 * Names the three HID report kinds: input, output and feature.
 */
namespace UsbHidDeviceInterface
{
    public enum ReportType
    {
        InputReport,
        OutputReport,
        FeatureReport
    }
}

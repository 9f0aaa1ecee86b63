/*
 * Names the three HID usage kinds: button, single value and value array.
 */
namespace UsbHidDeviceInterface
{
    public enum UsageType
    {
        UsageButton,
        UsageValue,
        UsageValueArray
    }
}

/*
 * Exception type derived from ApplicationException that carries no extra data.
 */
using System;

namespace UsbHidDeviceInterface
{
    public class DeviceRemovedException : ApplicationException
    {
        public DeviceRemovedException()
        {
        }
    }
}

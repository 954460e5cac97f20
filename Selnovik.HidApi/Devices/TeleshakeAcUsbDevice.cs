/*
 * Wraps a HID device that must read in blocking mode: asking for non-blocking mode throws
 * NotSupportedException before the base class is called.
 */
using Selnovik.HidApi.Services;

namespace Selnovik.HidApi.Devices
{
    using System;

    public class TeleshakeAcUsbDevice : HidDevice
    {
        public TeleshakeAcUsbDevice(IHidDeviceBuilder hidDeviceBuilder)
        : base(hidDeviceBuilder)
        {
        }

        public override void SetNotBlocking(bool notblocking = true)
        {
            if (notblocking)
            {
                throw new NotSupportedException("Teleshake AC USB not supporting nonblocking HID read.");
            }

            // Reached only when notblocking is false.
            base.SetNotBlocking(notblocking);
        }
    }
}

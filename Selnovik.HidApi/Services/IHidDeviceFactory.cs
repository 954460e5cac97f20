/*
 * Contract that turns native HID device info into a HidDevice instance.
 */
using Selnovik.HidApi.Devices;
using Selnovik.HidApi.Native;

namespace Selnovik.HidApi.Services
{
    public interface IHidDeviceFactory
    {
        HidDevice GetDevice(HidApiTypes.HID_DEVICE_INFO deviceInfo);
    }
}

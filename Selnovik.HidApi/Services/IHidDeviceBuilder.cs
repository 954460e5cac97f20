/*
 * Takes native HID device info through a write-only property or by reference in Build.
 */
using Selnovik.HidApi.Native;

namespace Selnovik.HidApi.Services
{
    public interface IHidDeviceBuilder
    {
        HidApiTypes.HID_DEVICE_INFO DeviceInfo { set; }
        void Build(ref HidApiTypes.HID_DEVICE_INFO deviceInfo);
    }
}

/*
 * Holds a device-info struct set by the factory and copies it into the caller's struct on Build,
 * rejecting a null or empty path.
 */
using System;
using Selnovik.HidApi.Native;

namespace Selnovik.HidApi.Services
{
    public sealed class HidDeviceBuilder : IHidDeviceBuilder
    {
        private HidApiTypes.HID_DEVICE_INFO _deviceInfo;

        public HidApiTypes.HID_DEVICE_INFO DeviceInfo { set => _deviceInfo = value; }

        /// <summary>
        /// Until DeviceInfo has been set, the stored struct is the default one with a null path, so
        /// Build throws.
        /// </summary>
        public void Build(ref HidApiTypes.HID_DEVICE_INFO deviceInfo)
        {
            deviceInfo = _deviceInfo;

            if (string.IsNullOrEmpty(deviceInfo.path))
            {
                throw new ArgumentNullException(nameof(deviceInfo.path), "Set valid path.");
            }
        }
    }
}

using Selnovik.HidApi.Devices;
using Selnovik.HidApi.Services.Search;

namespace Selnovik.HidApi
{
    using System.Collections.Generic;

    public interface IHidDeviceDispatcher
    {
        /// <summary>Contains all HidDevices found with the bespoken vendor and product id.</summary>
        Dictionary<string, IHidDevice> HidDeviceMap { get; }

        /// <summary>Opens all devices and creates a IHidDevice for each device.</summary>
        /// <param name="fromDb">Out the box devices are not enough. So vendor and product ids from database are added.</param>
        /// <returns>A list of IHidDevices.</returns>
        Dictionary<string, IHidDevice> SearchDevices(bool fromDb = false);

        /// <summary>Opens all devices and creates a IHidDevice for each device.</summary>
        /// <param name="vendorId">VID</param>
        /// <param name="productId">PID</param>
        /// <returns>A list of IHidDevices.</returns>
        Dictionary<string, IHidDevice> SearchDevices(ushort vendorId, ushort productId);

        /// <summary>Opens all devices and creates a IHidDevice for each device.</summary>
        /// <param name="deviceDefinitions">Cluster of VID and PID. Ready to use with repo.</param>
        /// <returns>A list of IHidDevices.</returns>
        Dictionary<string, IHidDevice> SearchDevices(IEnumerable<DeviceDefinition> deviceDefinitions);

        /// <summary>Open a device and add it to the HidDeviceMap.</summary>
        /// <param name="path">Path to the device which has been get via HidEnumerate().</param>
        /// <param name="message">Error message. May be empty.</param>
        /// <returns>Newly generated HidDevice.</returns>
        IHidDevice OpenDevice(string path, out string message);
    }
}

/*
 * Contract for a device search that runs as a Task over a set of device definitions, with a
 * string-keyed device map and a parameterless change event.
 */
using Selnovik.HidApi.Devices;
using Selnovik.HidApi.Services.Search;

namespace Selnovik.HidApi
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IHidDevicePlugAndPlayDispatcher
    {
        Dictionary<string, IHidDevice> HidDeviceMap { get; }

        event Action HidDevicesCollectionChanged;

        Task ContinuousDeviceSearch(
            IEnumerable<DeviceDefinition> deviceDefinitions, 
            int clockInMilliSeconds = 2000);
    }
}

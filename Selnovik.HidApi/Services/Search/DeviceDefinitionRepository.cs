/*
 * Supplies the fixed table from vendor/product pairs to the device classes the factory can build,
 * with two pairs mapped to the same class. Each Get returns a new dictionary, so one caller's
 * changes don't reach another.
 */
using System;
using System.Collections.Generic;
using Selnovik.HidApi.Devices;

namespace Selnovik.HidApi.Services.Search
{
    public class DeviceDefinitionRepository : IDeviceDefinitionRepository
    {
        public IDictionary<DeviceDefinition, Type> Get()
        {
            return new Dictionary<DeviceDefinition, Type>
            {
                {new DeviceDefinition(0xC251, 0x3702), typeof(TeleshakeAcUsbDevice) },
                {new DeviceDefinition(0x34CE, 0x3702), typeof(TeleshakeAcUsbDevice) },
                {new DeviceDefinition(0x03EB, 0x2023), typeof(StcMtcDevice) },
            };
        }
    }
}

/*
 * Turns a native device-info record into a device object by looking up its vendor/product pair in
 * the repository's table and constructing the matching device class around the shared builder. A
 * pair that is missing, or mapped to any other type, ends in KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Selnovik.HidApi.Devices;
using Selnovik.HidApi.Native;
using Selnovik.HidApi.Services.Search;

namespace Selnovik.HidApi.Services
{
    public class HidDeviceFactory : IHidDeviceFactory
    {
        private readonly IDictionary<DeviceDefinition, Type> _hidDeviceFactoryMap;
        private readonly IHidDeviceBuilder _hidDeviceBuilder;

        public HidDeviceFactory(IHidDeviceBuilder hidDeviceBuilder,
            IDeviceDefinitionRepository deviceDefinitionRepository)
        {
            this._hidDeviceBuilder = hidDeviceBuilder;
            // The table is read once here, so later results of the repository don't reach this
            // factory.
            _hidDeviceFactoryMap = deviceDefinitionRepository.Get();
        }

        public HidDevice GetDevice(HidApiTypes.HID_DEVICE_INFO deviceInfo)
        {
            // The builder is one shared instance; setting it here overwrites the info left by the
            // previous call, and the new device receives that same instance.
            _hidDeviceBuilder.DeviceInfo = deviceInfo;

            // Lookup works because DeviceDefinition compares by value, so a freshly built key
            // finds the repository entry.
            var deviceDefinition = new DeviceDefinition(deviceInfo.vendor_id, deviceInfo.product_id);

            if (_hidDeviceFactoryMap.ContainsKey(deviceDefinition))
            {
                if (_hidDeviceFactoryMap[deviceDefinition] == typeof(StcMtcDevice))
                {
                    return new StcMtcDevice(_hidDeviceBuilder, new HidMsgCrcService(), new StcMtcDeviceSplitMessageWriter());
                }

                if (_hidDeviceFactoryMap[deviceDefinition] == typeof(TeleshakeAcUsbDevice))
                {
                    return new TeleshakeAcUsbDevice(_hidDeviceBuilder);
                }
            }

            throw new KeyNotFoundException($"Unknown {deviceDefinition}");
        }
    }
}

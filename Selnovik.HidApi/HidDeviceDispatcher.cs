/*
 * Finds attached HID devices by walking the native enumeration list for each vendor/product pair.
 * Every entry is turned into a device object through the factory and stored in a map keyed by the
 * device path. The static Search builds its own repository, factory and builder and runs an
 * all-device search. Callers search first and then open a device by a path taken from that map,
 * because OpenDevice only knows paths found by the latest search.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Selnovik.HidApi.Devices;
using Selnovik.HidApi.Native;
using Selnovik.HidApi.Services;
using Selnovik.HidApi.Services.Search;

namespace Selnovik.HidApi
{
    public sealed class HidDeviceDispatcher : IHidDeviceDispatcher
    {
        private readonly IHidDeviceFactory _hidDeviceFactory;
        private readonly IDeviceDefinitionRepository _deviceDefinitionRepository;
        /// <summary>
        /// Cleared at the start of every search, so it holds only the devices of the last call; the
        /// same instance is returned to callers, so a later search changes a map they already hold.
        /// </summary>
        public Dictionary<string, IHidDevice> HidDeviceMap { get; } = new Dictionary<string, IHidDevice>();

        public HidDeviceDispatcher(IHidDeviceFactory hidDeviceFactory, IDeviceDefinitionRepository deviceDefinitionRepository)
        {
            _hidDeviceFactory = hidDeviceFactory;
            _deviceDefinitionRepository = deviceDefinitionRepository;
        }

        public static Dictionary<string, IHidDevice> Search()
        {
            var deviceDefinitionRepository = new DeviceDefinitionRepository();
            return new HidDeviceDispatcher(new HidDeviceFactory(new HidDeviceBuilder(), deviceDefinitionRepository), deviceDefinitionRepository).SearchDevices();
        }

        public IHidDevice OpenDevice(string path, out string message)
        {
            if (this.HidDeviceMap.ContainsKey(path))
            {
                // The message comes from the device's own Open and is passed back unchanged; the
                // device is returned whatever that message says.
                message = HidDeviceMap[path].Open();

                return HidDeviceMap[path];
            }

            throw new KeyNotFoundException("Unknown Key: '" + path + "'");
        }

        public Dictionary<string, IHidDevice> SearchDevices(bool fromDb = false)
        {
            // With fromDb set, every pair listed in the repository is enumerated instead of all
            // devices.
            if (fromDb)
                return SearchDevices(_deviceDefinitionRepository.Get().Keys);

            // A 0/0 pair goes to the native enumeration, which hidapi treats as matching any
            // device; the factory throws for any device whose pair the repository doesn't list,
            // and that exception leaves this search.
            var deviceDefinitions = new List<DeviceDefinition> { new DeviceDefinition(0, 0) };

            return SearchDevices(deviceDefinitions);
        }

        public Dictionary<string, IHidDevice> SearchDevices(IEnumerable<DeviceDefinition> deviceDefinitions)
        {
            HidDeviceMap.Clear();

            Search(deviceDefinitions);

            return HidDeviceMap;
        }

        public Dictionary<string, IHidDevice> SearchDevices(ushort vendorId, ushort productId)
        {
            return SearchDevices(new List<DeviceDefinition>
            {
                new DeviceDefinition(vendorId, productId)
            });
        }

        private void Search(IEnumerable<DeviceDefinition> deviceDefinitions)
        {
            foreach (var deviceDefinition in deviceDefinitions)
            {
                var headPtr = HidApiDeclarations.HidEnumerate(deviceDefinition.VendorId, deviceDefinition.ProductId);

                var deviceInfoPtr = headPtr;

                if (deviceInfoPtr != IntPtr.Zero)
                {
                    do
                    {
                        // Copies the native node into a managed struct; its next pointer links to
                        // the following node and is zero at the end of the list.
                        var deviceInfo = Marshal.PtrToStructure<HidApiTypes.HID_DEVICE_INFO>(deviceInfoPtr);
                        HidDevice device = _hidDeviceFactory.GetDevice(deviceInfo);

                        // Indexer assignment, so a path reported twice, for example under two
                        // overlapping definitions, keeps the later device instead of throwing.
                        HidDeviceMap[deviceInfo.path] = device;


                        deviceInfoPtr = deviceInfo.next;
                    } while (deviceInfoPtr != IntPtr.Zero);
                }

                // The list is released once per definition, after all of its nodes have been
                // copied, so no pointer into it is used afterwards.
                HidApiDeclarations.HidFreeEnumeration(headPtr);
            }
        }
    }
}

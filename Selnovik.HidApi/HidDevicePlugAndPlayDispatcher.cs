/*
 * Polls the native HID enumeration on a background task in an endless loop to keep a map of
 * connected devices current. Each pass enumerates every given vendor/product pair and opens and
 * adds each device whose path is new. It then disposes and removes those whose path no longer
 * appears, raising HidDevicesCollectionChanged for each change. The returned task never completes
 * normally; it ends only if an exception escapes the loop, such as the factory rejecting an
 * unknown pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Selnovik.HidApi.Devices;
using Selnovik.HidApi.Native;
using Selnovik.HidApi.Services;
using Selnovik.HidApi.Services.Search;

namespace Selnovik.HidApi
{
    public class HidDevicePlugAndPlayDispatcher : IHidDevicePlugAndPlayDispatcher
    {
        private readonly IHidDeviceFactory _hidDeviceFactory;

        /// <summary>
        /// Raised on the polling task's thread, once per added or removed device, or once when the
        /// whole map is cleared in one step.
        /// </summary>
        public event Action HidDevicesCollectionChanged;

        public Dictionary<string, IHidDevice> HidDeviceMap { get; } = new Dictionary<string, IHidDevice>();

        public HidDevicePlugAndPlayDispatcher(IHidDeviceFactory hidDeviceFactory)
        {
            _hidDeviceFactory = hidDeviceFactory;
        }

        /// <summary>
        /// clockInMilliSeconds is the pause after one pass ends, not a fixed period: with the 2000
        /// default and a pass taking 300 ms, passes start about 2.3 s apart.
        /// </summary>
        public async Task ContinuousDeviceSearch(IEnumerable<DeviceDefinition> deviceDefinitions, int clockInMilliSeconds = 2000)
        {
            await Task.Run(async () =>
            {
                while (true)
                {
                    // Built fresh each pass and used only for its keys; a device created here for
                    // a path already in HidDeviceMap is not stored, and the existing open instance
                    // is kept.
                    var uidToDeviceMapForResponsiveDevices = new Dictionary<string, IHidDevice>();

                    foreach (var deviceDefinition in deviceDefinitions)
                    {
                        var headPtr = HidApiDeclarations.HidEnumerate(deviceDefinition.VendorId,
                            deviceDefinition.ProductId);

                        var deviceInfoPtr = headPtr;

                        if (deviceInfoPtr != IntPtr.Zero)
                        {
                            do
                            {
                                var deviceInfo =
                                    Marshal.PtrToStructure<HidApiTypes.HID_DEVICE_INFO>(deviceInfoPtr);
                                var device = _hidDeviceFactory.GetDevice(deviceInfo);

                                uidToDeviceMapForResponsiveDevices[deviceInfo.path] = device;

                                if (!HidDeviceMap.ContainsKey(deviceInfo.path))
                                {
                                    HidDeviceMap.Add(deviceInfo.path, device);
                                    // Only newly seen paths are opened, so a device stays open
                                    // across passes until its path disappears.
                                    device.Open();
                                    this.HidDevicesCollectionChanged?.Invoke();
                                }

                                deviceInfoPtr = deviceInfo.next;
                            } while (deviceInfoPtr != IntPtr.Zero);
                        }

                        HidApiDeclarations.HidFreeEnumeration(headPtr);
                    }

                    List<string> pathsFoundInThisSearch =
                        uidToDeviceMapForResponsiveDevices.Select(x => x.Key).ToList();

                    // An empty pass disposes everything at once and raises the event a single
                    // time, and only if something was tracked, so repeated empty passes stay
                    // silent.
                    if (pathsFoundInThisSearch.Count == 0)
                    {
                        if (HidDeviceMap.Count > 0)
                        {
                            foreach (var device in HidDeviceMap.Values)
                                device.Dispose();
                            HidDeviceMap.Clear();
                            this.HidDevicesCollectionChanged?.Invoke();
                        }
                    }
                    else
                    {
                        // Keys are copied with ToList because entries are removed inside the loop,
                        // which would otherwise break enumeration of the live key collection.
                        foreach (var path in HidDeviceMap.Keys.ToList())
                        {
                            if (!pathsFoundInThisSearch.Contains(path))
                            {
                                HidDeviceMap[path].Dispose();
                                HidDeviceMap.Remove(path);
                                this.HidDevicesCollectionChanged?.Invoke();
                            }
                        }
                    }

                    await Task.Delay(clockInMilliSeconds);
                }
            });
        }
    }
}

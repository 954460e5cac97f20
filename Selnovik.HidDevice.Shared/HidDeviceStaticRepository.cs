/*
 * Keeps HID devices in memory, keyed by the vendor-product-serial string from
 * HidDeviceKeyExtensions, and serves one fixed device definition. SaveHidDevice fills the
 * dictionary, and GetHidDevice and GetHidDevices read it back, so a device is found only after it
 * was saved to the same instance. Results come as already completed tasks, and nothing outlives
 * the object.
 */
using Selnovik.HidDevice.Shared;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Services.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selnovik.HidDevice.Shared
{
    public class HidDeviceStaticRepository : IHidDeviceRepository<TransactionResultMessage, SelnovikHidDevice>, IScriptRepository<TransactionResultMessage, SelnovikScript>, IDeviceDefinitionRepository<SelnovikHidDeviceDefinition>
    {
        /// <summary>
        /// Built once per instance; the vendor and product ids are hex literals, and the type is an
        /// assembly-qualified name string.
        /// </summary>
        private readonly IEnumerable<SelnovikHidDeviceDefinition> _selnovikHidDeviceDefinitions  = new List<SelnovikHidDeviceDefinition>(new[] { new SelnovikHidDeviceDefinition(1, 0x34ce, 0x3702, "Selnovik.HidApi.Devices.TeleshakeAcUsbDevice, Selnovik.HidApi, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"), });

        /// <summary>
        /// Keyed by the GetKey string, so devices with the same vendor, product and serial share
        /// one entry.
        /// </summary>
        public Dictionary<string, SelnovikHidDevice> _deviceMap = new Dictionary<string, SelnovikHidDevice>(); 
        public Task<TransactionResultMessage> DeleteHidDevice(int id)
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> DeleteScript(int id)
        {
            throw new NotImplementedException();
        }

        public Task<SelnovikHidDevice> GetHidDevice(int id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tuple key has the same format as the device key, so (1, 2, "A") finds a device saved
        /// with vendor 1, product 2 and serial "A". A missing key yields a completed task holding
        /// null; a null tuple throws before any task is made.
        /// </summary>
        public Task<SelnovikHidDevice> GetHidDevice(Tuple<ushort, ushort, string> deviceIdentifier)
        {
            var key = deviceIdentifier.GetKey();

            if (_deviceMap.ContainsKey(key))
            {
                return Task.FromResult(_deviceMap[key]);
            }
            else return Task.FromResult((SelnovikHidDevice)null);
        }

        public Task<IEnumerable<SelnovikHidDeviceDefinition>> GetHidDeviceDefinitions()
        {
            return Task.FromResult(_selnovikHidDeviceDefinitions);
        }

        public Task<IEnumerable<SelnovikHidDevice>> GetHidDevices()
        {
            // The dictionary's value collection is returned as is rather than copied.
            return Task.FromResult( _deviceMap.Values.AsEnumerable());

        }

        public Task<TransactionResultMessage> SaveHidDevice(SelnovikHidDevice hidDevice)
        {
            try
            {
                var key = hidDevice.GetKey();
                // A device whose key is already present is not replaced, yet Success is still
                // reported, so the first save wins.
                if (!_deviceMap.ContainsKey(key))
                {
                    _deviceMap.Add(key, hidDevice);
                }
                return Task.FromResult(new TransactionResultMessage(TransactionResult.Success));

            }
            catch (Exception exception)
            {

                // Reached when, for example, hidDevice is null, since GetKey reads its properties;
                // the full exception text becomes the message.
                return Task.FromResult(new TransactionResultMessage(TransactionResult.Error, $"{exception}"));
            }
        }

        public Task<SelnovikScript> GetScript(int id)
        {
            throw new NotImplementedException();
        }

        public Task<SelnovikScript> GetScript(string scriptName)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<SelnovikScript>> GetScripts()
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> ReInitializeDatabase()
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> SaveScript(SelnovikScript script)
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> UpdateHidDevice(SelnovikHidDevice hidDevice)
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> UpdateScript(SelnovikScript script)
        {
            throw new NotImplementedException();
        }
    }
}

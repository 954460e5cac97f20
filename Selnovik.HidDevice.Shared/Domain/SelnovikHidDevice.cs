/*
 * Describes a HID device by vendor id, product id and serial number, with a display name that
 * falls back to those three values joined by hyphens.
 */
using System.Security.Cryptography;
using Selnovik.TeleshakeAcUsb.Services.Extensions;

namespace Selnovik.HidDevice.Shared.Domain
{
    public class SelnovikHidDevice
    {
        public int Id { get; private set; }


        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string SerialNumber { get; set; }     
        public string Name { get; set; }

        public SelnovikHidDevice()
        {
        
        }
        public SelnovikHidDevice(int id, int vendorId, int productId, string serialNumber, string name)
        {
          Id = id;
          VendorId = vendorId;
          ProductId = productId;
          SerialNumber = serialNumber;
            // Only null triggers the fallback, and an empty name is kept. The fallback has the
            // same shape as GetKey, so vendor 1, product 2 and serial "A" give Name "1-2-A", which
            // equals the device's map key.
            if (name == null) Name = $"{VendorId}-{ProductId}-{SerialNumber}";
            else Name = name;
        }

        /// <summary>
        /// Leaves Id at 0, because Id can only be set by the constructor above.
        /// </summary>
        public SelnovikHidDevice(int vendorId, int productId, string serialNumber, string name = null)
        {
            VendorId = vendorId;
            ProductId = productId;
            SerialNumber = serialNumber;
            if (name == null) Name = $"{VendorId}-{ProductId}-{SerialNumber}";
            else Name = name;
        }

   
    }
}

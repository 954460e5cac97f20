/*
 * Builds the dictionary key for a device by joining vendor, product and serial with hyphens.
 */
using Selnovik.HidDevice.Shared.Domain;
using System;

namespace Selnovik.TeleshakeAcUsb.Services.Extensions
{
    public static class HidDeviceKeyExtensions
    {
        public static string GetKey(this SelnovikHidDevice hidDevice){
            return $"{hidDevice.VendorId}-{hidDevice.ProductId}-{hidDevice.SerialNumber}";
        }
        /// <summary>
        /// Must match the format above so tuple lookups find saved devices; a null serial gives
        /// "1-2-".
        /// </summary>
        public static string GetKey(this Tuple<ushort, ushort, string> deviceIdentifier)
        {
            return $"{deviceIdentifier.Item1}-{deviceIdentifier.Item2}-{deviceIdentifier.Item3}";
        }
    }

}

/*
 * Vendor/product id pair used as a dictionary key, with equality and the hash code both based on
 * the two ids, so separate instances with the same ids find the same entry. The string constructor
 * parses hexadecimal text, e.g. "1A2B" gives 6699, and throws on text that isn't hex or exceeds
 * 0xFFFF.
 */
using System;

namespace Selnovik.HidApi.Services.Search
{
    public class DeviceDefinition
    {
        public ushort VendorId { get; }
        public ushort ProductId { get; }

        public DeviceDefinition(ushort vendorId, ushort productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public DeviceDefinition(string vendorId, string productId)
        {
            VendorId = Convert.ToUInt16(vendorId, 16);
            ProductId = Convert.ToUInt16(productId, 16);
        }

        public override bool Equals(object obj)
        {
            var item = obj as DeviceDefinition;

            if (item == null)
            {
                return false;
            }

            return VendorId.Equals(item.VendorId) && ProductId.Equals(item.ProductId);
        }

        public override int GetHashCode()
        {
            // Equal pairs give equal hashes, while different pairs can collide: (0,17) and (1,0)
            // both give 17.
            return VendorId.GetHashCode() * 17 + ProductId.GetHashCode();
        }

        public override string ToString()
        {
            return $"DeviceDefinition for VendorId '{VendorId}' and ProductId '{ProductId}'";
        }
    }
}

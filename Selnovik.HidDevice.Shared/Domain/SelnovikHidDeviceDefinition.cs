/*
 * Maps a vendor and product id pair to a device type given as a string; the static repository
 * fills TypeAsString with an assembly-qualified type name.
 */
namespace Selnovik.HidDevice.Shared.Domain
{
    public class SelnovikHidDeviceDefinition
    {
        public int Id { get;  private set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string TypeAsString { get; set; }

        public SelnovikHidDeviceDefinition()
        {

        }
        public SelnovikHidDeviceDefinition(int id, int vendorId, int productId, string typeAsString)
        {
           Id = id;
           VendorId = vendorId;
           ProductId = productId;
           TypeAsString = typeAsString;

        }
    }
}

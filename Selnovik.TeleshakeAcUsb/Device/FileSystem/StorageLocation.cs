/*
 * Storage targets on the device: Flash is 0 and ExternalRAM is 1.
 */
namespace Selnovik.TeleshakeAcUsb.Device.FileSystem
{
    public enum StorageLocation : int
    {
        Flash = 0,
        ExternalRAM
    }
}

/*
 * Read-only name, short name and path of a USB device, plus ToString.
 */
namespace Selnovik.HidDevice.Shared.Domain
{
    public interface IUsbDevice
    {        
        string Name { get; }
        string Path { get; }

        string ShortName { get; }
        string ToString();
    }
}

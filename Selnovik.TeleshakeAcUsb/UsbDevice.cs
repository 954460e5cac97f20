/*
 * Holds a device's path and name and derives a short name from the name.
 */
using Selnovik.HidDevice.Shared.Domain;

namespace Selnovik.TeleshakeAcUsb
{
    public class UsbDevice : IUsbDevice
    {
        private string _shortName;

        public UsbDevice(string path, string name)
        {
            Path = path;
            Name = name;
        }

        public string Path { get; }
        public string Name { get; }
        public string ShortName
        {
            get
            {
                // Computed once and cached: a name that splits on '-' into exactly three parts
                // gives its third part without leading zeros, so "A-B-00123" gives "123", and an
                // all-zero third part gives an empty string. Any other name is used whole.
                if (_shortName == null)
                {
                    var parts = Name.Split('-');
                    _shortName = parts.Length == 3 ?  parts[2].TrimStart('0') : Name;
                }

                return _shortName;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

using Selnovik.HidApi.Native;

namespace Selnovik.HidApi.Devices
{
    public interface IHidDevice
    {
        HidApiTypes.HID_DEVICE Device { get; }

        /// <summary>Identifer to search in list of HidDevices.</summary>
        /// <returns>VID, PID, Serialnumber</returns>
        System.Tuple<ushort, ushort, string> Identifier { get; }
        bool IsBlocking { get; }
        string Path { get; }
        void Dispose();
        bool Equals(object obj);
        string GetError();
        int GetHashCode();
        string Open();

        /// <summary>
        /// Read an Input report from a HID device.
        /// </summary>
        /// <returns>All bytes read from the device as a string.</returns>
        string Read();

        /// <summary>
        /// Read an Input report from a HID device.
        /// </summary>
        void Read(out byte[] data);

        /// <summary>Write data to a HID device.</summary>
        /// <param name="data">Data as byte array with required structure for the device.
        /// See manual for details
        /// </param>
        void Write(byte[] data);

        /// <summary>Write data to a HID device.</summary>
        /// <inheritdoc cref="Write(byte[])" />
        void Write(string data);

        /// <summary>
        /// Receives an Input report from the HID device.
        /// </summary>
        void ReadInputReport(out byte[] data);

        /// <summary>Controls the blocking mode of the Read Method.</summary>
        /// <param name="notblocking">True means use Non Blocking HidRead method.
        /// False means Blocking.</param>
        void SetNotBlocking(bool notblocking = true);
    }
}

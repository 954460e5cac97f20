using System;

namespace Selnovik.HidApi.Services
{
    /// <summary>
    /// Takes message which needs to be written to the module.
    /// The provided message is supposed to have the length 6-bit +1-byte CRC.
    /// So any splitted messages should have 8-byte length and be discarded
    /// if the termination character is not received.
    /// </summary>
    public interface IStcMtcDeviceSplitMessageWriter
    {
        void Write(byte[] crcBuffer, int usbDescriptorLength, Action<byte[]> writeAction);
    }
}

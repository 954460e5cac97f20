namespace Selnovik.HidApi.Services
{
    /// <summary>
    /// Message processing of STC and MTC devices goes along with 6-bit packages which are sent
    /// with a terminating "\x" where x is the CRC8 checksum created from the message + 0x20.
    /// </summary>
    public interface IHidMsgCrcService
    {
        /// <summary>Checks the last byte of the received message is the crc of the rest.</summary>
        /// <param name="data">The entire message including crc at near the end.</param>
        /// <returns>True if the crc is correct.</returns>
        bool CheckCRC(byte[] data);

        /// <summary>CRC8 checksum algorithm which uses (crc-1) as an output.</summary>
        /// <param name="message">for an crc8</param>
        /// <returns>crc8 minus 1</returns>
        byte[] Crc(byte[] message);
        
        /// <summary>Implementation of <see cref="IHidMsgCrcService.Crc(byte[])"/> with string as parameter.</summary>
        /// <param name="message">Message which comes most likely from SDC.</param>
        /// <returns>Message + CRC8 as Ascii representation.</returns>
        string Crc(string message);
    }
}

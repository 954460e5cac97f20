using Selnovik.HidApi.Native;
using Selnovik.HidApi.Services;

namespace Selnovik.HidApi.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// StcMtc devices are comunicanting with 6-bit messages which are split 
    /// into 8 byte messages. the <see cref="SplitMessageWriter" /> takes one
    /// 6-bit message and splits it into 8 bit USB packages.
    /// The terminations are marked with the last byte + 0x20 and followed by NULL.
    /// Messages addressed to the remote device are spooled until the final termination
    /// is written.
    /// </summary>
    public class StcMtcDevice : HidDevice
    {
        private readonly IHidMsgCrcService _hidMsgCrcService;
        private readonly IStcMtcDeviceSplitMessageWriter _stcMtcDeviceSplitMessageWriter;

        private const int USB_DESCRIPTOR_LENGTH = 8;

        /// <summary>A wrapper construct which takes a Hid Comm Device
        /// and communicates with the indirect messages (REC3)
        /// between the software and high sophistic modules.</summary>
        public StcMtcDevice(
            IHidDeviceBuilder hidDeviceBuilder,
            IHidMsgCrcService hidMsgCrcService,
            IStcMtcDeviceSplitMessageWriter stcMtcDeviceSplitMessageWriter)
            : base(hidDeviceBuilder)
        {
            _hidMsgCrcService = hidMsgCrcService;
            _stcMtcDeviceSplitMessageWriter = stcMtcDeviceSplitMessageWriter;
        }

        public override string Read()
        {
            List<byte> completeMessage = new List<byte>();
            byte[] singleRead = null;
            do
            {
                base.Read(out singleRead);
                if (singleRead == null || singleRead.Length == 0 || singleRead[0] == 0)
                {
                    return string.Empty;
                }
                foreach (var item in singleRead)
                {
                    switch (item)
                    {
                        case 0x00:
                            break;
                        case (byte)'#':
                            break;
                        default:
                            completeMessage.Add(item);
                            break;
                    }
                }
            } while (singleRead.Any(x => x == 0x23));

            var receivedMessage = completeMessage.ToArray();
            
            if (!_hidMsgCrcService.CheckCRC(receivedMessage))
            {
                throw new InvalidOperationException("CRC8 check failed.");
            }

            return Encoding.ASCII.GetString(receivedMessage, 0, receivedMessage.Length - 1);
        }
        
        public override void Write(byte[] data)
        {
            var crcBuffer = _hidMsgCrcService.Crc(data);
            _stcMtcDeviceSplitMessageWriter.Write(crcBuffer, USB_DESCRIPTOR_LENGTH, (writeBuffer) => base.Write(writeBuffer));
        }

        public override void Write(string data)
        {
            Write(Encoding.ASCII.GetBytes(data));
        }
    }
}

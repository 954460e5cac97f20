/*
 * Splits a checked message into fixed-size reports and hands each one to writeAction. A message
 * that fits is zero-padded into a single report. A longer one is cut into chunks one byte shorter
 * than the report. The last byte of each report then holds a '#' continuation marker, a single
 * leftover byte or zero.
 */
using System;
using System.Linq;
using Selnovik.HidApi.Devices;

namespace Selnovik.HidApi.Services
{
    public class StcMtcDeviceSplitMessageWriter : IStcMtcDeviceSplitMessageWriter
    {
        public void Write(byte[] crcBuffer, int usbDescriptorLength, Action<byte[]> writeAction)
        {
            var sendBuffer = new byte[usbDescriptorLength];

            if (crcBuffer.Length <= usbDescriptorLength)
            {
                Array.Copy(crcBuffer, 0, sendBuffer, 0, crcBuffer.Length);
                writeAction(sendBuffer);
                return;
            }

            // With a report length of 8 there are 7 payload bytes per report; a 15-byte buffer
            // gives 2 full chunks and remainder 1, so the second report carries the 15th byte in
            // its last slot and no third report is sent.
            var payloadUsableByteCount = usbDescriptorLength - 1;

            int numberOfMessages = crcBuffer.Length / payloadUsableByteCount;
            int remainder = crcBuffer.Length % payloadUsableByteCount;

            int bufferOffset = 0;

            for (int i = 0; i < numberOfMessages; i++)
            {
                // A new array per report, so writeAction may keep the one it receives.
                sendBuffer = new byte[usbDescriptorLength];

                Array.Copy(crcBuffer, bufferOffset, sendBuffer, 0, payloadUsableByteCount);

                // The final full chunk's last slot depends on what is left over, and stays zero
                // when nothing is.
                if (i == numberOfMessages - 1)
                {
                    if (remainder == 1)
                    {
                        sendBuffer[payloadUsableByteCount] = crcBuffer.Last();
                        remainder = 0;
                    }

                    // With two or more leftover bytes the last full chunk is also marked '#', and
                    // those bytes follow in one final zero-padded report.
                    if (remainder > 1)
                    {
                        sendBuffer[payloadUsableByteCount] = (byte)'#';
                    }
                }
                else
                {
                    sendBuffer[payloadUsableByteCount] = (byte)'#';
                }

                writeAction(sendBuffer);

                bufferOffset += payloadUsableByteCount;
            }

            if (remainder != 0)
            {
                sendBuffer = new byte[usbDescriptorLength];

                Array.Copy(crcBuffer, bufferOffset, sendBuffer, 0, remainder);

                writeAction(sendBuffer);
            }
        }
    }
}

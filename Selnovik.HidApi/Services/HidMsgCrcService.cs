/*
 * Appends an 8-bit check value to outgoing messages and verifies it on incoming ones. Both Crc
 * overloads shift each character above '`' other than '#' down by 0x20, which turns 'a' to 'z'
 * into upper case. They feed each resulting non-'#' value through Crc8, starting from 0xa1, and
 * append the result. CheckCRC runs the same Crc8 over received bytes.
 */
using System;

namespace Selnovik.HidApi.Services
{
    public class HidMsgCrcService : IHidMsgCrcService
    {
        public string Crc(string message)
        {
            var checkedString = new char[message.Length + 1];

            var messagechars = message.ToCharArray();
            byte crc = 0xa1;
            for (var i = 0; i < message.Length; i++)
            {
                // The shifted character is both written to the output and summed, so 'a' and 'A'
                // give the same check value.
                if (messagechars[i] > '`' && messagechars[i] != '#')
                {
                    checkedString[i] = (char)(messagechars[i] - 0x20);
                }
                else
                {
                    checkedString[i] = messagechars[i];
                }

                // '#' characters are copied to the output but left out of the checksum.
                if (checkedString[i] != '#')
                {
                    Crc8((byte)checkedString[i], ref crc);
                }
            }

            // A check value equal to '#' or 0 is replaced with 'w', so the appended character is
            // never '#' or zero.
            checkedString[message.Length] = (crc == '#' || crc == 0) ? 'w' : (char)crc;

            return new string(checkedString);
        }

        public byte[] Crc(byte[] message)
        {
            var checkedBytes = new byte[message.Length + 1];

            byte crc = 0xa1;
            for (var i = 0; i < message.Length; i++)
            {
                if (message[i] > 96 && message[i] != '#')
                {
                    checkedBytes[i] = (byte)(message[i] - 0x20);
                }
                else
                {
                    checkedBytes[i] = message[i];
                }

                if (checkedBytes[i] != '#')
                {
                    Crc8(checkedBytes[i], ref crc);
                }
            }

            checkedBytes[message.Length] = (crc == '#' || crc == 0) ? (byte)'w' : crc;

            return checkedBytes;
        }

        /// <summary>
        /// Handles the byte least significant bit first, eight times: when the low bits of data and
        /// crc differ, crc is xored with 0x18, shifted right and given its top bit; otherwise it is
        /// only shifted right.
        /// </summary>
        private void Crc8(byte data, ref byte crc)
        {
            byte i = 8;
            do
            {
                if (((data ^ crc) & 0x01) == 0x01)
                {
                    crc ^= 0x18;
                    crc >>= 1;
                    crc |= 0x80;
                }
                else
                {
                    crc >>= 1;
                }

                data >>= 1;
            } while (--i > 0);
        }

        public bool CheckCRC(byte[] data)
        {
            // A message whose first byte is '7' is accepted without checking.
            if (data[0] == '7')
                return true;

            byte crc = 0xa1;

            // The last byte is taken as the received check value; zero bytes before it are
            // skipped, and unlike Crc no case shift or '#' skipping is done.
            for (var i = 0; i < data.Length - 1; i++)
            {
                if (data[i] != '\0')
                    Crc8(data[i], ref crc);
            }

            // Besides a match, a computed value of 35 ('#'), 0xFF or 0 is also accepted.
            return (crc == data[data.Length - 1]) || (crc == 35) || (crc == 0xFF) || (crc == '\0');
        }
    }
}

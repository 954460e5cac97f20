/*
 * Derives keys with SHA-1: firmware-update keys hash the UTF-8 input string, and device keys hash
 * the serial number's bytes and keep the first eight. Stored keys are looked up by device path in
 * PasswordMap, and a missing path is reported through MessageHandler rather than thrown.
 */
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Services;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public class PasswordServiceDummy : IPasswordService, IMessageHandler
    {
        public IDictionary<string, byte[]> PasswordMap { get; } = new Dictionary<string, byte[]>();

        public event EventHandler<MessageEventArgs>? MessageHandler;

        public byte[] GetFWUpdateKey(string input)
        {
            return ComputeKey(input);
        }

        public byte[] GetDevKey(uint input)
        {
            return TruncSHA1Hash(input);
        }

        public byte[] GetKey(IUsbDevice device)
        {
            try
            {
                // A path absent from PasswordMap throws, the catch below reports it, and the
                // caller gets an empty array.
                return PasswordMap[device.Path];
            }
            catch (Exception e)
            {
                OnSendMessage(new ActionResultMessage(e));
                return Array.Empty<byte>();
            }
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        private static byte[] ComputeKey(string input)
        {
            return SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
        }

        private static byte[] TruncSHA1Hash(uint serialNumber)
        {
            // The 4 bytes from BitConverter follow machine byte order, and only bytes 0 to 7 of
            // the 20-byte digest are kept.
            var hash = SHA1.Create().ComputeHash(BitConverter.GetBytes(serialNumber));
            var key = new byte[TeleshakeAcUsbConstants.HID_MESSAGE_PAYLOAD_PASSWORD_PARAMETER_LENGTH];
            Array.Copy(hash, key, TeleshakeAcUsbConstants.HID_MESSAGE_PAYLOAD_PASSWORD_PARAMETER_LENGTH);
            return key;
        }
    }
}

/*
 * Wraps a received frame and reads the command, the status and the values out of it at fixed
 * offsets. The array is kept exactly as passed in, and its length is not checked, so a frame that
 * is too short makes the getters throw.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Communication
{
    public class Response : MessageBase, IResponse
    {
        public byte[] Command
        {
            get
            {
                var returnValue = new byte[TeleshakeAcUsbConstants.HID_COMMAND_LENGTH];
                // Returns a copy of the command slice, so callers cannot alter the stored frame
                // through it.
                System.Array.Copy(_msgBytes, TeleshakeAcUsbConstants.HID_RESPONSE_START_INDEX, returnValue, 0, TeleshakeAcUsbConstants.HID_COMMAND_LENGTH);
                return returnValue;
            }
        }

        public byte[] Values
        {
            get
            {
                var returnValue = new byte[TeleshakeAcUsbConstants.HID_RESPONSE_MESSAGE_PAYLOAD];
                System.Array.Copy(_msgBytes, TeleshakeAcUsbConstants.HID_RESPONSE_MESSAGE_METADATA_LENGTH, returnValue, 0, TeleshakeAcUsbConstants.HID_RESPONSE_MESSAGE_PAYLOAD);
                return returnValue;
            }
        }

        /// <summary>
        /// The status byte is cast directly, so a byte with no listed code yields an unnamed enum
        /// value instead of throwing.
        /// </summary>
        public MessageStatus MessageStatus => (MessageStatus)_msgBytes[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX];

        public Response(byte[] transferResult) : base(transferResult)
        { }
    }
}

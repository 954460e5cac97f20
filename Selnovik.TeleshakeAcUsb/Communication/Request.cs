/*
 * Builds an outgoing frame of fixed length from a command and its parameter values, and reads the
 * report id, command and parameter slices back out of it. The base class allocates the full frame
 * before the constructor body runs, so every getter works on a buffer of complete size.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Communication
{
    public class Request : MessageBase, IRequest
    {
        public int Duration
        {
            get => _duration;
            set
            {
                // Values below the default are rejected, which makes the default duration also the
                // minimum.
                if (value < TeleshakeAcUsbConstants.DEFAULT_COMMAND_DURATION_IN_MILLISECONDS)
                {
                    throw new ArgumentOutOfRangeException($"Request Duration '{value}' must not be less than '{TeleshakeAcUsbConstants.DEFAULT_COMMAND_DURATION_IN_MILLISECONDS}' !");
                }

                _duration = value;
            }
        }

        public byte[] Command
        {
            get
            {
                var returnValue = new byte[TeleshakeAcUsbConstants.HID_COMMAND_LENGTH];
                // Returns a fresh copy, so changing the result leaves the frame untouched.
                System.Array.Copy(_msgBytes, TeleshakeAcUsbConstants.HID_REQUEST_START_INDEX, returnValue, 0, TeleshakeAcUsbConstants.HID_COMMAND_LENGTH);
                return returnValue;
            }
        }

        public byte[] Parameters
        {
            get
            {
                var returnValue = new byte[TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_PAYLOAD];
                // Parameters start right after the metadata block, and the copy is always the full
                // payload length, trailing zeros included.
                System.Array.Copy(_msgBytes, TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_METADATA_LENGTH, returnValue, 0, TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_PAYLOAD);
                return returnValue;
            }
        }

        public byte ReportId
        {
            get => _msgBytes[TeleshakeAcUsbConstants.HID_REQUEST_REPORT_BYTE_INDEX];
            set => _msgBytes[TeleshakeAcUsbConstants.HID_REQUEST_REPORT_BYTE_INDEX] = value;
        }

        private int _duration = TeleshakeAcUsbConstants.DEFAULT_COMMAND_DURATION_IN_MILLISECONDS;

        public Request(byte[] command, byte[] values) : base(new byte[TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_BYTE_LENGTH])
        {
            // A command of any other length is rejected before anything is copied into the frame.
            if (command.Length != TeleshakeAcUsbConstants.HID_COMMAND_LENGTH)
            {
                throw new ArgumentOutOfRangeException($"The command must consist of {TeleshakeAcUsbConstants.HID_COMMAND_LENGTH} Bytes !");
            }

            System.Array.Copy(command, 0, _msgBytes, TeleshakeAcUsbConstants.HID_REQUEST_START_INDEX, TeleshakeAcUsbConstants.HID_COMMAND_LENGTH);
            _msgBytes[TeleshakeAcUsbConstants.HID_REQUEST_STATUSMESSAGE_INDEX] = (byte)MessageStatus.HIDCommandOk;
            // The values must fit between the end of the metadata and the end of the frame, or
            // Array.Copy throws. Payload bytes that are not written stay zero.
            System.Array.Copy(values, 0, _msgBytes, TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_METADATA_LENGTH, values.Length);
        }
    }
}

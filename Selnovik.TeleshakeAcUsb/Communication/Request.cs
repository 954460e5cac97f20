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
                if (value < 5)
                {
                    throw new ArgumentOutOfRangeException($"Request Duration '{value}' must not be less than '{5}' !");
                }

                _duration = value;
            }
        }

        public byte[] Command
        {
            get
            {
                var returnValue = new byte[2];
                System.Array.Copy(_msgBytes, 1, returnValue, 0, 2);
                return returnValue;
            }
        }

        public byte[] Parameters
        {
            get
            {
                var returnValue = new byte[61];
                System.Array.Copy(_msgBytes, 4, returnValue, 0, 61);
                return returnValue;
            }
        }

        public byte ReportId
        {
            get => _msgBytes[0];
            set => _msgBytes[0] = value;
        }

        private int _duration = 5;

        public Request(byte[] command, byte[] values) : base(new byte[65])
        {
            if (command.Length != 2)
            {
                throw new ArgumentOutOfRangeException($"The command must consist of {2} Bytes !");
            }

            System.Array.Copy(command, 0, _msgBytes, 1, 2);
            _msgBytes[3] = Convert.ToByte(MessageStatus.HIDCommandOk);
            System.Array.Copy(values, 0, _msgBytes, 4, values.Length);
        }
    }
}

using System;

namespace Selnovik.TeleshakeAcUsb.Communication
{
    public class Response : MessageBase, IResponse
    {
        public byte[] Command
        {
            get
            {
                var returnValue = new byte[2];
                System.Array.Copy(_msgBytes, 0, returnValue, 0, 2);
                return returnValue;
            }
        }

        public byte[] Values
        {
            get
            {
                var returnValue = new byte[61];
                System.Array.Copy(_msgBytes, 3, returnValue, 0, 61);
                return returnValue;
            }
        }

        public MessageStatus MessageStatus => (MessageStatus)Enum.Parse(typeof(MessageStatus), Convert.ToString(_msgBytes[2]));

        public Response(byte[] transferResult) : base(transferResult)
        { }
    }
}

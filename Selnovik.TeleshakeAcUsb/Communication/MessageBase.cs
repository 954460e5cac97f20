/*
 * Base for requests and responses that holds one byte frame. Bytes hands out that same array
 * rather than a copy, so writes through it change the message.
 */
namespace Selnovik.TeleshakeAcUsb.Communication
{
    public abstract class MessageBase
    {
        protected byte[] _msgBytes;

        public byte[] Bytes => _msgBytes;

        protected MessageBase()
        {
        }

        protected MessageBase(byte[] payload)
        {
            this._msgBytes = payload;
        }
    }
}

/*
 * Contract for an incoming device message that exposes its whole frame, the slices within it and a
 * status.
 */
namespace Selnovik.TeleshakeAcUsb.Communication
{
    public interface IResponse
    {
        byte[] Command { get; }
        MessageStatus MessageStatus { get; }
        byte[] Values { get; }
        byte[] Bytes { get; }
    }
}

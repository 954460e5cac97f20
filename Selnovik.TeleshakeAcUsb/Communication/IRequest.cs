/*
 * Contract for an outgoing device message that exposes its whole byte frame, slices of it and a
 * settable duration.
 */
namespace Selnovik.TeleshakeAcUsb.Communication
{
    public interface IRequest
    {
        byte ReportId { get; set; }
        byte[] Command { get; }
        byte[] Parameters { get; }
        byte[] Bytes { get; }
        int Duration { get; set; }
    }
}

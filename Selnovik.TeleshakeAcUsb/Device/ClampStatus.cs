/*
 * Clamp states as bytes: Error is 0, Open is 1 and Closed is 2.
 */
namespace Selnovik.TeleshakeAcUsb.Device
{
    public enum ClampStatus : byte
    {
        Error,
        Open,
        Closed
    };
}

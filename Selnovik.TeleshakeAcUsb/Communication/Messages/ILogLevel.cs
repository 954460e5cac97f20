/*
 * Contract for objects that carry a log level for filtering or display.
 */
namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
    public interface ILogLevel
    {
        LogLevel LogLevel { get; }
    }
}

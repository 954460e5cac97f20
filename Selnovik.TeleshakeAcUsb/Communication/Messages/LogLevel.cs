/*
 * Log severities from Fatal at 0 to Debug at 4, so a lower number means a more severe entry.
 */
namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
    public enum LogLevel : int
    {
        Fatal = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4,
    }
}

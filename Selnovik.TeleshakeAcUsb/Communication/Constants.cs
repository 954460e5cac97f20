/*
 * Holds two date-time formats with millisecond precision: one day-first, and one year-first so
 * that text sorts in time order.
 */
namespace Selnovik.TeleshakeAcUsb.Communication
{
    class Constants
    {
        public const string DATETIME_FORMAT_COMPLETE_REGULAR = "dd.MM.yyyy HH:mm:ss,fff";
        public const string DATETIME_FORMAT_COMPLETE_SORTABLE = "yyyy-MM-dd HH:mm:ss,fff";
    }
}

/*
 * Event argument carrying a message text, a log level, a success flag and the time it was created.
 * The constructors chain into one another, so any value a caller does not pass keeps its default:
 * level Debug and success true.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
    public class MessageEventArgs : EventArgs<string>, IMessageProvider, ILogLevel
    {
        public LogLevel LogLevel { get; } = LogLevel.Debug;

        public bool Success { get; }

        /// <summary>
        /// Captured once, in local time, when the argument is constructed.
        /// </summary>
        public DateTime TimeStamp { get; } = DateTime.Now;

        public string Message => Payload;

        public MessageEventArgs(string message) : base(message)
        {
            Success = true;
        }

        public MessageEventArgs(string message, LogLevel logLevel)
            : this(message)
        {
            this.LogLevel = logLevel;
        }

        public MessageEventArgs(bool success, string message, LogLevel logLevel)
            : this(message, logLevel)
        {
            this.Success = success;
        }

        /// <summary>
        /// This constructor does not chain through the level constructor, so LogLevel stays Debug.
        /// </summary>
        public MessageEventArgs(bool success, string message) : base(message)
        {
            Success = success;
        }
    }
}

/*
 * Wraps the outcome of an action as message event data. Only the exception constructor records a
 * cause, so the other constructors leave HasException false and Exception null.
 */
using System;

using Selnovik.TeleshakeAcUsb.Communication.Responses;

namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
	public sealed class ActionResultMessage : MessageEventArgs, IExceptionProvider
	{
		#region Properties

		public bool HasException { get; }
		public Exception Exception { get; }

		#endregion Properties

		#region Constructors

		public ActionResultMessage(string message) : base(message)
		{ }

		public ActionResultMessage(bool success, string message) : base(success, message)
		{ }

		public ActionResultMessage(string message, LogLevel logLevel) : base(message, logLevel)
		{ }

		public ActionResultMessage(bool success, string message, LogLevel logLevel) : base(success, message, logLevel)
		{ }

		/// <summary>
		/// Always passes false as the success flag and uses the exception's full ToString text as
		/// the message. A null exception throws here, before anything is set.
		/// </summary>
		public ActionResultMessage(Exception exception) : base(false, exception.ToString())
		{
			this.HasException = true;
			this.Exception = exception;
		}

		#endregion Constructors
	}
}

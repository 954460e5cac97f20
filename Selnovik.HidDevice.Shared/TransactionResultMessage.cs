/*
 * Pairs a TransactionResult with an optional message; both are fixed at construction.
 */
namespace Selnovik.HidDevice.Shared
{
	public class TransactionResultMessage
	{
		public TransactionResult TransactionResult { get; }
		public string Message { get; }

		public TransactionResultMessage(TransactionResult transactionResult, string message = null)
		{
			TransactionResult = transactionResult;
			Message = message;
		}

		public override string ToString()
		{
			// A null message prints as empty, giving "Database TransactionResult : Success " with
			// a trailing space.
			return $"Database TransactionResult : {TransactionResult} {Message}";
		}
	}
}

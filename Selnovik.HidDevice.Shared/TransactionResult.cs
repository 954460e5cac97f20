/*
 * Outcome of a repository write: Success, Warning or Error.
 */
namespace Selnovik.HidDevice.Shared
{
    public enum TransactionResult
    {
        Success,
        Warning,
        Error
    }
}

/*
 * Kinds of parameter validation, numbered from zero with None first and Error last.
 */
namespace Selnovik.TeleshakeAcUsb.CommandSet
{
    public enum ValidatorType
    {
        None,
        Bool,
        Min,
        Max,
        Error
    }
}

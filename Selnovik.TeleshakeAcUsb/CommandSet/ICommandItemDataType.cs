/*
 * Shared contract that lets parameters and responses both be handled by their data type name.
 */
namespace Selnovik.TeleshakeAcUsb.CommandSet
{
    public interface ICommandItemDataType
    {
        string DataType { get; set; }
    }
}

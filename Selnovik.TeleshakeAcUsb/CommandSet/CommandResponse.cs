/*
 * Describes one value a command returns, by its data type name only.
 */
namespace Selnovik.TeleshakeAcUsb.CommandSet
{
    public class CommandResponse : ICommandItemDataType
    {
        #region type attributes 
        #endregion type attributes

        public string DataType { get; set; }
    }
}

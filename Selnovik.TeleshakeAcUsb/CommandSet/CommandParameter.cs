/*
 * Describes one command parameter by its data type name together with a list of validators that
 * starts empty.
 */
using System.Collections.Generic;

namespace Selnovik.TeleshakeAcUsb.CommandSet
{
    public class CommandParameter : ICommandItemDataType
    {
        #region type attributes

        public List<CommandParameterValidator> Validators { get; set; } = new List<CommandParameterValidator>();

        #endregion type attributes

        public string DataType { get; set; }
    }
}

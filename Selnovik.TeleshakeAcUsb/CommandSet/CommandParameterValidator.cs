/*
 * Holds one parameter validation rule as a type name and its payload, both kept as text.
 */
namespace Selnovik.TeleshakeAcUsb.CommandSet
{
    public class CommandParameterValidator
    {
        #region type attributes

        public string Payload { get; set; }
        public string ValidatorType { get; set; }

        #endregion type attributes
    }
}

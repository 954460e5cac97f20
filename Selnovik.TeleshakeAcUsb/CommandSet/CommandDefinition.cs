/*
 * Describes one device command as a pair of names and a pair of numeric values, plus its parameter
 * and response lists. The two values become the two command bytes that are compared against
 * incoming commands, and the two names are concatenated into the command name.
 */
using System;
using System.Collections.Generic;

namespace Selnovik.TeleshakeAcUsb.CommandSet
{
    public class CommandDefinition
    {
        #region type attributes

        public string CommandType { get; set; }
        public int CommandTypeValue { get; set; }

        public string CommandSubType { get; set; }
        public int CommandSubTypeValue { get; set; }

        public string Description { get; set; }

        #endregion type attributes

        public string CommandName => this.CommandType + this.CommandSubType;

        /// <summary>
        /// Convert.ToByte throws OverflowException when either value lies outside 0 to 255.
        /// </summary>
        public byte[] CommandBytes => new[] { Convert.ToByte(CommandTypeValue), Convert.ToByte(CommandSubTypeValue) };

        public bool CommandBytesEqual(byte[] command)
        {
            // Only the first two bytes are compared, so command must hold at least two and longer
            // arrays still match.
            return CommandBytes[0] == command[0] && CommandBytes[1] == command[1];
        }

        public List<CommandParameter> Parameters { get; set; } = new List<CommandParameter>();

        public List<CommandResponse> Responses { get; set; } = new List<CommandResponse>();

        public override string ToString()
        {
            return $"{CommandName}";
        }
    }
}

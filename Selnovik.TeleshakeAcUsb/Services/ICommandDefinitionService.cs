/*
 * Contract for loading command definitions keyed by name and turning parameter text into bytes,
 * either for one type name or for a whole parameter list.
 */
using Selnovik.TeleshakeAcUsb.CommandSet;
using System.Collections.Generic;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface ICommandDefinitionService
    {
        Dictionary<string, CommandDefinition> CommandDefinitions { get; }
        bool LoadCommandDefinitions();
        byte[] GetBytes(string systemType, string parameterValue);
        byte[] GetBytes(List<CommandParameter> systemTypes, string parameterValues);
    }
}

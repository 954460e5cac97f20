/*
 * Contract that splits a command and its parameter text into a pair of strings.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface ICommandSeparationService
    {
        Tuple<string, string> GetCommandBundle(string cmd, string parameter);
    }
}

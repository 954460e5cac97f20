/*
 * Finds a known command name inside the parameter text and moves it into the command slot, using a
 * case-insensitive regex built from the definition service's command names.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public class CommandSeparationService : ICommandSeparationService
    {
        private Regex _regex;

        public CommandSeparationService(ICommandDefinitionService commandDefinitionService)
        {
            if (commandDefinitionService.CommandDefinitions.Count == 0)
                commandDefinitionService.LoadCommandDefinitions();

            // Names are joined as alternatives, such as "RHV|SET", and used as regex text without
            // escaping; with no definitions Aggregate throws InvalidOperationException, so the
            // constructor fails.
            var regExGroupPart = commandDefinitionService.CommandDefinitions.Keys.Aggregate((current, next) => current + "|" + next);
            _regex = new Regex(regExGroupPart, RegexOptions.IgnoreCase);
        }

        public Tuple<string, string> GetCommandBundle(string cmd, string parameter)
        {
            // The match may be anywhere in the text: "rhv 1 2" gives ("RHV", "1 2"), and only the
            // first occurrence is removed.
            if (_regex.IsMatch(parameter))
            {
                var firstMatch = _regex.Match(parameter).Groups[0].Value;
                cmd = firstMatch.ToUpper();
                parameter = _regex.Replace(parameter, string.Empty, 1);
            }
            return Tuple.Create(cmd, parameter.TrimStart());
        }
    }

}

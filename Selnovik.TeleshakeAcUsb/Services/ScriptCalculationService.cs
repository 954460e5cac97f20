using System.Collections.Generic;
using Selnovik.TeleshakeAcUsb.Scripting;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public class ScriptCalculationService : IScriptCalculationService
    {
        /// <summary>
        /// Adds the expected duration of the elements: each loop of an element takes its delay, the
        /// default command duration when it sends a command, and the duration of its children.
        /// </summary>
        public void CalculateScriptDuration(IEnumerable<IScriptElement> scriptElements, ref int durationInMilliseconds)
        {
            foreach (var scriptElement in scriptElements)
            {
                var childrenDuration = 0;
                CalculateScriptDuration(scriptElement.Children, ref childrenDuration);
                durationInMilliseconds += scriptElement.Loops * (GetOwnDuration(scriptElement) + childrenDuration);
            }
        }

        /// <summary>The time one loop of the element takes without its children.</summary>
        public static int GetOwnDuration(IScriptElement scriptElement)
        {
            return scriptElement.DelayInMilliseconds +
                   (string.IsNullOrEmpty(scriptElement.SelectedCommand) ? 0 : TeleshakeAcUsbConstants.DEFAULT_COMMAND_DURATION_IN_MILLISECONDS);
        }
    }
}

using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Scripting;

namespace Selnovik.TeleshakeAcUsb.Communication.Responses
{
    /// <summary>Outcome of loading a script: the result and, when it succeeded, the runnable script.</summary>
    public class ScriptResponse
    {
        public ActionResultMessage Result { get; }
        public IScript Script { get; }

        public ScriptResponse(ActionResultMessage result, IScript script = null)
        {
            Result = result;
            Script = script;
        }
    }
}

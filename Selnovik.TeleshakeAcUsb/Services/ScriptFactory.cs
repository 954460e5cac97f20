/*
 * Loads a script from JSON. It deserializes a JSON array into ScriptElement objects and validates
 * every element that has a command by building its request through the command factory. It then
 * sums the expected duration and wraps the elements in a Script with its own linked token source.
 * Success or failure comes back as a ScriptResponse and is also sent through MessageHandler, so
 * LoadJsonScript lets no exception escape. The work runs synchronously, and the returned Task is
 * already completed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Communication.Responses;
using Selnovik.TeleshakeAcUsb.Scripting;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Loads scripts: a JSON list of script elements whose commands and parameters are all checked
    /// against the command definitions before the script can run.
    /// </summary>
    public class ScriptFactory : IScriptFactory
    {
        private readonly IHidCommandFactory _hidCommandFactory;
        private readonly IScriptCalculationService _scriptCalculationService;

        public event EventHandler<MessageEventArgs> MessageHandler;

        public ScriptFactory(IHidCommandFactory hidCommandFactory, IScriptCalculationService scriptCalculationService)
        {
            _hidCommandFactory = hidCommandFactory;
            _scriptCalculationService = scriptCalculationService;
        }

        public Task<IScript> GetScript(IEnumerable<IScriptElement> children, IUsbDevice device)
        {
            throw new NotImplementedException();
        }

        public Task<ScriptResponse> LoadJsonScriptFromFile(string filePath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>The script's token follows the given one, so cancelling that stops the script.</summary>
        public Task<ScriptResponse> LoadJsonScript(string json, CancellationToken cancellationToken, IUsbDevice usbDevice = null)
        {
            ScriptResponse scriptResponse;
            try
            {
                // The JSON literal null deserializes to null, and that case is turned into an
                // "empty script" error.
                var elements = JsonConvert.DeserializeObject<List<ScriptElement>>(json) ?? throw new ArgumentException("The script is empty.");
                // Validation runs before any Script or token source is created, so a bad script
                // leaves nothing behind.
                Validate(elements);

                var duration = 0;
                _scriptCalculationService.CalculateScriptDuration(elements, ref duration);
                // A new linked source is created on each load. Cancelling the caller's token
                // cancels it, but cancelling the script does not cancel the caller's token.
                var script = new Script(usbDevice, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken), duration);
                script.AddChildrenToRootNode(elements);

                scriptResponse = new ScriptResponse(new ActionResultMessage(true, $"Script loaded, expected duration {duration} ms."), script);
            }
            catch (Exception exception)
            {
                // Only JSON errors get the "Invalid script" prefix. Errors from validation, such
                // as those from GetRequest, are shown as they are.
                var message = exception is JsonException ? $"Invalid script: {exception.Message}" : exception.Message;
                scriptResponse = new ScriptResponse(new ActionResultMessage(false, message));
            }

            OnSendMessage(scriptResponse.Result);
            return Task.FromResult(scriptResponse);
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        private void Validate(IEnumerable<IScriptElement> elements)
        {
            foreach (var element in elements)
            {
                if (!string.IsNullOrEmpty(element.SelectedCommand))
                {
                    // The request itself is thrown away. The call is made only so that an invalid
                    // command or parameter throws.
                    _hidCommandFactory.GetRequest(element.SelectedCommand, element.Parameters);
                }

                // Children are walked recursively, and they must not be null, because a foreach
                // over null throws NullReferenceException.
                Validate(element.Children);
            }
        }
    }
}

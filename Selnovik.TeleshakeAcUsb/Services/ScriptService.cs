/*
 * Runs a script tree depth-first. Each element repeats its own step Loops times, and after each
 * step it runs all of its children, so children run once per loop of their parent. A single
 * ProgressState, shared across the whole walk, adds up the own duration of each finished step, the
 * same figure that ScriptCalculationService sums, so the reported progress reaches the expected
 * total as the walk ends. Cancellation through the script's token stops the run at the next loop
 * check, or during a delay or command, and IsRunning is cleared either way. Command results are
 * reported both as text and as diagnostics data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Scripting;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Runs scripts: the elements in order, each loop of an element sending its command (or only
    /// waiting when it has none) and then running its children. Progress is reported in percent of
    /// the script's expected duration, and every command is reported to DiagnosticsHandler.
    /// </summary>
    public class ScriptService : IScriptService
    {
        private readonly IExecutionService _executionService;
        private readonly IHidCommandFactory _hidCommandFactory;

        public event EventHandler<MessageEventArgs> MessageHandler;
        public event EventHandler<EventArgs<CommunicationDiagnosticsData>> DiagnosticsHandler;

        public ScriptService(IExecutionService executionService, IHidCommandFactory hidCommandFactory)
        {
            _executionService = executionService;
            _hidCommandFactory = hidCommandFactory;
        }

        /// <summary>Runs the script until it ends or its token is cancelled.</summary>
        public async Task ExecuteScript(IScript script, IProgress<double> progress)
        {
            // A new ProgressState is made for each run, so a script that is run again starts from
            // zero.
            var progressState = new ProgressState { TotalInMilliseconds = script.ExpectedDurationInMilliseconds };
            var token = script.CancellationTokenSource.Token;
            script.IsRunning = true;
            script.StartTimestamp = DateTime.Now;

            try
            {
                foreach (var scriptElement in script.RootScriptElement.Children)
                {
                    // The root element is only a container: its children run, but its own command
                    // and loops do not.
                    await ExecuteScript(script.Device, script, scriptElement, token, progress, progressState);
                }

                // 100 is reported at the end, even if the step sums did not quite reach the total.
                progress?.Report(100);
                OnSendMessage(new MessageEventArgs("Script finished."));
            }
            catch (OperationCanceledException)
            {
                OnSendMessage(new MessageEventArgs("Script stopped.", LogLevel.Warning));
            }
            finally
            {
                script.IsRunning = false;
            }
        }

        public async Task ExecuteScript(IUsbDevice device, IScript script, IScriptElement scriptRootElement, CancellationToken cancellationToken, IProgress<double> progress, ProgressState progressState)
        {
            // When Loops is zero or negative, the element and all of its children are skipped.
            for (var loop = 1; loop <= scriptRootElement.Loops; loop++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (string.IsNullOrEmpty(scriptRootElement.SelectedCommand))
                {
                    // An element with no command only waits for its delay, and the wait ends early
                    // when the token is cancelled.
                    await Task.Delay(scriptRootElement.DelayInMilliseconds, cancellationToken);
                }
                else
                {
                    // For a command, the delay is passed to the execution service rather than
                    // awaited here.
                    await Execute(device, scriptRootElement, loop, cancellationToken);
                }

                // Progress counts expected time, not measured time. For example, a 200 ms delay
                // with a command adds 200 plus the default command duration on each loop.
                progressState.DoneInMilliseconds += ScriptCalculationService.GetOwnDuration(scriptRootElement);
                script.CurrentProgressInMilliseconds = progressState.DoneInMilliseconds;
                // Progress is capped at 100, and a total of 0 counts as done to avoid dividing by
                // zero. For example, 1500 done out of 6000 reports 25.
                progress?.Report(progressState.TotalInMilliseconds == 0 ? 100 : Math.Min(100d, 100d * progressState.DoneInMilliseconds / progressState.TotalInMilliseconds));

                // Children run after the element's own step on every loop, so an element with 3
                // loops and 2 children runs 6 child subtrees.
                foreach (var child in scriptRootElement.Children)
                {
                    await ExecuteScript(device, script, child, cancellationToken, progress, progressState);
                }
            }
        }

        public Task ExecuteScript(IUsbDevice device, IScriptElement scriptRootElement, Action<IResponse> responseAction, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task ExportScript(IEnumerable<IScriptElement> scriptRootElement, string filePath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task SaveScript(IScriptElement scriptElements, string scriptName, string description, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        private async Task Execute(IUsbDevice device, IScriptElement scriptElement, int loop, CancellationToken cancellationToken)
        {
            // The request is rebuilt from the command name and parameters, and its parsed
            // Parameters are what gets executed.
            var request = _hidCommandFactory.GetRequest(scriptElement.SelectedCommand, scriptElement.Parameters);
            var requestTimestamp = DateTime.Now;
            var response = await _executionService.ExecuteAsync(device, scriptElement.SelectedCommand, request.Parameters, cancellationToken, scriptElement.DelayInMilliseconds);

            // A null response is logged as "No response" in place of a status.
            OnSendMessage(new MessageEventArgs($"{scriptElement.SelectedCommand} {scriptElement.Parameters} => {response?.MessageStatus.ToString() ?? "No response"}"));
            // With no response, the diagnostics carry an InvalidOperationException instead of a
            // response. The two timestamps bracket the whole exchange.
            var diagnosticsData = response == null
                ? new CommunicationDiagnosticsData(device, request, requestTimestamp, new InvalidOperationException("No response"), DateTime.Now, loop, scriptElement.DelayInMilliseconds)
                : new CommunicationDiagnosticsData(device, request, requestTimestamp, response, DateTime.Now, loop, scriptElement.DelayInMilliseconds);
            DiagnosticsHandler?.Invoke(this, new EventArgs<CommunicationDiagnosticsData>(diagnosticsData));
        }
    }
}

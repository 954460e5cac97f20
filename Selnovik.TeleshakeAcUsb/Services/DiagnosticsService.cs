/*
 * Turns the raw diagnostics of one exchange into a CommandBundle: the request and reply bytes are
 * split into parts by the message transformation service and the timestamps are formatted as text.
 * The bundle goes to the repository, and a failed save is reported on MessageHandler instead of
 * thrown.
 */
using System;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>Stores each command of a script run, with its reply, as a command bundle.</summary>
    public class DiagnosticsService : IDiagnosticsService
    {
        private readonly IDiagnosticsRepository<TransactionResultMessage, DiagnosticDevice, CommandBundle> _diagnosticsRepository;
        private readonly IMessageTransformationService _messageTransformationService;

        public event EventHandler<MessageEventArgs> MessageHandler;

        public DiagnosticsService(IDiagnosticsRepository<TransactionResultMessage, DiagnosticDevice, CommandBundle> diagnosticsRepository,
            IMessageTransformationService messageTransformationService)
        {
            _diagnosticsRepository = diagnosticsRepository;
            _messageTransformationService = messageTransformationService;
        }

        public async Task SaveCommandBundle(CommunicationDiagnosticsData communicationDiagnosticsData)
        {
            var data = communicationDiagnosticsData;
            var request = _messageTransformationService.GetRequestParts(data.Request.Bytes);
            // When the exchange got no reply, Response is null and so is this value; the bundle
            // then carries the exception instead.
            var response = data.Response == null ? null : _messageTransformationService.GetResponseParts(data.Response.Bytes);

            // Both ids are 0. The end time is the reply time, or else the exception time. Without
            // a reply, the reply fields become null, -1 and the exception message; with a reply,
            // its value bytes are joined with spaces, as the request's are.
            var commandBundle = new CommandBundle(0, new DiagnosticDevice(0, data.Device.Name, data.Device.Path),
                Format(data.RequestTimestamp), Format(data.ResponseTimestamp ?? data.ExceptionTimestamp),
                request.Item1, string.Join(" ", request.Item2), data.LoopCount, data.DelayInMilliseconds,
                response?.Item1, response?.Item2 ?? -1, response == null ? data.Exception?.Message : string.Join(" ", response.Item3));

            var result = await _diagnosticsRepository.SaveCommandBundle(commandBundle);

            // Only a result other than Success is reported, as an Error-level message; the method
            // completes normally either way.
            if (result.TransactionResult != TransactionResult.Success)
            {
                OnSendMessage(new MessageEventArgs(false, result.ToString(), LogLevel.Error));
            }
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        /// <summary>
        /// A missing timestamp stays null instead of becoming text.
        /// </summary>
        private static string Format(DateTime? timestamp)
        {
            return timestamp?.ToString(Constants.DATETIME_FORMAT_COMPLETE_SORTABLE);
        }
    }
}

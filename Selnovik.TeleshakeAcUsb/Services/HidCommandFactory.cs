/*
 * Looks up a command name in the definition service, which it fills at construction when empty,
 * and builds a Request from the definition's command bytes and parameter bytes. The text overload
 * converts the parameters through the definition service. The byte overload passes the bytes on
 * unchanged and does not check them. Unknown commands and invalid parameters are both reported on
 * MessageHandler and thrown as ArgumentException, which ExecutionService catches.
 */
using System;
using System.Collections.Generic;
using Selnovik.TeleshakeAcUsb.CommandSet;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Builds requests from the command definitions: the command's two bytes, then its parameters
    /// converted and validated by their data types.
    /// </summary>
    public class HidCommandFactory : IHidCommandFactory
    {
        private readonly ICommandDefinitionService _commandDefinitionService;

        public event EventHandler<MessageEventArgs> MessageHandler;

        public HidCommandFactory(ICommandDefinitionService commandDefinitionService)
        {
            _commandDefinitionService = commandDefinitionService;

            // Definitions are loaded only when the service holds none, so a service that is
            // already filled is not loaded again.
            if (_commandDefinitionService.CommandDefinitions.Count == 0)
                _commandDefinitionService.LoadCommandDefinitions();
        }

        public IRequest GetRequest(string cmd, string payload)
        {
            var commandDefinition = GetCommandDefinition(cmd);

            byte[] values;
            // Any exception from the conversion is replaced by an ArgumentException whose message
            // names the command and the payload and includes the original message.
            try
            {
                values = _commandDefinitionService.GetBytes(commandDefinition.Parameters, payload);
            }
            catch (Exception exception)
            {
                throw Refuse($"Invalid parameters '{payload}' for command '{commandDefinition.CommandName}': {exception.Message}");
            }

            return new Request(commandDefinition.CommandBytes, values);
        }

        public IRequest GetRequest(string cmd, byte[] values)
        {
            // The bytes are used exactly as given, with no check against the definition's
            // parameters.
            return new Request(GetCommandDefinition(cmd).CommandBytes, values);
        }

        public IRequest GetRequest(string cmd, NiceType parameter)
        {
            throw new NotImplementedException();
        }

        public IRequest GetRequest(string cmd, NiceType parameter, byte[] keyword)
        {
            throw new NotImplementedException();
        }

        public byte[] GetRequest(byte[] input)
        {
            throw new NotImplementedException();
        }

        public byte[] GetRequest(string input)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<CommandDefinition> ValidCommands => throw new NotImplementedException();

        public string GetCommandString(byte[] command)
        {
            throw new NotImplementedException();
        }

        public void OnSendMessage(MessageEventArgs messageEventArgs)
        {
            MessageHandler?.Invoke(this, messageEventArgs);
        }

        private CommandDefinition GetCommandDefinition(string cmd)
        {
            // A null name is refused as an unknown command rather than passed to the lookup.
            if (cmd == null || !_commandDefinitionService.CommandDefinitions.TryGetValue(cmd, out var commandDefinition))
            {
                throw Refuse($"Unknown command '{cmd}'");
            }

            return commandDefinition;
        }

        /// <summary>
        /// The message goes out before the caller throws the returned exception, so subscribers see
        /// it even when the exception is caught later.
        /// </summary>
        private ArgumentException Refuse(string message)
        {
            OnSendMessage(new ActionResultMessage(false, message, LogLevel.Error));
            return new ArgumentException(message);
        }
    }
}

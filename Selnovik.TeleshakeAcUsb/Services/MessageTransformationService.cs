/*
 * Turns raw request and reply bytes into text. It finds the command definition whose command bytes
 * match, then reads the parameter or response data types of that definition one after another,
 * starting right after the metadata. Requests are matched from HID_REQUEST_START_INDEX and replies
 * from byte 0. When no definition matches, the name falls back to the command bytes in hex and no
 * values are read. The constructor loads the definitions when none are loaded yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Selnovik.TeleshakeAcUsb.CommandSet;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Extensions;

namespace Selnovik.TeleshakeAcUsb.Services
{
    /// <summary>
    /// Reads requests and replies as text: the command name, the status and the values in the data
    /// types that the command definition gives.
    /// </summary>
    public class MessageTransformationService : IMessageTransformationService
    {
        private readonly ICommandDefinitionService _commandDefinitionService;

        public MessageTransformationService(ICommandDefinitionService commandDefinitionService)
        {
            _commandDefinitionService = commandDefinitionService;

            // Loading only when the collection is empty leaves definitions that were already
            // loaded as they are.
            if (_commandDefinitionService.CommandDefinitions.Count == 0)
                _commandDefinitionService.LoadCommandDefinitions();
        }

        public Tuple<string, IList<string>> GetRequestParts(byte[] message)
        {
            // Skipping to the start index lines the command bytes up at index 0 for matching. The
            // values are still read from the full message, after its metadata.
            var commandDefinition = Find(message.Skip(TeleshakeAcUsbConstants.HID_REQUEST_START_INDEX).ToArray());
            var values = GetValues(message, TeleshakeAcUsbConstants.HID_REQUEST_MESSAGE_METADATA_LENGTH, commandDefinition?.Parameters);
            return Tuple.Create(GetName(commandDefinition, message, TeleshakeAcUsbConstants.HID_REQUEST_START_INDEX), values);
        }

        public Tuple<string, int, IList<string>> GetResponseParts(byte[] message)
        {
            var commandDefinition = Find(message);
            var values = GetValues(message, TeleshakeAcUsbConstants.HID_RESPONSE_MESSAGE_METADATA_LENGTH, commandDefinition?.Responses);
            // The status byte is returned as an int. BeautifyResponse casts it back to
            // MessageStatus.
            return Tuple.Create(GetName(commandDefinition, message, 0), (int)message[TeleshakeAcUsbConstants.HID_RESPONSE_STATUSMESSAGE_INDEX], values);
        }

        public string BeautifyResponse(IResponse message, bool transformBytes = false)
        {
            return BeautifyResponse(message.Bytes, transformBytes);
        }

        /// <summary>
        /// One line: command, status, then the values, as typed values when transformBytes is true
        /// and as hexadecimal bytes otherwise.
        /// </summary>
        public string BeautifyResponse(byte[] message, bool transformBytes = false)
        {
            var parts = GetResponseParts(message);
            var values = transformBytes
                ? string.Join(" ", parts.Item3)
                : message.Skip(TeleshakeAcUsbConstants.HID_RESPONSE_MESSAGE_METADATA_LENGTH).Take(Length(Find(message)?.Responses)).ToArray().ByteArrayToString();
            // TrimEnd removes the trailing space when there are no values.
            return $"{parts.Item1} {(MessageStatus)parts.Item2} {values}".TrimEnd();
        }

        public string BeautifyRequest(IRequest message, bool transformBytes = false)
        {
            throw new NotImplementedException();
        }

        public string BeautifyRequest(byte[] message, bool transformBytes = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>The error codes from message byte 4 on, each with its description if asked for.</summary>
        public string GetFormattedErrorCodes(byte[] message, bool includeErrorDescription)
        {
            // Zero bytes are skipped, so only nonzero bytes count as error codes. A value missing
            // from the map is shown as "Unknown error".
            var codes = message.Skip(TeleshakeAcUsbConstants.HID_RESPONSE_MESSAGE_METADATA_LENGTH + 1).Where(x => x != 0).Select(x =>
            {
                var errorCode = (ErrorCodes)x;
                var description = TeleshakeAcUsbConstants.ErrorCodeDescriptionMap.TryGetValue(errorCode, out var text) ? text : "Unknown error";
                return includeErrorDescription ? $"{x} ({description})" : $"{x}";
            });
            return string.Join(", ", codes);
        }

        public List<NiceType> MakeNiceResponse(IResponse message)
        {
            throw new NotImplementedException();
        }

        private CommandDefinition Find(byte[] command)
        {
            // The first definition whose command bytes match wins, in the order the dictionary
            // enumerates its values.
            return _commandDefinitionService.CommandDefinitions.Values.FirstOrDefault(x => x.CommandBytesEqual(command));
        }

        private static string GetName(CommandDefinition commandDefinition, byte[] message, int offset)
        {
            // BitConverter.ToString writes the bytes as dash-separated hex pairs, such as
            // "0A-1F-03".
            return commandDefinition?.CommandName ?? BitConverter.ToString(message, offset, TeleshakeAcUsbConstants.COMMAND_BYTES_LENGTH);
        }

        private static int Length(IEnumerable<ICommandItemDataType> dataTypes)
        {
            // Type.GetType gives null for a name it cannot resolve, and Size then throws
            // ArgumentNullException from Marshal.SizeOf.
            return dataTypes?.Sum(x => Size(Type.GetType(x.DataType))) ?? 0;
        }

        private static int Size(Type type)
        {
            // bool needs its own case because Marshal.SizeOf(typeof(bool)) is 4 (the Win32 BOOL
            // size), while BitConverter.ToBoolean reads one byte, which is sizeof(bool).
            return type == typeof(bool) ? sizeof(bool) : Marshal.SizeOf(type);
        }

        private static IList<string> GetValues(byte[] message, int offset, IEnumerable<ICommandItemDataType> dataTypes)
        {
            var values = new List<string>();

            foreach (var dataType in dataTypes ?? Enumerable.Empty<ICommandItemDataType>())
            {
                var type = Type.GetType(dataType.DataType);
                values.Add(ToText(type, message, offset));
                // Values are packed with no gaps. For example, an int then a bool starting at
                // offset o are read at o to o+3 and at o+4, and the next value starts at o+5.
                offset += Size(type);
            }

            return values;
        }

        /// <summary>
        /// BitConverter reads in the machine's byte order, and float and double are formatted in
        /// the current culture. Reading past the end of the message throws.
        /// </summary>
        private static string ToText(Type type, byte[] message, int offset)
        {
            if (type == typeof(bool))
                return BitConverter.ToBoolean(message, offset).ToString();
            if (type == typeof(byte))
                return message[offset].ToString();
            if (type == typeof(short))
                return BitConverter.ToInt16(message, offset).ToString();
            if (type == typeof(ushort))
                return BitConverter.ToUInt16(message, offset).ToString();
            if (type == typeof(int))
                return BitConverter.ToInt32(message, offset).ToString();
            if (type == typeof(uint))
                return BitConverter.ToUInt32(message, offset).ToString();
            if (type == typeof(float))
                return BitConverter.ToSingle(message, offset).ToString();
            if (type == typeof(double))
                return BitConverter.ToDouble(message, offset).ToString();
            if (type == typeof(long))
                return BitConverter.ToInt64(message, offset).ToString();
            if (type == typeof(ulong))
                return BitConverter.ToUInt64(message, offset).ToString();

            // Any type not listed above throws, such as sbyte, char or string.
            throw new NotSupportedException($"Unknown Type '{type}'");
        }
    }
}

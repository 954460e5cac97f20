/*
 * Converts a command's parameter text into the raw byte payload sent to the device, and loads
 * command definitions from a JSON resource embedded in the assembly. The list overload of GetBytes
 * splits the text on spaces. GetCmdParameterInfos then checks each value against its validators
 * and converts it with the single-value GetBytes, and the private overload joins the pieces in
 * parameter order. The only state is the CommandDefinitions dictionary, which
 * LoadCommandDefinitions replaces. Failed validation throws ArgumentException, and an unsupported
 * data type throws NotSupportedException.
 */
using System;
using Selnovik.HidDevice.Shared.Domain;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Selnovik.TeleshakeAcUsb.CommandSet;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public class CommandDefinitionService : ICommandDefinitionService
    {
        /// <summary>
        /// One converted parameter: its bytes, its type, and how many of those bytes go into the
        /// payload.
        /// </summary>
        private struct CmdParameterInfo
        {
            public byte[] Bytes { get; set; }
            public Type Type { get; set; }
            public int Length { get; set; }
        }

        /// <summary>
        /// Resolves the type from its name, such as "System.Int16", and encodes the value with
        /// BitConverter, so multi-byte values come out in the machine's byte order; "300" as
        /// System.Int16 gives 2C 01 on a little-endian machine. A name Type.GetType cannot resolve
        /// yields null, which falls through every check to NotSupportedException.
        /// </summary>
        public byte[] GetBytes(string systemType, string parameterValue)
        {
            var type = Type.GetType(systemType);
            if (type == typeof(bool))
            {
                // Any text other than "1" or "true", ignoring case and surrounding spaces, encodes
                // false.
                bool boolParam = parameterValue.Trim().ToLowerInvariant() == "1" || parameterValue.Trim().ToLowerInvariant() == "true";
                return BitConverter.GetBytes(boolParam);
            }
            // Byte values are read as hexadecimal, unlike the numeric types below, so "1F" gives
            // 31 and "10" gives 16.
            if (type == typeof(byte))
                return new[] { Convert.ToByte(parameterValue, 16) };
            if (type == typeof(char))
                return BitConverter.GetBytes(char.Parse(parameterValue));
            if (type == typeof(short))
                return BitConverter.GetBytes(short.Parse(parameterValue));
            if (type == typeof(ushort))
                return BitConverter.GetBytes(ushort.Parse(parameterValue));
            if (type == typeof(int))
                return BitConverter.GetBytes(int.Parse(parameterValue));
            if (type == typeof(uint))
                return BitConverter.GetBytes(uint.Parse(parameterValue));
            if (type == typeof(float))
                return BitConverter.GetBytes(float.Parse(parameterValue));
            if (type == typeof(double))
                return BitConverter.GetBytes(double.Parse(parameterValue));
            if (type == typeof(long))
                return BitConverter.GetBytes(long.Parse(parameterValue));
            if (type == typeof(ulong))
                return BitConverter.GetBytes(ulong.Parse(parameterValue));

            throw new NotSupportedException($"Unknown Type '{type}'");
        }

        /// <summary>
        /// Builds the payload for a whole parameter list, matching values to parameters by
        /// position. Repeated spaces are skipped, so "0A   300" for a byte and a short yields the
        /// values "0A" and "300" and the bytes 0A 2C 01 on a little-endian machine.
        /// </summary>
        public byte[] GetBytes(List<CommandParameter> systemTypes, string parameterValues)
        {
            var cmdParameterValues = new List<string>();

            // With no text, each value-type parameter gets its type's default as text, such as "0"
            // for numbers and "False" for bool, so such a command sends zeros.
            if (string.IsNullOrEmpty(parameterValues))
            {
                foreach (var item in systemTypes)
                {
                    var type = Type.GetType(item.DataType);
                    if (type.IsValueType)
                        cmdParameterValues.Add(Activator.CreateInstance(type).ToString());
                }
            }
            else
                cmdParameterValues = parameterValues.Split(' ').Where(x => !string.IsNullOrEmpty(x)).ToList();

            // Values are indexed by parameter position, so fewer values than parameters throws
            // ArgumentOutOfRangeException, while extra values are ignored.
            var paramInfos = GetCmdParameterInfos(systemTypes, cmdParameterValues);
            return GetBytes(paramInfos);
        }

        /// <summary>
        /// Allocates the summed lengths once and copies each parameter's bytes directly after the
        /// previous one, keeping list order; an empty list gives an empty array.
        /// </summary>
        private byte[] GetBytes(IList<CmdParameterInfo> paramInfos)
        {
            var paramBytes = new byte[paramInfos.Sum(x => x.Length)];
            int i = 0;
            for (int j = 0; j < paramInfos.Count; j++)
            {
                // Copies Length bytes rather than the whole Bytes array, so the recorded length
                // decides how much of each value is sent.
                Array.Copy(paramInfos[j].Bytes, 0, paramBytes, i, paramInfos[j].Length);
                i += paramInfos[j].Length;
            }
            return paramBytes;
        }

        /// <summary>
        /// Returns false instead of throwing: a missing resource, malformed JSON or two definitions
        /// with the same CommandName all end in the catch block.
        /// </summary>
        public bool LoadCommandDefinitions()
        {
            try
            {
                var serializedCmdDefinitionContent = string.Empty;

                using (var strm = GetType().Assembly.GetManifestResourceStream(TeleshakeAcUsbConstants.COMMAND_DEFINITIONS_RESOURCE_NAME))
                {
                    using (var sr = new System.IO.StreamReader(strm))
                        serializedCmdDefinitionContent = sr.ReadToEnd();
                }
                var deserializedCmdDefinitionContent = JsonConvert.DeserializeObject<List<CommandDefinition>>(serializedCmdDefinitionContent);
                // The dictionary is replaced before validation, so definitions that fail
                // ValidateCommandDefinitions are still in place when false is returned.
                CommandDefinitions = deserializedCmdDefinitionContent.ToDictionary(x => x.CommandName, x => x);

                return ValidateCommandDefinitions();
            }
            catch (Exception ex)
            {
                // The exception is only written to the console; callers see just the false result.
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs every validator of a parameter before converting it, so the first failing value
        /// stops the whole payload with an ArgumentException naming the validator and the value.
        /// </summary>
        private IList<CmdParameterInfo> GetCmdParameterInfos(List<CommandParameter> systemTypes, List<string> parameterValues)
        {
            var cmdParamInfos = new List<CmdParameterInfo>();
            for (int i = 0; i < systemTypes.Count; i++)
            {
                var type = Type.GetType(systemTypes[i].DataType);
                if (systemTypes[i].Validators.Count > 0)
                {
                    foreach (var validator in systemTypes[i].Validators)
                    {
                        if (!ValidateParameter(validator, type, parameterValues[i]))
                        {
                            throw new System.ArgumentException($"Parameter Validation ('{validator.ValidatorType}') failed for Parameter Value '{parameterValues[i]}'");
                        }
                    }
                }

                // bool is sized with sizeof because Marshal.SizeOf treats it as a four-byte Win32
                // BOOL, while BitConverter produces one byte for it.
                cmdParamInfos.Add(new CmdParameterInfo
                {
                    Type = type,
                    Length = (type == typeof(bool)) ? sizeof(bool) : Marshal.SizeOf(type),
                    Bytes = GetBytes(systemTypes[i].DataType, parameterValues[i])
                });
            }
            return cmdParamInfos;
        }

        /// <summary>
        /// Checks one value against one validator. The validator name is parsed with Enum.Parse
        /// first, so an unknown name throws ArgumentException even for bool parameters, whose value
        /// is only checked to be "1", "0", "true" or "false" regardless of the validator.
        /// </summary>
        private bool ValidateParameter(CommandParameterValidator commandParameterValidator, Type type, string parameterValue)
        {
            var validatorType = (ValidatorType)Enum.Parse(typeof(ValidatorType), commandParameterValidator.ValidatorType);

            if (type == typeof(bool))
            {
                var boolParameterValue = parameterValue.Trim().ToLowerInvariant();
                bool falseOption = boolParameterValue == "0" || boolParameterValue == "false";
                return boolParameterValue == "1" || boolParameterValue == "true" || falseOption;
            }
            if (type == typeof(byte))
            {
                // Byte values are hexadecimal, as GetBytes sends them.
                var parameter = Convert.ToByte(parameterValue, 16);
                // The bound in Payload is read as hexadecimal as well, so a Max of "64" allows
                // values up to 100.
                var minMaxValue = Convert.ToByte(commandParameterValidator.Payload, 16);
                switch (validatorType)
                {
                    case ValidatorType.Min:
                        return parameter >= minMaxValue;
                    case ValidatorType.Max:
                        return parameter <= minMaxValue;
                    default:
                        throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
                }
            }

            // Each remaining numeric type goes to a matching helper that parses both the value and
            // the bound as decimal text.
            if (type == typeof(short))
                return IsValidInt16(validatorType, commandParameterValidator, parameterValue);
            if (type == typeof(ushort))
                return IsValidUInt16(validatorType, commandParameterValidator, parameterValue);
            if (type == typeof(int))
                return IsValidInt32(validatorType, commandParameterValidator, parameterValue);
            if (type == typeof(uint))
                return IsValidUInt32(validatorType, commandParameterValidator, parameterValue);
            if (type == typeof(float))
                return IsValidFloat(validatorType, commandParameterValidator, parameterValue);
            if (type == typeof(double))
                return IsValidDouble(validatorType, commandParameterValidator, parameterValue);
            if (type == typeof(long))
                return IsValidInt64(validatorType, commandParameterValidator, parameterValue);
            if (type == typeof(ulong))
                return IsValidUInt64(validatorType, commandParameterValidator, parameterValue);

            throw new NotSupportedException($"Unknown Type '{type}'");
        }

        /// <summary>
        /// Min and Max are inclusive: with a Min payload of "10", "10" passes and "9" fails. A
        /// value or payload that is not a number in the Int16 range makes Parse throw instead of
        /// returning false.
        /// </summary>
        private bool IsValidInt16(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = short.Parse(parameterValue);
            var minMaxValue = short.Parse(commandParameterValidator.Payload);

            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Same inclusive check for UInt16; a negative value such as "-1" throws OverflowException
        /// rather than failing the check.
        /// </summary>
        private bool IsValidUInt16(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = ushort.Parse(parameterValue);
            var minMaxValue = ushort.Parse(commandParameterValidator.Payload);

            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Same inclusive Min/Max check over Int32, with Parse throwing on text that is not a
        /// number in range.
        /// </summary>
        private bool IsValidInt32(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = int.Parse(parameterValue);
            var minMaxValue = int.Parse(commandParameterValidator.Payload);
            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Same inclusive check for UInt32, where both the bound and the value must be non-negative
        /// to parse.
        /// </summary>
        private bool IsValidUInt32(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = uint.Parse(parameterValue);
            var minMaxValue = uint.Parse(commandParameterValidator.Payload);
            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Same inclusive check for float; both strings are parsed with the current culture's
        /// number format.
        /// </summary>
        private bool IsValidFloat(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = float.Parse(parameterValue);
            var minMaxValue = float.Parse(commandParameterValidator.Payload);
            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Same inclusive check for double, also parsed with the current culture's number format.
        /// </summary>
        private bool IsValidDouble(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = double.Parse(parameterValue);
            var minMaxValue = double.Parse(commandParameterValidator.Payload);
            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Same inclusive Min/Max check over Int64.
        /// </summary>
        private bool IsValidInt64(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = long.Parse(parameterValue);
            var minMaxValue = long.Parse(commandParameterValidator.Payload);
            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Same inclusive check for UInt64; both sides stay unsigned, so values above long.MaxValue
        /// compare correctly.
        /// </summary>
        private bool IsValidUInt64(ValidatorType validatorType, CommandParameterValidator commandParameterValidator, string parameterValue)
        {
            var parameter = ulong.Parse(parameterValue);
            var minMaxValue = ulong.Parse(commandParameterValidator.Payload);
            switch (validatorType)
            {
                case ValidatorType.Min:
                    return parameter >= minMaxValue;
                case ValidatorType.Max:
                    return parameter <= minMaxValue;
                default:
                    throw new NotSupportedException($"Unknown Validator Type '{validatorType}'");
            }
        }

        /// <summary>
        /// Starts empty rather than null, so callers can test Count before any load.
        /// </summary>
        public Dictionary<string, CommandDefinition> CommandDefinitions { get; private set; } = new Dictionary<string, CommandDefinition>();

        /// <summary>
        /// Every definition needs a CommandType of length 1 and a CommandSubType of length 2; one
        /// bad entry makes the whole load report false. An empty dictionary passes.
        /// </summary>
        private bool ValidateCommandDefinitions()
        {
            if (CommandDefinitions.Any(x => x.Value.CommandType.Length != 1 || x.Value.CommandSubType.Length != 2))
                return false;

            return true;
        }
    }
}

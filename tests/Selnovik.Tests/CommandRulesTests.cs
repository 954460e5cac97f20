/*
 * Checks the rules in the command set that CommandDefinitionService loads. It covers how parameter
 * text becomes bytes by data type and validators, the hex and unit text helpers, how typed text
 * splits into command and parameter, which sensors the target-temperature composite command reads,
 * and how the password service reports a unit that has no key. xUnit builds a new instance for
 * every test, so the constructor loads the definitions again before each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb;
using Selnovik.TeleshakeAcUsb.CommandSet;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.CompositeCommands;
using Selnovik.TeleshakeAcUsb.Extensions;
using Selnovik.TeleshakeAcUsb.Scripting;
using Selnovik.TeleshakeAcUsb.Services;
using Xunit;

namespace Selnovik.Tests
{
    /// <summary>The rules the device jobs rest on, on the loaded command set.</summary>
    public class CommandRulesTests
    {
        private readonly CommandDefinitionService _commandDefinitions = new CommandDefinitionService();

        public CommandRulesTests()
        {
            // If loading fails, every test fails here at construction instead of later at a
            // CommandDefinitions lookup.
            Assert.True(_commandDefinitions.LoadCommandDefinitions());
        }

        [Fact]
        public void GetBytes_converts_by_data_type_and_applies_the_validators()
        {
            Assert.Equal(BitConverter.GetBytes(37.5f), _commandDefinitions.GetBytes("System.Single", "37.5"));
            // Text for "System.Byte" is read as hexadecimal, so "1F" gives the single byte 0x1F
            // (31), not a decimal parse.
            Assert.Equal(new byte[] { 0x1F }, _commandDefinitions.GetBytes("System.Byte", "1F"));
            // SSR's parameter is converted as a 16-bit short, so "1200" gives the two bytes
            // BitConverter produces for (short)1200.
            Assert.Equal(BitConverter.GetBytes((short)1200), _commandDefinitions.GetBytes(_commandDefinitions.CommandDefinitions["SSR"].Parameters, "1200"));
            // Empty text for ATE is not refused; it gives one zero byte.
            Assert.Equal(new byte[] { 0 }, _commandDefinitions.GetBytes(_commandDefinitions.CommandDefinitions["ATE"].Parameters, ""));

            var targetTemperature = _commandDefinitions.CommandDefinitions["STT"].Parameters;
            Assert.Equal(BitConverter.GetBytes(95f), _commandDefinitions.GetBytes(targetTemperature, "95"));
            // The same STT parameter accepts 95 but refuses 19.9 as outside its validators, by
            // throwing ArgumentException rather than returning bytes.
            Assert.Throws<ArgumentException>(() => _commandDefinitions.GetBytes(targetTemperature, "19.9"));
            Assert.Throws<ArgumentException>(() => _commandDefinitions.GetBytes(_commandDefinitions.CommandDefinitions["ACE"].Parameters, "2"));

            // A byte is validated as the hexadecimal value that is sent.
            var sensor = new CommandParameter { DataType = "System.Byte" };
            // Validator payloads for a byte are hex as well: Min "10" is 16 and Max "7F" is 127,
            // so "1F" (31) passes and "80" (128) is above Max.
            sensor.Validators.Add(new CommandParameterValidator { ValidatorType = "Min", Payload = "10" });
            sensor.Validators.Add(new CommandParameterValidator { ValidatorType = "Max", Payload = "7F" });
            var parameters = new List<CommandParameter> { sensor };
            Assert.Equal(new byte[] { 0x1F }, _commandDefinitions.GetBytes(parameters, "1F"));
            Assert.Throws<ArgumentException>(() => _commandDefinitions.GetBytes(parameters, "80"));
        }

        [Fact]
        public void Hex_text_and_SI_unit_text_keep_the_value()
        {
            // The leading space is skipped, and the single digit "A" becomes one byte of value 10.
            Assert.Equal(new byte[] { 0x0A }, " A".StringToByteArray());
            // Both helpers give the same text for the same span, because 5000 ms is shown as 5 s.
            Assert.Equal("5 s", 5.0.SecondsToText());
            Assert.Equal("5 s", 5000.0.MilliSecondsToText());
        }

        [Fact]
        public void CommandSeparationService_takes_the_command_out_of_typed_text()
        {
            var separation = new CommandSeparationService(new CommandDefinitionService());

            // With no command given, the first word of the text is taken as the command and
            // upper-cased, and the rest becomes the parameter: "stt 37.5" gives ("STT", "37.5").
            Assert.Equal(Tuple.Create("STT", "37.5"), separation.GetCommandBundle("", "stt 37.5"));
            // When the command is passed separately, the text is kept whole as its parameter.
            Assert.Equal(Tuple.Create("RAT", "1"), separation.GetCommandBundle("RAT", "1"));
        }

        [Fact]
        public void The_temperature_command_reads_the_sensors_it_is_asked_for()
        {
            var factory = new CompositeCommandFactory();
            // Takes the parameters of the children of the composite command's last child, which
            // are the sensor numbers that step reads.
            string[] Sensors(int? sensor) => factory.GetTargetTemperatureCommand(37, 3, sensor).Children.Last().Children.Select(x => x.Parameters).ToArray();

            // No sensor means both sensors 0 and 1 are read; a given sensor means only that one;
            // sensor 2 is refused with ArgumentOutOfRangeException.
            Assert.Equal(new[] { "0", "1" }, Sensors(null));
            Assert.Equal(new[] { "1" }, Sensors(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => Sensors(2));
        }

        [Fact]
        public void The_password_service_reports_a_unit_without_a_key()
        {
            var passwords = new PasswordServiceDummy();
            MessageEventArgs reported = null;
            // The handler keeps the last message raised; if GetKey raised none, reported stays
            // null and the Success check fails with a NullReferenceException.
            passwords.MessageHandler += (_, e) => reported = e;

            Assert.Empty(passwords.GetKey(new UsbDevice("hidstub:none", "0-0-0")));
            Assert.False(reported.Success);
            // GetDevKey derives an 8-byte key from a number; the upload test in
            // DeviceServicesTests uses it with the unit's ShortName.
            Assert.Equal(8, passwords.GetDevKey(12345).Length);
        }
    }
}

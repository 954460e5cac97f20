/*
 * Runs each device job through the adapter's Context against the units that StandIn provides, and
 * checks replies, statuses, formatted text and failure behaviour. ContextFixture sets the Context
 * up once, and all tests in DeviceServicesTests share it. Tests that change a unit (unplugging it,
 * changing its voltage or clamp state) put it back afterwards, in a finally block or as their last
 * step, so later tests find the unit in the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared;
using Selnovik.HidDevice.Shared.Domain;
using Selnovik.TeleshakeAcUsb;
using Selnovik.TeleshakeAcUsb.Adapter;
using Selnovik.TeleshakeAcUsb.Communication;
using Selnovik.TeleshakeAcUsb.Communication.Messages;
using Selnovik.TeleshakeAcUsb.Device;
using Selnovik.TeleshakeAcUsb.Device.FileSystem;
using Selnovik.TeleshakeAcUsb.Services;
using Xunit;

namespace Selnovik.Tests
{
    /// <summary>
    /// xUnit creates this once for each test class that declares
    /// IClassFixture&lt;ContextFixture&gt; and shares it among that class's tests, so Setup runs
    /// once per class.
    /// </summary>
    public class ContextFixture
    {
        public Context Context { get; } = new Context();

        public ContextFixture()
        {
            Context.Setup();
        }

        /// <summary>
        /// Single throws when no device, or more than one device, has the path.
        /// </summary>
        public IUsbDevice Unit(string path) => Context.Devices.Single(x => x.Path == path);

        /// <summary>
        /// Services come from the Context's own container, so tests get them as Context registered
        /// them.
        /// </summary>
        public T Resolve<T>() => Context.IoCContainer.Resolve<T>();
    }

    /// <summary>Every device job through the adapter's Context, against the stand-in units.</summary>
    public class DeviceServicesTests : IClassFixture<ContextFixture>
    {
        private readonly ContextFixture _fixture;
        private readonly Context _context;
        private readonly IExecutionService _execution;
        private readonly CancellationToken _none = CancellationToken.None;

        public DeviceServicesTests(ContextFixture fixture)
        {
            _fixture = fixture;
            _context = fixture.Context;
            // The execution service is resolved once per test instance from the shared container;
            // message handlers added to it are only removed where a test unsubscribes.
            _execution = fixture.Resolve<IExecutionService>();
        }

        /// <summary>
        /// Devices lists only the two shakers, in this order, although the raw search in
        /// HidApiTests also finds a third unit. The name joins the two ids in decimal with the
        /// serial: 0x34CE is 13518 and 0x3702 is 14082. ShortName is the serial without its leading
        /// zeros, so "00012345" becomes "12345".
        /// </summary>
        [Fact]
        public void Setup_finds_and_names_both_shaker_units_and_loads_the_command_set()
        {
            Assert.Equal(new[] { StandIn.Shaker1, StandIn.Shaker2 }, _context.Devices.Select(x => x.Path));
            Assert.Equal("13518-14082-00012345", _context.Devices[0].Name);
            Assert.Equal(new[] { "12345", "67890" }, _context.Devices.Select(x => x.ShortName));
            foreach (var command in new[] { "REC", "RNE", "SEC", "SZZ", "RHV", "RAT", "STT", "ATE", "SSR", "ASE", "ACE", "RCS", "RSR", "SRS" })
            {
                Assert.Contains(command, _context.CommandMap.Keys);
            }
        }

        [Fact]
        public void Setup_with_the_file_logger_writes_the_log_file()
        {
            // The log file is expected in the output directory, and a second Context is set up
            // only to switch the file logger on.
            var logFile = Path.Combine(AppContext.BaseDirectory, "Selnovik.TeleshakeAcUsb.log");
            new Context().Setup(useFileLogger: true);

            Assert.Contains("Selnovik.Bootstrapper gestartet", File.ReadAllText(logFile));
        }

        [Fact]
        public void ExecuteCommand_by_name_and_by_request_gives_the_reply_and_refuses_bad_input()
        {
            var unit = _fixture.Unit(StandIn.Shaker1);

            // By name, the parameter goes through the command set, and the reply echoes the
            // command bytes of the request.
            var reply = _context.ExecuteCommand(unit, "RAT", "1");
            Assert.Equal(MessageStatus.HIDCommandOk, reply.MessageStatus);
            Assert.Equal(_context.CommandMap["RAT"].CommandBytes, reply.Command);

            // A hand-built Request skips the validators, so 120 reaches the unit and comes back as
            // HIDCommandWrongParameter instead of an exception.
            var outOfRange = new Request(_context.CommandMap["STT"].CommandBytes, BitConverter.GetBytes(120f));
            Assert.Equal(MessageStatus.HIDCommandWrongParameter, _context.ExecuteCommand(unit, outOfRange).MessageStatus);
            // Command bytes the unit does not know are still sent, and the unit answers with
            // HIDCommandUnknown.
            Assert.Equal(MessageStatus.HIDCommandUnknown, _context.ExecuteCommand(unit, new Request(new byte[] { 0x52, 0x7F }, new byte[0])).MessageStatus);

            // An unknown name or a refused parameter fails before anything is sent. ExecuteCommand
            // surfaces these failures wrapped in an AggregateException, so the inner exception
            // carries the message or the ArgumentException.
            var unknown = Assert.Throws<AggregateException>(() => _context.ExecuteCommand(unit, "XYZ", ""));
            Assert.Contains("Unknown command 'XYZ'", unknown.InnerException.Message);
            var invalid = Assert.Throws<AggregateException>(() => _context.ExecuteCommand(unit, "ATE", "2"));
            Assert.IsType<ArgumentException>(invalid.InnerException);
        }

        [Fact]
        public async Task A_failed_exchange_is_reported_and_gives_no_reply()
        {
            var unit = _fixture.Unit(StandIn.Shaker2);
            var manager = _context.HidDeviceManager;
            var request = _context.CommandFactory.GetRequest("RHV", "");
            var messages = new List<string>();
            // The list is locked because the handler may be raised from more than one thread.
            _execution.MessageHandler += (_, e) => { lock (messages) messages.Add(e.Message); };

            // An unknown path gives KeyNotFoundException. A token that is already cancelled gives
            // OperationCanceledException or a subtype, which is why ThrowsAnyAsync is used.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => manager.ResponseByRequest("no:such:unit", request, _none));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => manager.ResponseByRequest(unit.Path, request, new CancellationToken(true)));

            // While the unit is unplugged, ExecuteAsync returns null instead of throwing, and
            // HasPowerSupplyAsync reads that as no supply. The failure is reported as a message
            // starting with the ShortName.
            StandIn.Plug(StandIn.Shaker2, 0);
            try
            {
                Assert.Null(await _execution.ExecuteAsync(unit, "RHV", "", _none));
                Assert.False(await _execution.HasPowerSupplyAsync(unit));
                Assert.Contains(messages, x => x.StartsWith("67890: RHV failed"));
            }
            finally
            {
                // The unit is plugged back in even if an assertion fails, so the check below and
                // later tests can reach it again.
                StandIn.Plug(StandIn.Shaker2, 1);
            }

            Assert.NotNull(await _execution.ExecuteAsync(unit, "RHV", "", _none));
        }

        [Fact]
        public async Task A_wait_cut_short_after_the_reply_still_gives_the_reply()
        {
            using var stop = new CancellationTokenSource();
            // The token is cancelled only when the RSR reply message is raised. ExecuteAsync must
            // then still return that reply, not null and not an exception.
            EventHandler<MessageEventArgs> replied = (_, e) => { if (e.Message.StartsWith("67890: RSR =>")) stop.Cancel(); };
            _execution.MessageHandler += replied;

            Assert.NotNull(await _execution.ExecuteAsync(_fixture.Unit(StandIn.Shaker2), "RSR", "", stop.Token, 60000));
            // Unsubscribing keeps this handler from cancelling a disposed source when later tests
            // raise RSR messages.
            _execution.MessageHandler -= replied;
        }

        [Fact]
        public async Task Device_information_gives_firmware_version_and_a_known_article_number()
        {
            var unit = _fixture.Unit(StandIn.Shaker1);

            Assert.Equal("1.4.2", await _execution.GetFirmwareVersion(unit));
            // The article number read from the unit is used as a key into DeviceType, which throws
            // if the number is not listed.
            Assert.Equal("Teleshake 95 AC USB 2mm", TeleshakeAcUsbConstants.DeviceType[await _execution.GetArticleNumber(unit)]);
        }

        /// <summary>
        /// Ten percent of 24 V gives an accepted range of 21.6 to 26.4 V, so 26.5 V is just outside
        /// it. Both HasPowerSupplyAsync and DeviceStatusService.Has24V must then report false.
        /// </summary>
        [Fact]
        public async Task The_supply_is_valid_only_at_24_volts_plus_or_minus_ten_percent()
        {
            var unit = _fixture.Unit(StandIn.Shaker2);
            IDeviceStatusService deviceStatus = new DeviceStatusService(_execution);
            try
            {
                Assert.Equal(24f, await _execution.GetPowerSupplyValue(unit));
                Assert.True(await _execution.HasPowerSupplyAsync(unit));
                Assert.True(await deviceStatus.Has24V(unit));

                StandIn.SetVoltage(StandIn.Shaker2, 26.5f);
                Assert.False(await _execution.HasPowerSupplyAsync(unit));
                Assert.False(await deviceStatus.Has24V(unit));
            }
            finally
            {
                // The voltage is restored in finally so the shared unit reads 24 V again for other
                // tests.
                StandIn.SetVoltage(StandIn.Shaker2, 24f);
            }
        }

        [Fact]
        public async Task Clamps_close_open_and_toggle()
        {
            var unit = _fixture.Unit(StandIn.Shaker2);

            // CloseClamps returns the unit's reply. GetClampStatus and ToggleClampStatus return
            // the clamp state as read back.
            Assert.Equal(MessageStatus.HIDCommandOk, (await _execution.CloseClamps(unit)).MessageStatus);
            Assert.Equal(ClampStatus.Closed, await _execution.GetClampStatus(unit, _none));
            await _execution.OpenClamps(unit);
            Assert.Equal(ClampStatus.Open, await _execution.GetClampStatus(unit, _none));
            Assert.Equal(ClampStatus.Closed, await _execution.ToggleClampStatus(unit, true, _none));
            Assert.Equal(ClampStatus.Open, await _execution.ToggleClampStatus(unit, false, _none));
        }

        [Fact]
        public async Task Heating_sets_the_target_starts_reads_it_and_stops()
        {
            var unit = _fixture.Unit(StandIn.Shaker1);

            // Sensor 0 is read with RAT after heating starts. BeautifyResponse with true gives
            // text whose last space-separated word is the temperature, here 42.5.
            await _execution.SetTargetTemperature(unit, 42.5, _none);
            Assert.Equal(MessageStatus.HIDCommandOk, (await _execution.StartHeating(unit, _none)).MessageStatus);
            Assert.True(await _execution.IsHeaterEnabled(unit, _none));
            var reading = _context.MessageTransformationService.BeautifyResponse(await _execution.ExecuteAsync(unit, "RAT", "0", _none), true);
            Assert.Equal(42.5, double.Parse(reading.Split(' ').Last()));

            await _execution.StopHeating(unit, _none);
            Assert.False(await _execution.IsHeaterEnabled(unit, _none));
            // STT with 95.5 gives null from ExecuteAsync. GetBytes accepted 95 in
            // CommandRulesTests, and a name-based failure here returns null rather than throwing
            // as ExecuteCommand does.
            Assert.Null(await _execution.ExecuteAsync(unit, "STT", "95.5", _none));
        }

        [Fact]
        public async Task Rotation_sets_speed_and_direction_starts_reads_it_and_stops()
        {
            var unit = _fixture.Unit(StandIn.Shaker1);
            await _execution.OpenClamps(unit);
            await _execution.SetTargetRotation(unit, 1200);
            // With the clamps open, the unit refuses to start rotation with
            // HIDCommandNotExecutable, so the clamps are closed before the second attempt.
            Assert.Equal(MessageStatus.HIDCommandNotExecutable, (await _execution.StartRotation(unit, _none)).MessageStatus);

            await _execution.CloseClamps(unit);
            Assert.Equal(MessageStatus.HIDCommandOk, (await _execution.SetRotationDirection(unit, false)).MessageStatus);
            Assert.Equal(MessageStatus.HIDCommandOk, (await _execution.StartRotation(unit, _none)).MessageStatus);
            Assert.True(await _execution.IsShakerEnabled(unit, _none));
            // The first four bytes of RSR's values are read as an Int32 speed: 1200 while running
            // and 0 after ASE "0".
            Assert.Equal(1200, BitConverter.ToInt32((await _execution.ExecuteAsync(unit, "RSR", "", _none)).Values, 0));

            var stop = await _execution.ExecuteAsync(unit, "ASE", "0", _none);
            Assert.Equal(0, stop.Values[0]);
            Assert.Equal(0, BitConverter.ToInt32((await _execution.ExecuteAsync(unit, "RSR", "", _none)).Values, 0));
            // The clamps are left open, which is the state the test set up at its start.
            await _execution.OpenClamps(unit);
        }

        [Fact]
        public async Task Raised_errors_are_read_formatted_cleared_and_detailed()
        {
            var unit = _fixture.Unit(StandIn.Shaker2);
            var transformation = _context.MessageTransformationService;
            // Two errors are raised on Shaker2: code 1 and code 28 (0x1C).
            StandIn.RaiseError(StandIn.Shaker2, (int)ErrorCodes.USupplyOutOfRange);
            StandIn.RaiseError(StandIn.Shaker2, (int)ErrorCodes.ClampErrorOpen);

            var errors = await _execution.ExecuteAsync(unit, "REC", "", _none);
            // REC's values begin with the error count and then the codes: 2, then 0x01 and 0x1C,
            // then 0.
            Assert.Equal(new byte[] { 2, 0x01, 0x1C, 0 }, errors.Values.Take(4));
            Assert.Equal("1 (Voltage Power Supply Out Of Range), 28 (Clamps could not open)", transformation.GetFormattedErrorCodes(errors.Bytes, true));
            Assert.Equal(new[] { "2", "1", "28" }, transformation.GetResponseParts(errors.Bytes).Item3.Take(3));
            // RNE gives 2 the first time and 0 when asked again, while REC's list stays until SEC
            // clears it.
            Assert.Equal(2, (await _execution.ExecuteAsync(unit, "RNE", "", _none)).Values[0]);
            Assert.Equal(0, (await _execution.ExecuteAsync(unit, "RNE", "", _none)).Values[0]);

            await _execution.ExecuteAsync(unit, "SEC", "", _none);
            Assert.Equal(0, (await _execution.ExecuteAsync(unit, "REC", "", _none)).Values[0]);

            // After SEC has cleared REC's list, GetErrorDetails "1" still describes code 28. For
            // "1F", the text is the reply status name instead of a description.
            Assert.StartsWith("Error 1: Clamps could not open (Errorcode 28)", await _execution.GetErrorDetails(unit, "1"));
            Assert.Equal("Error 1F: HIDCommandWrongParameter", await _execution.GetErrorDetails(unit, "1F"));
            foreach (var counter in new[] { await _execution.GetDiagnosticCounter(unit), await _execution.GetMotorCounter(unit), await _execution.GetHeatingCounter(unit), await _execution.GetClampCounter(unit) })
            {
                // Each counter text must be a single word, " counter: ", and a decimal number.
                Assert.Matches(@"^\w+ counter: \d+$", counter);
            }
        }

        [Fact]
        public async Task A_firmware_upload_needs_the_device_key_and_SRS_restarts_the_unit()
        {
            var unit = _fixture.Unit(StandIn.Shaker2);
            var passwords = _fixture.Resolve<IPasswordService>();
            // The 130 bytes are x*7 cut to a byte, so values wrap past 255; for example, x = 40
            // gives 280, stored as 24.
            var firmware = new FileItem("/FirmwareUpdate20261218.fw") { Bytes = Enumerable.Range(0, 130).Select(x => (byte)(x * 7)).ToArray() };

            // The key for the unit's ShortName is put into PasswordMap only for this upload and
            // removed right after, so the later uploads run without it.
            passwords.PasswordMap[unit.Path] = passwords.GetDevKey(uint.Parse(unit.ShortName));
            Assert.True(await _context.FileService.UploadFileSystemItem(unit, firmware, StorageLocation.Flash, _none));
            passwords.PasswordMap.Remove(unit.Path);

            var name = new byte[52];
            var data = new byte[1024];
            // StandIn.File copies the stored file's name and data into the buffers and returns its
            // length. The name is zero-padded in a 52-byte field.
            Assert.Equal(130, StandIn.File(StandIn.Shaker2, name, data, data.Length));
            Assert.Equal(firmware.Bytes, data.Take(130));
            Assert.Equal(firmware.Path, Encoding.ASCII.GetString(name).TrimEnd('\0'));

            // Uploads with no key, or with a key other than the one from GetDevKey, return false.
            // The stored file still holds the earlier 130 bytes.
            Assert.False(await _context.FileService.UploadFileSystemItem(unit, new FileItem("/Other.fw") { Bytes = new byte[10] }, StorageLocation.Flash, _none));
            passwords.PasswordMap[unit.Path] = new byte[8];
            Assert.False(await _context.FileService.UploadFileSystemItem(unit, new FileItem("/Other.fw") { Bytes = new byte[10] }, StorageLocation.Flash, _none));
            passwords.PasswordMap.Remove(unit.Path);
            Assert.Equal(130, StandIn.File(StandIn.Shaker2, name, data, data.Length));

            // SRS is counted through StandIn's restart counter, which goes up by exactly one.
            var restarts = StandIn.Restarts(StandIn.Shaker2);
            Assert.Equal(MessageStatus.HIDCommandOk, _context.ExecuteCommand(unit, "SRS", "").MessageStatus);
            Assert.Equal(restarts + 1, StandIn.Restarts(StandIn.Shaker2));
        }
    }
}

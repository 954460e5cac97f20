/*
 * Loads JSON scripts through IScriptFactory for Shaker1 and runs them with IScriptService. The
 * tests check run order with loops and children, the expected duration, the diagnostics lines
 * appended to a file, progress reports, cancellation, and the refusal of bad scripts. The
 * diagnostics file may already hold lines from earlier runs, so each test counts the lines first
 * and looks only at the lines added after that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared;
using Selnovik.TeleshakeAcUsb.Services;
using Xunit;

namespace Selnovik.Tests
{
    public class ScriptTests : IClassFixture<ContextFixture>
    {
        /// <summary>
        /// Records every progress value in arrival order; each add is locked so concurrent reports
        /// cannot corrupt the list.
        /// </summary>
        private sealed class ProgressRecorder : IProgress<double>
        {
            public readonly List<double> Values = new List<double>();

            public void Report(double value)
            {
                lock (Values)
                {
                    Values.Add(value);
                }
            }
        }

        private static readonly string DiagnosticsFile = Path.Combine(AppContext.BaseDirectory, DiagnosticsFileRepository.FILE_NAME);
        private readonly ContextFixture _fixture;
        private readonly IScriptFactory _scriptFactory;
        private readonly IScriptService _scriptService;

        public ScriptTests(ContextFixture fixture)
        {
            _fixture = fixture;
            _scriptFactory = fixture.Resolve<IScriptFactory>();
            _scriptService = fixture.Resolve<IScriptService>();
        }

        /// <summary>
        /// A missing file counts as zero lines, so the first run starts from zero.
        /// </summary>
        private static string[] DiagnosticsLines() => File.Exists(DiagnosticsFile) ? File.ReadAllLines(DiagnosticsFile) : new string[0];

        [Fact]
        public async Task A_script_runs_its_commands_in_order_with_loops_and_children_and_records_diagnostics()
        {
            const string json = @"[
                { ""SelectedCommand"": ""SSR"", ""Parameters"": ""500"" },
                { ""Loops"": 2, ""DelayInMilliseconds"": 20, ""Children"": [ { ""SelectedCommand"": ""RHV"" }, { ""SelectedCommand"": ""RAT"", ""Parameters"": ""1"" } ] },
                { ""SelectedCommand"": ""RFV"", ""DelayInMilliseconds"": 10, ""Loops"": 2 } ]";
            var before = DiagnosticsLines().Length;
            var progress = new ProgressRecorder();

            var loaded = await _scriptFactory.LoadJsonScript(json, CancellationToken.None, _fixture.Unit(StandIn.Shaker1));
            Assert.True(loaded.Result.Success, loaded.Result.Message);
            // The figure allows 5 ms for each command run plus the delays. SSR gives 5. The loop
            // element gives 2 × (20 + 5 + 5). RFV gives 2 × (10 + 5). The total is 5 + 60 + 30 =
            // 95 ms.
            Assert.Equal(5 + 2 * (20 + 5 + 5) + 2 * 15, loaded.Script.ExpectedDurationInMilliseconds);
            await _scriptService.ExecuteScript(loaded.Script, progress);

            // Each new line is one JSON object. The seven commands appear in run order, with both
            // loops unrolled.
            var bundles = DiagnosticsLines().Skip(before).Select(x => JsonDocument.Parse(x).RootElement).ToList();
            Assert.Equal(new[] { "SSR", "RHV", "RAT", "RHV", "RAT", "RFV", "RFV" }, bundles.Select(x => x.GetProperty("RequestCommand").GetString()));
            Assert.Equal("1", bundles[2].GetProperty("RequestParameter").GetString());
            // Loop numbers count from 1, so the two RFV runs are 1 and 2.
            Assert.Equal(new[] { 1, 2 }, bundles.Skip(5).Select(x => x.GetProperty("Loop").GetInt32()));
            Assert.All(bundles, x => Assert.Equal(0, x.GetProperty("ResponseStatus").GetInt32()));
            // Progress must end at exactly 100 and never go down.
            Assert.Equal(100, progress.Values.Last());
            Assert.Equal(progress.Values.OrderBy(x => x), progress.Values);
        }

        [Fact]
        public async Task Cancelling_the_given_token_stops_the_script()
        {
            // The token is handed over at load time, so the script carries it into ExecuteScript.
            var stop = new CancellationTokenSource();
            var loaded = await _scriptFactory.LoadJsonScript(@"[ { ""DelayInMilliseconds"": 10000 }, { ""SelectedCommand"": ""RFV"" } ]", stop.Token, _fixture.Unit(StandIn.Shaker1));
            var before = DiagnosticsLines().Length;
            var progress = new ProgressRecorder();
            var watch = Stopwatch.StartNew();

            // The script is started without awaiting and cancelled after 100 ms, while it is still
            // in its 10000 ms delay.
            var running = _scriptService.ExecuteScript(loaded.Script, progress);
            stop.CancelAfter(100);
            await running;

            // The script ends long before the delay would, stops running, reports no progress, and
            // writes no diagnostics line, because RFV never ran.
            Assert.True(watch.ElapsedMilliseconds < 5000);
            Assert.False(loaded.Script.IsRunning);
            Assert.Empty(progress.Values);
            Assert.Equal(before, DiagnosticsLines().Length);
        }

        [Fact]
        public async Task The_default_script_of_the_application_loads()
        {
            // DefaultScript.json is read from the output directory, and its root element must hold
            // 6 children.
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DefaultScript.json"));
            var loaded = await _scriptFactory.LoadJsonScript(json, CancellationToken.None, _fixture.Unit(StandIn.Shaker1));

            Assert.True(loaded.Result.Success, loaded.Result.Message);
            Assert.Equal(6, loaded.Script.RootScriptElement.Children.Count);
        }

        /// <summary>
        /// Each bad script gives a failed result with a message and no script: malformed JSON, an
        /// unknown command even when nested under Children, and a parameter STT refuses.
        /// </summary>
        [Theory]
        [InlineData("[ { \"SelectedCommand\": ", "Invalid script")]
        [InlineData("[ { \"Children\": [ { \"SelectedCommand\": \"XYZ\" } ] } ]", "Unknown command 'XYZ'")]
        [InlineData("[ { \"SelectedCommand\": \"STT\", \"Parameters\": \"120\" } ]", "for command 'STT'")]
        public async Task Bad_scripts_are_refused_with_a_message_naming_the_fault(string json, string message)
        {
            var loaded = await _scriptFactory.LoadJsonScript(json, CancellationToken.None, _fixture.Unit(StandIn.Shaker1));

            Assert.False(loaded.Result.Success);
            Assert.Contains(message, loaded.Result.Message);
            Assert.Null(loaded.Script);
        }
    }
}

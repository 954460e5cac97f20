using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

// The stand-in units are shared by the whole test run, and some tests unplug them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selnovik.Tests
{
    /// <summary>Paths of the units that stubs/hidapi plays, and its control functions.</summary>
    internal static class StandIn
    {
        public const string Shaker1 = "hidstub:shaker:1";
        public const string Shaker2 = "hidstub:shaker:2";
        public const string StcMtc = "hidstub:stcmtc:1";

        [DllImport("libhidapi-libusb", EntryPoint = "hidstub_plug")]
        public static extern int Plug(string path, int plugged);

        public static async Task WaitUntil(Func<bool> condition, int timeoutInMilliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutInMilliseconds, "timed out waiting");
                await Task.Delay(10);
            }
        }
    }
}

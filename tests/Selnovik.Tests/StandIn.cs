/*
 * Declares the unit paths and native control entry points the tests use to plug, unplug, power and
 * fault those units, plus a polling helper for waiting on effects that arrive asynchronously. Each
 * control call takes one of the path constants so it acts on a single unit.
 */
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

        [DllImport("libhidapi-libusb", EntryPoint = "hidstub_set_voltage")]
        public static extern int SetVoltage(string path, float volts);

        [DllImport("libhidapi-libusb", EntryPoint = "hidstub_raise_error")]
        public static extern int RaiseError(string path, int code);

        [DllImport("libhidapi-libusb", EntryPoint = "hidstub_file")]
        public static extern int File(string path, byte[] name, byte[] data, int length);

        [DllImport("libhidapi-libusb", EntryPoint = "hidstub_restarts")]
        public static extern int Restarts(string path);

        /// <summary>
        /// Polls the condition every 10 ms and returns as soon as it holds, at once if it is
        /// already true. If it is still false after the timeout, the assertion throws and the
        /// calling test fails.
        /// </summary>
        public static async Task WaitUntil(Func<bool> condition, int timeoutInMilliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The elapsed time is checked only after a false result, so a condition that
                // becomes true during the final delay still passes.
                Assert.True(watch.ElapsedMilliseconds < timeoutInMilliseconds, "timed out waiting");
                await Task.Delay(10);
            }
        }
    }
}

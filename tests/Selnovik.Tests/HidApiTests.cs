/*
 * Tests the HidApi layer directly, below the adapter: the static search, the dispatcher with its
 * repository, opening units, raw writes and reads, unplugging, numbered feature reports through
 * the native declarations, StcMtc echo and the plug-and-play search loop.
 * StcMtcMessagingRulesTests checks how StcMtc messages are split into 8-byte packets and how their
 * CRC is added and checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selnovik.HidApi;
using Selnovik.HidApi.Devices;
using Selnovik.HidApi.Native;
using Selnovik.HidApi.Services;
using Selnovik.HidApi.Services.Search;
using Xunit;

namespace Selnovik.Tests
{
    public class HidApiTests
    {
        /// <summary>
        /// Each call builds a new repository and dispatcher, so HidDeviceMap contents are not
        /// carried from one test to another.
        /// </summary>
        private static HidDeviceDispatcher NewDispatcher()
        {
            var repository = new DeviceDefinitionRepository();
            return new HidDeviceDispatcher(new HidDeviceFactory(new HidDeviceBuilder(), repository), repository);
        }

        [Fact]
        public void Search_finds_the_units_by_path_with_their_identifiers()
        {
            // The static Search keys every unit by path and picks the device class from the ids,
            // including the StcMtc unit that Context leaves out.
            var devices = HidDeviceDispatcher.Search();

            Assert.Equal(new[] { StandIn.Shaker1, StandIn.Shaker2, StandIn.StcMtc }, devices.Keys.OrderBy(x => x));
            Assert.IsType<TeleshakeAcUsbDevice>(devices[StandIn.Shaker1]);
            Assert.IsType<StcMtcDevice>(devices[StandIn.StcMtc]);
            // Identifier holds the two ids and the serial with its leading zeros, "00012345".
            Assert.Equal(Tuple.Create((ushort)0x34CE, (ushort)0x3702, "00012345"), devices[StandIn.Shaker1].Identifier);
            Assert.Equal("00067890", devices[StandIn.Shaker2].Identifier.Item3);
        }

        [Fact]
        public void SearchDevices_from_the_repository_and_by_ids_and_OpenDevice()
        {
            var dispatcher = NewDispatcher();
            // With fromDb: true, the result comes from the repository's definitions and holds all
            // three units.
            Assert.Equal(3, dispatcher.SearchDevices(fromDb: true).Count);

            // Both ids must match: the two shakers match this pair, and a different first id with
            // the same second id matches none.
            var shakers = dispatcher.SearchDevices(0x34CE, 0x3702);
            Assert.Equal(new[] { StandIn.Shaker1, StandIn.Shaker2 }, shakers.Keys.OrderBy(x => x));
            Assert.Empty(NewDispatcher().SearchDevices(0xC251, 0x3702));

            // On success the message is empty, and the returned device is the same instance stored
            // in HidDeviceMap under that path.
            var device = dispatcher.OpenDevice(StandIn.Shaker2, out var message);
            Assert.Equal(string.Empty, message);
            Assert.Same(dispatcher.HidDeviceMap[StandIn.Shaker2], device);
            Assert.Throws<KeyNotFoundException>(() => dispatcher.OpenDevice("no:such:unit", out _));
            device.Dispose();
        }

        [Fact]
        public void A_shaker_unit_answers_a_request_and_refuses_non_blocking_mode()
        {
            var device = NewDispatcher().SearchDevices(0x34CE, 0x3702)[StandIn.Shaker1];
            device.Open();
            // The request buffer is 65 bytes, with index 0 left at 0 and the command bytes
            // starting at index 1.
            var request = new byte[65];
            request[1] = (byte)'X';
            request[2] = 0x7F;

            device.Write(request);
            device.Read(out var reply);

            // The reply begins with the two command bytes echoed, followed by 4.
            Assert.Equal(new byte[] { (byte)'X', 0x7F, 4 }, reply.Take(3));
            // Asking the shaker for non-blocking mode throws NotSupportedException, while
            // SetNotBlocking(false) is accepted.
            Assert.Throws<NotSupportedException>(() => device.SetNotBlocking());
            device.SetNotBlocking(false);
            device.Dispose();
        }

        [Fact]
        public void An_unplugged_unit_fails_reads_and_writes()
        {
            var device = NewDispatcher().SearchDevices(0x34CE, 0x3702)[StandIn.Shaker2];
            device.Open();
            try
            {
                // Once unplugged, a write throws InvalidOperationException with this exact
                // message, a read throws as well, and a fresh search no longer lists the path.
                StandIn.Plug(StandIn.Shaker2, 0);
                Assert.Equal("Could not write data: Device unplugged", Assert.Throws<InvalidOperationException>(() => device.Write(new byte[65])).Message);
                Assert.Throws<InvalidOperationException>(() => device.Read(out _));
                Assert.DoesNotContain(StandIn.Shaker2, NewDispatcher().SearchDevices().Keys);
            }
            finally
            {
                // Replugging and disposing happen in finally so the unit is back for later tests
                // even if an assertion fails.
                StandIn.Plug(StandIn.Shaker2, 1);
                device.Dispose();
            }
        }

        [Fact]
        public void A_unit_opens_by_its_serial_and_keeps_a_numbered_feature_report()
        {
            var declarations = new HidApiDeclarations(64);
            // The unit is opened by both ids and a serial, here Shaker2's "00067890"; a zero
            // handle would mean no match.
            var handle = HidApiDeclarations.HidOpen(0x34CE, 0x3702, "00067890");
            Assert.NotEqual(IntPtr.Zero, handle);
            try
            {
                // The report's first byte, 5, is its number. Sending returns the 4 bytes written,
                // and getting number 5 returns the same 4 bytes. Number 6 was never sent and gives
                // -1.
                var report = new byte[] { 5, 0, 200, 128 };
                Assert.Equal(4, HidApiDeclarations.HidSendFeatureReport(declarations, handle, report, report.Length));
                Assert.Equal(4, HidApiDeclarations.HidGetFeatureReport(declarations, handle, out var data, 5));
                Assert.Equal(report, data.Take(4));
                Assert.Equal(-1, HidApiDeclarations.HidGetFeatureReport(declarations, handle, out _, 6));
            }
            finally
            {
                HidApiDeclarations.HidClose(handle);
            }
        }

        [Theory]
        [InlineData("REC3")]
        [InlineData("GET TEMPERATURE OF CHANNEL 1 AND 2")]
        public void StcMtc_messages_come_back_unchanged(string message)
        {
            // The StcMtc unit returns each message it is sent unchanged, whether short or long.
            var device = NewDispatcher().SearchDevices(0x03EB, 0x2023)[StandIn.StcMtc];
            device.Open();

            device.Write(message);

            Assert.Equal(message, device.Read());
            device.Dispose();
        }

        [Fact]
        public async Task PlugAndPlay_follows_units_that_appear_and_disappear()
        {
            var dispatcher = new HidDevicePlugAndPlayDispatcher(new HidDeviceFactory(new HidDeviceBuilder(), new DeviceDefinitionRepository()));
            var changes = 0;
            // The event is counted with Interlocked because the search loop raises it from its own
            // task.
            dispatcher.HidDevicesCollectionChanged += () => Interlocked.Increment(ref changes);

            // The search loop never ends; it is observed and then left running.
            // Both definitions match both shaker units.
            _ = dispatcher.ContinuousDeviceSearch(new[] { new DeviceDefinition(0x34CE, 0x3702), new DeviceDefinition(0x34CE, 0) }, 20);
            try
            {
                // Each shaker raises one change when it appears, giving 2. The map holds 2
                // entries, not 4, although both definitions match both units.
                await StandIn.WaitUntil(() => changes == 2);
                Assert.Equal(2, dispatcher.HidDeviceMap.Count);

                // Unplugging Shaker1 raises a third change and removes its entry, leaving only
                // Shaker2.
                StandIn.Plug(StandIn.Shaker1, 0);
                await StandIn.WaitUntil(() => changes == 3);
                Assert.Equal(new[] { StandIn.Shaker2 }, dispatcher.HidDeviceMap.Keys);
            }
            finally
            {
                StandIn.Plug(StandIn.Shaker1, 1);
            }
        }
    }

    public class StcMtcMessagingRulesTests
    {
        /// <summary>
        /// Builds a message of the given length from "A", "B", "C"… and collects each 8-byte packet
        /// the writer produces.
        /// </summary>
        private static List<byte[]> Split(int length)
        {
            var packets = new List<byte[]>();
            var message = Enumerable.Range(0, length).Select(i => (byte)('A' + i)).ToArray();
            new StcMtcDeviceSplitMessageWriter().Write(message, 8, packets.Add);
            return packets;
        }

        [Fact]
        public void A_message_that_fits_goes_out_as_one_padded_packet()
        {
            // Five bytes fit in one packet, and the last three places are filled with zero bytes.
            var packet = Assert.Single(Split(5));
            Assert.Equal(Encoding.ASCII.GetBytes("ABCDE\0\0\0"), packet);
        }

        [Fact]
        public void A_remainder_of_one_byte_takes_the_place_of_the_continuation_mark()
        {
            // For 15 bytes, the first packet carries 7 bytes and the "#" mark. The remaining 8
            // bytes fill the second packet exactly, with no mark and no padding.
            var packets = Split(15);
            Assert.Equal(2, packets.Count);
            Assert.Equal(Encoding.ASCII.GetBytes("ABCDEFG#"), packets[0]);
            Assert.Equal(Encoding.ASCII.GetBytes("HIJKLMNO"), packets[1]);

            // The last byte, the CRC, goes out unchanged like any other, even above 96.
            var sent = new List<byte[]>();
            // Here "x" (120) is the last byte, and it is sent unchanged like the others.
            new StcMtcDeviceSplitMessageWriter().Write(Encoding.ASCII.GetBytes("ABCDEFGHIJKLMNx"), 8, sent.Add);
            Assert.Equal(Encoding.ASCII.GetBytes("HIJKLMNx"), sent[1]);
        }

        [Fact]
        public void A_longer_remainder_gets_a_packet_of_its_own()
        {
            // For 10 bytes, the first packet again takes 7 bytes and "#". The remaining 3 get
            // their own packet, padded with 5 zero bytes.
            var packets = Split(10);
            Assert.Equal(2, packets.Count);
            Assert.Equal(Encoding.ASCII.GetBytes("ABCDEFG#"), packets[0]);
            Assert.Equal(Encoding.ASCII.GetBytes("HIJ\0\0\0\0\0"), packets[1]);
        }

        [Fact]
        public void Crc_is_checked_and_lower_case_is_sent_as_upper_case()
        {
            var crcService = new HidMsgCrcService();
            // Crc upper-cases the text before sending, so "rec3" goes out as "REC3" followed by
            // its check byte.
            var sent = crcService.Crc(Encoding.ASCII.GetBytes("rec3"));

            Assert.Equal("REC3", Encoding.ASCII.GetString(sent, 0, 4));
            Assert.True(crcService.CheckCRC(sent));
            // Changing one byte after the CRC was added makes CheckCRC refuse the message.
            sent[1] = (byte)'F';
            Assert.False(crcService.CheckCRC(sent));
        }

        [Fact]
        public void A_crc_of_hash_or_zero_is_sent_as_w_and_still_accepted()
        {
            var crcService = new HidMsgCrcService();
            // Tries "M0" to "M4095" and takes the first whose CRC text ends in "w"; First throws
            // if none does. CheckCRC must still accept that message.
            var message = Enumerable.Range(0, 4096).Select(i => $"M{i}").First(m => crcService.Crc(m).EndsWith("w"));

            Assert.True(crcService.CheckCRC(Encoding.ASCII.GetBytes(crcService.Crc(message))));
        }
    }
}

/*
 * Checks the static repository's save and lookup behaviour. A saved device comes back by its
 * vendor, product and serial tuple, and an unknown serial gives null. Saving an equal device a
 * second time still leaves one entry, and that entry is the first instance.
 */
using System;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared;
using Selnovik.HidDevice.Shared.Domain;
using Xunit;

namespace Selnovik.Tests
{
    public class SharedRepositoryTests
    {
        [Fact]
        public async Task A_saved_device_is_found_by_its_identifier_and_kept_once()
        {
            var repository = new HidDeviceStaticRepository();
            var device = new SelnovikHidDevice(0x34CE, 0x3702, "00012345");

            Assert.Equal(TransactionResult.Success, (await repository.SaveHidDevice(device)).TransactionResult);
            // This is a separate object with the same three values. The Same assertions below need
            // the repository to keep the first instance rather than replace it or add a second.
            await repository.SaveHidDevice(new SelnovikHidDevice(0x34CE, 0x3702, "00012345"));

            Assert.Same(device, await repository.GetHidDevice(Tuple.Create((ushort)0x34CE, (ushort)0x3702, "00012345")));
            Assert.Null(await repository.GetHidDevice(Tuple.Create((ushort)0x34CE, (ushort)0x3702, "00067890")));
            Assert.Same(device, Assert.Single(await repository.GetHidDevices()));
        }
    }
}

/*
 * Checks the device's supply voltage by sending the "RHV" command through the execution service
 * and testing the result against 24 V.
 */
using System;
using Selnovik.HidDevice.Shared.Domain;
using System.Threading.Tasks;
using System.Threading;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public class DeviceStatusService : IDeviceStatusService
    {
        readonly IExecutionService _executionService;

        public DeviceStatusService(IExecutionService executionService)
        {
            _executionService = executionService;
        }

        public async Task<bool> Has24V(IUsbDevice device, double toleranceLow, double toleranceHigh, CancellationToken token)
        {
            // The voltage is a four-byte float read from Values starting at index 1.
            var voltage = BitConverter.ToSingle((await _executionService.ExecuteAsync(device, "RHV", string.Empty, token)).Values, 1);
            // Both tolerances are fractions and the limits are exclusive: 0.1 and 0.1 accept only
            // voltages strictly between 21.6 and 26.4.
            return (voltage > 24d - 24d * toleranceLow) && (voltage < 24d + 24d * toleranceHigh);
        }
    }
}

/*
 * Contract for an asynchronous, cancellable check of a device's 24 V supply, with lower and upper
 * tolerances that both default to 0.1.
 */
using Selnovik.HidDevice.Shared.Domain;
using System.Threading;
using System.Threading.Tasks;

namespace Selnovik.TeleshakeAcUsb.Services
{
    public interface IDeviceStatusService
    {
        Task<bool> Has24V(IUsbDevice device, double toleranceLow = 0.1, double toleranceHigh = 0.1, CancellationToken token = default);
    }
}

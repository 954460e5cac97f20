/*
 * Storage contract for diagnostic devices (T2) and command bundles (T3), with every write
 * returning a result of type T1; a device is looked up by name rather than by hardware
 * identifiers.
 */
using Selnovik.HidDevice.Shared.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selnovik.HidDevice.Shared
{
    public interface IDiagnosticsRepository<T1, T2, T3>
        where T2 : class
        where T3 : class
    {
        Task<T1> DeleteHidDevice(int id);

        Task<T2> GetHidDevice(string name);        
        Task<IEnumerable<T2>> GetHidDevices();

        Task<T1> SaveCommandBundle(T3 commandBundle);
        Task<T1> SaveHidDevice(T2 hidDevice);

        Task<T1> UpdateHidDevice(T2 hidDevice);

        Task<T1> ReInitializeDatabase();
    }
}

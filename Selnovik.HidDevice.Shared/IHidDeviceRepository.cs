/*
 * Storage contract for HID devices of type T2, with writes returning T1; a device is fetched by
 * numeric id or by a (vendor, product, serial) tuple.
 */
using Selnovik.HidDevice.Shared.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selnovik.HidDevice.Shared
{
    public interface IHidDeviceRepository<T1, T2>
        where T2 : class
    {
        Task<T1> SaveHidDevice(T2 hidDevice);
        Task<T1> UpdateHidDevice(T2 hidDevice);
        Task<T1> DeleteHidDevice(int id);

        Task<T2> GetHidDevice(int id);
        Task<T2> GetHidDevice(Tuple<ushort,ushort,string> deviceIdentifier);

        Task<IEnumerable<T2>> GetHidDevices();
        Task<T1> ReInitializeDatabase();
    }
}

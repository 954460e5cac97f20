/*
 * Read access to the known device definitions, of any reference type T.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selnovik.HidDevice.Shared
{
    public interface IDeviceDefinitionRepository<T> where T : class
    {

        Task<IEnumerable<T>> GetHidDeviceDefinitions();
    }
}

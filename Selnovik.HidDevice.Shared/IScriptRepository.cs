/*
 * Storage contract for scripts of type T2: list them, fetch one by id or by name, save, update and
 * delete, with writes returning T1.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selnovik.HidDevice.Shared.Domain;

namespace Selnovik.HidDevice.Shared
{
    public interface IScriptRepository<T1, T2>
        where T2 : class
    {
       
        Task<IEnumerable<T2>> GetScripts();
        Task<T2> GetScript(int id);
        Task<T2> GetScript(string scriptName);

        Task<T1> SaveScript(T2 script);
        Task<T1> UpdateScript(T2 script);

        Task<T1> DeleteScript(int id);

    }

    
}

/*
 * Contract for a root node that owns a mutable list of script elements.
 */
using System.Collections.Generic;

namespace Selnovik.TeleshakeAcUsb.Scripting
{
    public interface IScriptElementBase
    {
        List<IScriptElement> Children { get; }
    }
}

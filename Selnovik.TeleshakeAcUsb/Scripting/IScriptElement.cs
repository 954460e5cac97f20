/*
 * Contract for one cloneable script step that can contain nested steps, with its parameter text
 * also available as bytes.
 */
using System;
using System.Collections.Generic;

namespace Selnovik.TeleshakeAcUsb.Scripting
{
    public interface IScriptElement : ICloneable
    {
        string Parameters { get; set; }

        byte[] ParameterPayload { get; }

        IEnumerable<IScriptElement> Children { get; }

        int DelayInMilliseconds { get; set; }

        int Loops { get; set; }

        string SelectedCommand { get; set; }
    }
}

/*
 * Contract for objects that can report whether they hold an exception, and which one.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
    public interface IExceptionProvider
    {
        bool HasException { get;  }

        Exception Exception { get; }
    }
}

/*
 * Contract for a text message together with the time it was stamped.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
    public interface IMessageProvider
    {
        DateTime TimeStamp { get; }

        string Message { get; }
    }
}

/*
 * Generic event argument carrying one payload of any type, set once in the constructor and
 * read-only afterwards.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
    public class EventArgs<T> : EventArgs
    {
        public T Payload { get; }

        public EventArgs(T payload)
        {
            Payload = payload;
        }
    }
}

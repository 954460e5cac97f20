/*
 * Contract for components that expose a message event and a method taking a message event
 * argument.
 */
using System;

namespace Selnovik.TeleshakeAcUsb.Communication.Messages
{
    public interface IMessageHandler
    {
        event EventHandler<MessageEventArgs> MessageHandler;

        void OnSendMessage(MessageEventArgs messageEventArgs);
    }
}

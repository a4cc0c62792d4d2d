/*
 * Contract for a socket.io endpoint client: register a handler per event name, emit a payload
 * whose acknowledgement goes to a callback, and send an IMessage.
 */
#region

using System;
using LeanplumSDK.SocketIOClient.Messages;

#endregion

namespace LeanplumSDK.SocketIOClient
{
    interface IEndPointClient
    {
        void On(string eventName, Action<IMessage> action);

        // Emit with acknowledge callback
        void Emit(string eventName, object payload, Action<object> callBack);
        void Send(IMessage msg);
    }
}

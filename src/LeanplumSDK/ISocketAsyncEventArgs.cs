/*
 * Abstracts the arguments of an async accept: a success check, a user token, the accepted socket
 * and a Completed event.
 */
using System;

namespace LeanplumSDK
{
    public interface ISocketAsyncEventArgs
    {
        bool IsSuccess ();

        object UserToken {
            get;
            set;
        }
        
        ISocket AcceptSocket { get; set; }
        event EventHandler<System.EventArgs> Completed;
    }
}

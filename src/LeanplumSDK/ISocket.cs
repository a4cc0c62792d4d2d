/*
 * Abstracts a listening socket: binding to an endpoint, listening with a backlog, accepting
 * asynchronously through event args, closing, shutting down and reporting its local and remote
 * endpoints.
 */
using System.Net;

namespace LeanplumSDK
{
    public interface ISocket
    {
        void Bind(IPEndPoint endpoint);

        void Listen(int backlog);

        void AcceptAsync(ISocketAsyncEventArgs args);

        void Close();

        void Shutdown();
        
        System.Net.EndPoint LocalEndPoint { get; }
        
        System.Net.EndPoint RemoteEndPoint { get; }
    }
}

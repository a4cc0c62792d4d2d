/*
 * Abstracts a TCP client connection: its local and remote endpoints, its stream and closing it.
 */
using System.Net;
using System.IO;

namespace LeanplumSDK
{
    public interface ITcpClient
    {
        EndPoint GetLocalEndpoint();
        EndPoint GetRemoteEndpoint();
        Stream GetStream();
        void Close();
    }
}

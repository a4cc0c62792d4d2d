/*
 * Factory over platform networking that creates sockets, network streams over a socket with
 * optional ownership, async event args and TCP clients. It also reports whether a stream has data
 * and whether sockets are available.
 */
using System;
using System.Net;
using System.IO;

namespace LeanplumSDK
{
	
	public interface ISocketUtils
	{
	    bool IsDataAvailable(Stream stream);
	    Stream CreateNetworkStream(ISocket socket, bool ownsSocket);
	    ISocket CreateSocket(IPAddress address);
	
	    ISocketAsyncEventArgs CreateSocketAsyncEventArgs();

        ISocketAsyncEventArgs CreateSocketAsyncEventArgs(EventArgs e);
	    ITcpClient CreateTcpClient(string host, int port);

        bool AreSocketsAvailable { get; }
	}
}

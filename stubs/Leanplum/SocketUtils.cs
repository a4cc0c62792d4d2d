// Leanplum SDK socket pieces (SocketUtilsFactory, SocketUtils, SocketIOMessageTypes, JsonEncodedEventMessage; the interfaces stay in src/LeanplumSDK): plain stand-in that opens no socket.
using System;
using System.IO;
using System.Net;

namespace LeanplumSDK
{
	// No sockets here: the SDK is told so, and asking for one fails.
	public class SocketUtils : ISocketUtils
	{
		public bool AreSocketsAvailable { get { return false; } }
		public bool IsDataAvailable(Stream stream) { return false; }
		public Stream CreateNetworkStream(ISocket socket, bool ownsSocket) { throw new NotSupportedException(); }
		public ISocket CreateSocket(IPAddress address) { throw new NotSupportedException(); }
		public ISocketAsyncEventArgs CreateSocketAsyncEventArgs() { throw new NotSupportedException(); }
		public ISocketAsyncEventArgs CreateSocketAsyncEventArgs(EventArgs e) { throw new NotSupportedException(); }
		public ITcpClient CreateTcpClient(string host, int port) { throw new NotSupportedException(); }
	}

	public static class SocketUtilsFactory
	{
		public static ISocketUtils Utils { get; set; }
	}
}

namespace LeanplumSDK.SocketIOClient
{
	public enum SocketIOMessageTypes
	{
	}
}

namespace LeanplumSDK.SocketIOClient.Messages
{
	public class JsonEncodedEventMessage
	{
	}
}

// Leanplum SDK socket pieces (SocketUtilsFactory, SocketUtils, SocketIOMessageTypes, JsonEncodedEventMessage; the interfaces stay in src/LeanplumSDK): plain stand-in that opens no socket.
namespace LeanplumSDK
{
	public class SocketUtils
	{
	}

	public static class SocketUtilsFactory
	{
		public static SocketUtils Utils { get; set; }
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

/*
 * Describes a socket.io message: its type, raw text, event name, optional acknowledgement ID,
 * settable endpoint, message text, JSON event payload and encoded form. JsonEncodedMessage is
 * obsolete and Json replaces it.
 */
namespace LeanplumSDK.SocketIOClient.Messages
{
    interface IMessage
    {
        SocketIOMessageTypes MessageType { get; }
        string RawMessage { get; }
        string Event { get; }
        int? AckId { get; }
        string Endpoint { get; set; }
        string MessageText { get; }

        JsonEncodedEventMessage Json { get; }
        [System.Obsolete(".JsonEncodedMessage has been deprecated. Please use .Json instead.")]
        JsonEncodedEventMessage JsonEncodedMessage { get; }

        string Encoded { get; }
    }
}

namespace LeanplumSDK.WebSocketSharp
{
    /// <summary>
    /// Indicates the state of the WebSocket connection.
    /// </summary>
    /// <remarks>
    /// A WebSocket connection state transitions in the following order:
    /// Connecting, Open, Closing, and Closed.
    /// </remarks>
    internal enum WebSocketState : ushort
    {
        /// <summary>
        /// Equivalent to numeric value 0. Indicates that the connection has not yet been established.
        /// </summary>
        CONNECTING,

        /// <summary>
        /// Equivalent to numeric value 1. Indicates that the connection is established and the communication is possible.
        /// </summary>
        OPEN,

        /// <summary>
        /// Equivalent to numeric value 2. Indicates that the connection is going through the closing handshake or
        /// the close method has been invoked.
        /// </summary>
        CLOSING,

        /// <summary>
        /// Equivalent to numeric value 3. Indicates that the connection has been closed or could not be opened.
        /// </summary>
        CLOSED
    }
}

/*
 * Websocket frame opcodes, with values matching the frame header field.
 */
namespace LeanplumSDK.WebSocketSharp
{
  internal enum Opcode : byte
  {
    CONT,
    TEXT,
    BINARY,
    /// <summary>
    /// CLOSE is set to 8 as the frame standard defines, so PING becomes 9 and PONG 10.
    /// </summary>
    CLOSE = 8,
    PING,
    PONG
  }
}

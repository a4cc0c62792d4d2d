/*
 * Websocket frame mask bit: UNMASK is 0 and MASK is 1, matching the header bit.
 */
namespace LeanplumSDK.WebSocketSharp
{
  internal enum Mask : byte
  {
    UNMASK,
    MASK
  }
}

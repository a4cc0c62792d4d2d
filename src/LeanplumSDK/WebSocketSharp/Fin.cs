/*
 * FIN bit of a websocket frame: MORE is 0 for a non-final fragment and FINAL is 1.
 */
namespace LeanplumSDK.WebSocketSharp
{
  internal enum Fin : byte
  {
    MORE,
    FINAL
  }
}

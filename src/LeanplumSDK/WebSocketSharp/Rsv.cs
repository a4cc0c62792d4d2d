namespace LeanplumSDK.WebSocketSharp
{
  /// <summary>
  /// Reserved header bit of a websocket frame: OFF is 0 and ON is 1.
  /// </summary>
  internal enum Rsv : byte
  {
    OFF,
    ON
  }
}

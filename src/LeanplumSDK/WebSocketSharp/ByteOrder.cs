/*
 * Byte order choice, little- or big-endian, stored in one byte.
 */
namespace LeanplumSDK.WebSocketSharp
{
  internal enum ByteOrder : byte
  {
    LITTLE,
    BIG
  }
}

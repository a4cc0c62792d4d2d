/*
 * Frame compression choice, none or deflate, stored in one byte.
 */
namespace LeanplumSDK.WebSocketSharp
{
    internal enum CompressionMethod : byte
    {
        NONE,
        DEFLATE
    }
}

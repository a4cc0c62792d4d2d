/*
 * Delegate that picks the authentication schemes to use for a given HTTP listener request.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace LeanplumSDK.WebSocketSharp.Net
{
    internal delegate AuthenticationSchemes AuthenticationSchemeSelector(HttpListenerRequest httpRequest);
}

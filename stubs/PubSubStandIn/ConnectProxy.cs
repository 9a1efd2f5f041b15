// Stand-in for the network between the provider and Google: an HTTP CONNECT proxy that tunnels
// Google's two hosts to the stand-in's own TLS endpoint and refuses any other host.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Connections;

namespace PubSubStandIn
{
    /// <summary>
    /// Handles one proxy connection.
    /// </summary>
    public static class ConnectProxy
    {
        public static async Task TunnelAsync(ConnectionContext connection, int tlsPort)
        {
            var input = connection.Transport.Input.AsStream();
            var output = connection.Transport.Output.AsStream();
            string[] requestLine = (await ReadHeaderAsync(input)).Split(' ');
            if (requestLine.Length < 2 || requestLine[0] != "CONNECT"
                || (requestLine[1] != Program.PubSubHost + ":443" && requestLine[1] != Program.OAuthHost + ":443"))
            {
                await output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n"));
                return;
            }

            using var upstream = new TcpClient();
            await upstream.ConnectAsync(IPAddress.Loopback, tlsPort);
            await output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            var stream = upstream.GetStream();
            await Task.WhenAny(input.CopyToAsync(stream), stream.CopyToAsync(output));
        }

        /// <summary>
        /// Reads the request head up to its blank line, byte by byte so that nothing after it is
        /// taken, and returns its first line.
        /// </summary>
        private static async Task<string> ReadHeaderAsync(Stream input)
        {
            var head = new StringBuilder();
            var buffer = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n") && await input.ReadAsync(buffer) == 1)
            {
                head.Append((char)buffer[0]);
            }
            return head.ToString().Split("\r\n")[0];
        }
    }
}

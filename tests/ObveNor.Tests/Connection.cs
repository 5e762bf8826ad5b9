/*
 * Gives a test both ends of one loopback TCP connection: a listener on a port the system picks
 * accepts the client's connect and is then stopped, and Dispose closes both sockets.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObveNor.Tests
{
    /// <summary>
    /// A connected pair of TCP clients on 127.0.0.1.
    /// </summary>
    public sealed class Connection : IDisposable
    {
        public TcpClient Client { get; private set; }
        public TcpClient Server { get; private set; }

        public static async Task<Connection> OpenAsync()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var client = new TcpClient(AddressFamily.InterNetwork);
                // The accept is started before connecting and awaited after, so the one incoming
                // connection becomes Server; stopping the listener in finally does not close the
                // sockets already accepted.
                var accept = listener.AcceptTcpClientAsync();
                await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                return new Connection { Client = client, Server = await accept };
            }
            finally
            {
                listener.Stop();
            }
        }

        public void Dispose()
        {
            Client.Dispose();
            Server.Dispose();
        }
    }
}

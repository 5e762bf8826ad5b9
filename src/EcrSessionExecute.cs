/*
 * Runs one authenticated session with a cash register over TCP. Action connects to EndPoint and
 * sends a session-begin request with the stored credentials. It then hands the open client and
 * session id to the SessionAction hook, ends the session and disposes the client in every case.
 * Subclasses put their work in SessionAction, and the base version does nothing.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;

namespace ObveNor
{
    public class EcrSessionExecute : Execute
    {
        private TcpClient client;

        public EcrSessionExecute(ProgressInfo progress, IPEndPoint endPoint, string user, string pass) : base(progress)
        {
            EndPoint = endPoint;
            // Null credentials are sent as empty strings, not as null.
            Username = user ?? "";
            Password = pass ?? "";
        }

        public IPEndPoint EndPoint { get; protected set; }
        protected string Username { get; set; }
        protected string Password { get; set; }

        public override void Cancel()
        {
            base.Cancel();
            // Closing the client is what interrupts an await already in progress, because
            // ConnectAsync here takes no token. The client field is null before the first Action
            // and after each one ends, hence the null check.
            client?.Close();
        }

        protected override async Task Action()
        {
            client = null;
            try
            {
                client = new TcpClient(AddressFamily.InterNetwork) { ReceiveTimeout = 1000, SendTimeout = 1000 };
                var token = GetCancellationToken();
                await client.ConnectAsync(EndPoint.Address, EndPoint.Port);
                // The token is checked after every await, so a cancellation that arrived during a
                // network call stops the sequence before the next packet.
                token.ThrowIfCancellationRequested();
                await client.WritePacketAsync(new RequestSessionBegin(Username, Password), token);
                token.ThrowIfCancellationRequested();
                var session = await client.ReadPacketAsync<ResponseSessionBegin>(token);
                token.ThrowIfCancellationRequested();
                // A session counts as open only when the reply code is 0 and the reply carries a
                // non-empty session id. Anything else, including a null reply, becomes an
                // UnauthorizedAccessException.
                if (session?.code == 0 && !string.IsNullOrEmpty(session?.result?.session))
                {
                    await SessionAction(client, session.result.session, token);
                    token.ThrowIfCancellationRequested();
                    await client.WritePacketAsync(new RequestSessionEnd(session.result.session), token);
                    token.ThrowIfCancellationRequested();
                    await client.ReadPacketAsync<ResponseSessionEnd>(token);
                }
                else throw new UnauthorizedAccessException();
            }
            finally
            {
                client?.Dispose();
                client = null;
            }
        }

        protected virtual async Task SessionAction(TcpClient client, string session, CancellationToken token)
        {
            await Task.Delay(0);
        }
    }
}

/*
 * Connects over TCP to a register at Address:Port, sends an info request, and wraps the reply with
 * the connected remote endpoint into Result. The client is kept in a field so that Cancel can
 * close it while a connect or a read is still waiting. Action disposes it and clears it in every
 * outcome.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObveNor
{
    public class ReadEcrInfoExecute : Execute
    {
        private TcpClient client = null;

        public string Address { get; protected set; }
        public int Port { get; protected set; }

        public DaneKasy Result { get; protected set; } = null;
        public IPEndPoint EndPoint { get; protected set; } = null;

        public ReadEcrInfoExecute(ProgressInfo progress, string address, int port)
            : base(progress)
        {
            this.Address = address;
            this.Port = port;
        }

        public override void Cancel()
        {
            base.Cancel();

            client?.Close();
        }

        protected override void Init()
        {
            base.Init();

            Progress.Start("Odczytywanie danych kasy");
        }

        protected override async Task Action()
        {
            client = null;

            try
            {
                client = new TcpClient(AddressFamily.InterNetwork);
                // A send or receive that stalls fails after 1000 ms instead of blocking the
                // operation indefinitely.
                client.ReceiveTimeout = 1000;
                client.SendTimeout = 1000;

                var token = GetCancellationToken();

                // This overload takes no token, so a pending connect can only be interrupted by
                // Cancel closing the client.
                await client.ConnectAsync(Address, Port);

                // The endpoint is taken after connecting, so it holds the resolved address even
                // when Address was a host name.
                EndPoint = client.Client.RemoteEndPoint as IPEndPoint;

                await client.WritePacketAsync(new RequestInfo(), token);

                var response = await client.ReadPacketAsync<ResponseInfo>(token);

                Result = new DaneKasy(EndPoint, response);
            }

            finally
            {
                client?.Dispose();
                client = null;
            }
        }

        protected override bool Done()
        {
            return Result != null;
        }
    }
}

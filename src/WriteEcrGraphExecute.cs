/*
 * Sends one header graphic, by name, to the device in a single request within the session and
 * stores the reply's code and message. Done reports success only when that code is 0.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ObveNor
{
    public class WriteEcrGraphExecute : EcrSessionExecute
    {
        public WriteEcrGraphExecute(ProgressInfo progress, IPEndPoint endPoint, string user, string pass, string name, byte[] graph, bool current) : base(progress, endPoint, user, pass)
        {
            Name = name;
            Graph = graph;
            Current = current;
        }

        public int? Code { get; protected set; }
        public string Message { get; protected set; }
        public string Name { get; protected set; }
        public byte[] Graph { get; protected set; }
        public bool Current { get; protected set; }
        
        
        protected override void Init()
        {
            base.Init();
            Progress.Start("Zapis danych grafiki nagłówka");
        }
        
        protected override async Task SessionAction(TcpClient client, string session, CancellationToken token)
        {
            // The raw image bytes are Base64-encoded because the request carries the graphic as a
            // string.
            var request = new RequestGraph(session, Name, Convert.ToBase64String(Graph), Current);
            await client.WritePacketAsync(request, token);
            token.ThrowIfCancellationRequested();
            var response = await client.ReadPacketAsync<ResponseGraph>(token);
            token.ThrowIfCancellationRequested();
            // When there is no reply, Code stays null and Done returns false.
            Code = response?.code;
            Message = response?.message;
        }

        protected override bool Done()
        {
            return Code == 0;
        }
    }
}

/*
 * Reads the register's product database inside a session. It first fetches the groups for each
 * letter A–Z, then fetches products page by page, and stores the two lists in Groups and Items
 * only if every request succeeds. A failed reply ends the read early and leaves its message in
 * Message, plus the code in Code for groups. Done therefore reports success only when both lists
 * were set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Linq;

namespace ObveNor
{
    public class ReadEcrDatabaseExecute : EcrSessionExecute
    {
        public ReadEcrDatabaseExecute(ProgressInfo progress, IPEndPoint endPoint, string user, string pass) : base(progress, endPoint, user, pass) { }
        public int? Code { get; protected set; }
        public string Message { get; protected set; }
        public List<ResponseGetGroupsItem> Groups { get; protected set; }
        public List<ResponseGetPLUItem> Items { get; protected set; }

        protected override void Init()
        {
            base.Init();
            Progress.Start("Odczyt daych bazy towarowej kasy");
        }

        protected override async Task SessionAction(TcpClient client, string session, CancellationToken token)
        {
            var kategorie = new List<ResponseGetGroupsItem>();
            var towary = new List<ResponseGetPLUItem>();

            Progress.Start("Odczyt danych kategorii i grup");
            for (char g = 'A'; g <= 'Z'; g++)
            {
                await client.WritePacketAsync(new RequestGetGroups(session, g.ToString()), token);
                token.ThrowIfCancellationRequested();
                var kategoria = await client.ReadPacketAsync<ResponseGetGroups>(token);
                token.ThrowIfCancellationRequested();
                // A null reply, a nonzero code or a missing item list stops the whole read, and
                // Groups and Items are not assigned.
                if (kategoria?.code != 0 || kategoria?.result?.items == null)
                {
                    Code = kategoria?.code;
                    Message = kategoria?.message;
                    return;
                }
                kategorie.AddRange(kategoria.result.items);
            }

            Progress.Start("Odczyt danych towarów i opakowań");
            for (int i = 1; i <= 10000; i++)
            {
                await client.WritePacketAsync(new RequestGetPLU(session, i), token);
                token.ThrowIfCancellationRequested();
                var towar = await client.ReadPacketAsync<ResponseGetPLU>(token);
                if (towar?.code != 0 || towar?.result?.items == null)
                {
                    Message = towar?.message;
                    return;
                }
                token.ThrowIfCancellationRequested();
                towary.AddRange(towar.result.items);
                // A page of fewer than 100 items is taken as the last one. Otherwise the next
                // request starts after the last number received: if a page ends at number 100, i
                // becomes 100 and the loop increment asks for 101. The limit of 10000 caps the
                // start number.
                if (towar.result.items.Count < 100) break;
                i = towar.result.items.Last().number;
            }

            Groups = kategorie;
            Items = towary;
        }

        protected override bool Done()
        {
            return Groups != null && Items != null;
        }
    }
}

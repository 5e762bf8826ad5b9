/*
 * Builds flat group and item lists from a goods database, then writes them to the device over the
 * session passed to SessionAction. Groups are sent first and items second, each in batches of at
 * most 100 entries. The first batch of each list uses the action "clear" and every later batch
 * uses "replace". A reply with a nonzero code or no counter stops the write and records that
 * reply's code and message. Code becomes 0, and Done reports success, only after both lists are
 * fully sent.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ObveNor
{
    public class WriteEcrDatabaseExecute : EcrSessionExecute
    {
        public WriteEcrDatabaseExecute(ProgressInfo progress, IPEndPoint endPoint, string user, string pass, BazaTowarowa ecrBase) : base(progress, endPoint, user, pass)
        {
            ecrBase.BeforeSerialization();
            Groups = new List<RequestSetGroupsItem>();
            // Groups is flattened with each category immediately followed by its own groups, and
            // the batches are sent in that order.
            foreach (var kat in ecrBase.Kategorie)
            {
                Groups.Add(kat.ToEcrItem());
                foreach(var grupa in kat.Grupy)
                {
                    Groups.Add(grupa.ToEcrItem());
                }
            }
            Items = new List<RequestSetPLUItem>();
            foreach (var towar in ecrBase.Towary)
            {
                Items.Add(towar.ToEcrItem());
            }
        }
        
        public int? Code { get; protected set; }
        public string Message { get; protected set; }

        public List<RequestSetGroupsItem> Groups { get; protected set; }
        public List<RequestSetPLUItem> Items { get; protected set; }
        
        protected override void Init()
        {
            base.Init();
            Progress.Start("Zapis danych bazy towarowej do kasy");
        }
        
        protected override async Task SessionAction(TcpClient client, string session, CancellationToken token)
        {
            int ptr = 0, count;
            // Only the first batch of each list says "clear", so each new list replaces what the
            // device held before and later batches add to it.
            string action = "clear";
            Progress.Start(Groups.Count + Items.Count, "Zapis danych kategorii i grup");
            // Because this is a do-while, one request is sent even when Groups is empty: count is
            // 0, GetRange(0, 0) is empty, and an empty "clear" batch still goes out.
            do
            {
                // With 250 groups the batches are 100, 100 and 50, and ptr moves through 100, 200
                // and 250.
                count = Math.Min(Groups.Count - ptr, 100);
                var request = new RequestSetGroups(session, action, Groups.GetRange(ptr, count));
                await client.WritePacketAsync(request, token);
                token.ThrowIfCancellationRequested();
                var response = await client.ReadPacketAsync<ResponseSetGroups>(token);
                token.ThrowIfCancellationRequested();
                // A null reply makes response?.code null, which is not 0, so Code stays null and
                // Done returns false.
                if (response?.code != 0 || response?.result?.counter == null)
                {
                    Code = response?.code;
                    Message = response?.message;
                    return;
                }
                ptr += count;
                action = "replace";
                Progress.Step(ptr);
            }while(ptr < Groups.Count);
            
            ptr = 0;
            action = "clear";
            Progress.Start(Groups.Count + Items.Count, "Zapis danych towarów i opakowań");
            do
            {
                count = Math.Min(Items.Count - ptr, 100);
                var request = new RequestSetPLU(session, action, Items.GetRange(ptr, count));
                await client.WritePacketAsync(request, token);
                token.ThrowIfCancellationRequested();
                var response = await client.ReadPacketAsync<ResponseSetPLU>(token);
                token.ThrowIfCancellationRequested();
                if (response?.code != 0 || response?.result?.counter == null)
                {
                    Code = response?.code;
                    Message = response?.message;
                    return;
                }
                ptr += count;
                action = "replace";
                // The total is Groups.Count + Items.Count here as well, and the step is offset by
                // Groups.Count, so the bar carries on from where the group phase ended.
                Progress.Step(Groups.Count + ptr);
            }while(ptr < Items.Count);

            Code = 0;
        }

        protected override bool Done()
        {
            return Code == 0;
        }
    }
}

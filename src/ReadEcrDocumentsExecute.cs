/*
 * Reads the list of sales documents from a cash register over an open session, one document
 * identifier at a time starting at 1, and builds Result from them. For each identifier it first
 * tries the locally saved file, unless Force is set. If that gives nothing usable, it sends a
 * readJPKID request to the register and saves the reply to that file. The scan stops at the first
 * identifier the register answers with a nonzero code or an unknown document type, or when the
 * counter reaches 1000000. Done reports success once Result exists, even when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ObveNor
{
    public class ReadEcrDocumentsExecute : EcrSessionExecute
    {
        public int? Code { get; protected set; } = null;

        public string Message { get; protected set; } = null;

        public bool Force { get; protected set; }

        public string Number { get; protected set; }

        public List<EcrDocumentInfo> Result { get; protected set; } = null;

        public ReadEcrDocumentsExecute(ProgressInfo progress, IPEndPoint endPoint, string user, string pass, string number, bool force)
            : base(progress, endPoint, user, pass)
        {
            this.Force = force;
            this.Number = number;
        }

        protected override void Init()
        {
            base.Init();

            Progress.Start("Odczyt danych dokumentów kasy");
        }

        // - Odczyt dokumentów JPK z kasy -

        protected override async Task SessionAction(TcpClient client, string session, CancellationToken token)
        {
            Result = new List<EcrDocumentInfo>();

            // p stays 1 for the whole scan and only jpkid advances, so every file name and request
            // uses memory 1.
            for (int p = 1, jpkid = 1; jpkid < 1000000; ++jpkid)
            {
                EcrDocumentInfo doc = null;

                // - Odczyt informacji o dokumencie -

                string file = Config.Instance.GetDocumentFile(Number, p, jpkid);

                Progress.Step($"Odczyt danych dokumentu numer {jpkid}");

                // Any failure here, such as a missing file or invalid JSON, is swallowed and
                // leaves doc null. A saved file with an unknown type also leaves doc null, so in
                // both cases the register is queried instead.
                if (!Force)
                {
                    try
                    {
                        var header = JsonHelper.Deserialize<EcrDocumentHeader>(await file.ReadFileDataAsync());
                        TypDokumentu typ = (header?.type == null) ? 0 : header.type.GetDocumentType();
                        if (typ != TypDokumentu.Nieznany)
                        {
                            doc = new EcrDocumentInfo()
                            {
                                pamiecChr = p,
                                JPKID = jpkid,
                                typ = typ
                            };
                        }
                    }
                    catch
                    {
                    }
                }

                // - Odczyt danych z kasy -

                if (doc == null)
                {
                    await client.WritePacketAsync(new RequestReadJpkid(session, jpkid), token);

                    // Cancellation is checked between the write and the read, so a cancelled run
                    // never waits for or parses a reply it no longer needs.
                    token.ThrowIfCancellationRequested();

                    var response = await client.ReadPacketAsync<ResponseReadJpkid>(token);

                    token.ThrowIfCancellationRequested();

                    TypDokumentu typ = ((response?.result == null) || (response.result.type == null)) ? 0 : response.result.type.GetDocumentType();

                    // A null response makes the comparison false, so a missing reply ends the scan
                    // just like a nonzero code does.
                    if ((response?.code == 0) && (typ != TypDokumentu.Nieznany))
                    {
                        // The reply is saved so that a later run without Force, or
                        // ReadSavedDocumentsExecute, can read this document without the register.
                        byte[] data = JsonHelper.Serialize(response.result);
                        await file.WriteFileDataAsync(data);

                        doc = new EcrDocumentInfo()
                        {
                            pamiecChr = p,
                            JPKID = jpkid,
                            typ = typ
                        };
                    }
                    else
                    {
                        // This ends the whole scan, so no later identifiers are tried after a gap.
                        break;
                    }
                }

                if (doc != null) Result.Add(doc);
            }
        }

        protected override bool Done()
        {
            return Result != null;
        }
    }
}

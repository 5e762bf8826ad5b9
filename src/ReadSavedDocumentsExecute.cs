/*
 * Lists documents of register Number using only locally saved files, with no connection to the
 * register. It scans identifiers from 1 with memory 1 and stops at the first identifier that has
 * no file. A file that cannot be read or has an unknown document type is skipped, and the scan
 * goes on to the next identifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObveNor
{
    public class ReadSavedDocumentsExecute : Execute
    {
        public string Number { get; protected set; }

        public List<EcrDocumentInfo> Result { get; protected set; } = null;

        public ReadSavedDocumentsExecute(ProgressInfo progress, string number) : base(progress)
        {
            this.Number = number;
        }

        protected override void Init()
        {
            base.Init();

            Progress.Start("Odczyt danych dokumentów kasy");
        }

        // - Odczyt dokumentów JPK z kasy -

        protected override async Task Action()
        {
            Result = new List<EcrDocumentInfo>();

            for (int p = 1, jpkid = 1; jpkid < 1000000; ++jpkid)
            {
                string file = Config.Instance.GetDocumentFile(Number, p, jpkid);
                // The first missing file ends the scan, so a gap hides every later saved document.
                if (File.Exists(file))
                {
                    Progress.Step($"Odczyt danych dokumentu numer {jpkid}");

                    EcrDocumentInfo doc = null;

                    // Read or parse errors are swallowed, so one damaged file drops only that
                    // document.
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

                    if (doc != null)
                    {
                        Result.Add(doc);
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Result is created before the loop, so an empty list still counts as done.
        /// </summary>
        protected override bool Done()
        {
            return Result != null;
        }
    }
}

/*
 * Lists the subdirectories of the data directory whose names are three uppercase letters followed
 * by ten digits. For example, "ABC0123456789" is kept, while "abc0123456789" or a name with nine
 * digits is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ObveNor
{
    public class SearchEcrDataExecute : Execute
    {
        public List<string> Results { get; protected set; } = null;

        public SearchEcrDataExecute(ProgressInfo progress)
            : base(progress)
        {
        }

        protected override void Init()
        {
            base.Init();

            Progress.Start("Odczytywanie dostępnych danych kas");
        }

        protected override async Task Action()
        {
            // The directory listing runs on a pool thread. If it throws, Results stays null and
            // Done reports failure.
            await Task.Run(() =>
            {
                Results = Directory.GetDirectories(Config.Instance.GetDataDir())
                    .Select(d => Path.GetFileName(d))
                    .Where(d => Regex.IsMatch(d, "^[A-Z]{3}[0-9]{10}$"))
                    .ToList();
            });
        }

        protected override bool Done()
        {
            return Results != null;
        }
    }
}

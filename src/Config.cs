/*
 * Single instance, created on first use, that records the working directory at that moment and
 * derives a "data" subdirectory from it. GetDataDir creates that directory if needed;
 * GetDocumentFile only builds a path, e.g. number "AB", memory 7, jpkid 42 give
 * data\AB\007000000000000042.json.
 */
using System.IO;

namespace ObveNor
{
    public class Config
    {
        private Config()
        {
            StartDir = Directory.GetCurrentDirectory();
            DataDir = Path.Combine(StartDir, "data");
        }

        public static Config Instance { get; private set; } = new Config();

        public string StartDir { get; private set; }

        public string DataDir { get; private set; }

        public string GetDataDir()
        {
            string dir = DataDir;
            Directory.CreateDirectory(dir);
            return dir;
        }

        public string GetDocumentFile(string number, int memory, long jpkid)
        {
            return Path.Combine(DataDir, $"{number}\\{memory:D3}{jpkid:D15}.json");
        }
    }
}

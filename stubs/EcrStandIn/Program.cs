// EcrStandIn: a STAND-IN for the fiscal cash register that ObveNor works with. It is not a register:
// it prints nothing and keeps no fiscal memory. It speaks the register's JSON protocol (TCP frames of
// byte 1, a big-endian 32-bit length and UTF-8 JSON; a UDP "INFO" search on the same port), keeps the
// product database and the header pictures that it is sent in memory, and gives out the documents of
// a folder, so that the program can be tried without a device. It is written from the program's own
// callers (the Execute classes, Extensions.cs, the Request and Response classes).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace EcrStandIn
{
    public class Options
    {
        public const string Usage = "Options: --port N (5002) --user NAME (admin) --pass PASSWORD (1234) --model TEXT (EcrStandIn) " +
            "--nrEwid TEXT (E0000000001) --nrFabr TEXT (SB0000000001) --nrUnik ABC0123456789 (three capitals, ten digits) " +
            "--firmware TEXT (1.0) --documents FOLDER (the sample folder beside the program)";

        public int Port { get; set; } = 5002;
        public string User { get; set; } = "admin";
        public string Pass { get; set; } = "1234";
        public string Model { get; set; } = "EcrStandIn";
        public string NrEwid { get; set; } = "E0000000001";
        public string NrFabr { get; set; } = "SB0000000001";
        public string NrUnik { get; set; } = "ABC0123456789";
        public string Firmware { get; set; } = "1.0";
        public string Documents { get; set; } = Path.Combine(AppContext.BaseDirectory, "documents");

        public static Options Parse(string[] args)
        {
            var options = new Options();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 >= args.Length)
                    throw new ArgumentException($"No value for {args[i]}");
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port":
                        if (!int.TryParse(value, out int port) || port < 1 || port > 65535)
                            throw new ArgumentException($"Wrong port {value}");
                        options.Port = port;
                        break;
                    case "--user": options.User = value; break;
                    case "--pass": options.Pass = value; break;
                    case "--model": options.Model = value; break;
                    case "--nrEwid": options.NrEwid = value; break;
                    case "--nrFabr": options.NrFabr = value; break;
                    case "--nrUnik": options.NrUnik = value; break;
                    case "--firmware": options.Firmware = value; break;
                    case "--documents": options.Documents = value; break;
                    default: throw new ArgumentException($"Unknown option {args[i]}");
                }
            }
            return options;
        }
    }

    public class GroupRecord
    {
        public string symbol { get; set; } = "";
        public int number { get; set; }
        public string name { get; set; } = "";
        public bool active { get; set; }
    }

    public class PluCode
    {
        public string barcode { get; set; } = "";
        public int quantity { get; set; }
        public int price { get; set; }
    }

    /// <summary>
    /// One PLU as the register keeps it: every field of the request, a field left out kept empty.
    /// </summary>
    public class PluRecord
    {
        public int number { get; set; }
        public int type { get; set; }
        public string taxRate { get; set; } = "";
        public string name { get; set; } = "";
        public bool discountable { get; set; }
        public int price { get; set; }
        public string unitName { get; set; } = "";
        public int unitExactness { get; set; }
        public string barcode { get; set; } = "";
        public List<PluCode> barcodes { get; set; } = new List<PluCode>();
        public int package { get; set; }
        public List<string> groups { get; set; } = new List<string>();

        /// <summary>
        /// A field sent as null is kept as its empty value too.
        /// </summary>
        public void Normalize()
        {
            taxRate ??= "";
            name ??= "";
            unitName ??= "";
            barcode ??= "";
            barcodes ??= new List<PluCode>();
            barcodes.RemoveAll(c => c == null);
            foreach (var code in barcodes)
                code.barcode ??= "";
            groups ??= new List<string>();
        }
    }

    /// <summary>
    /// The register's memory and its answers; one lock guards it for all connections.
    /// </summary>
    public class Register
    {
        private readonly Options options;
        private readonly string passHash;
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly SortedDictionary<(string, int), GroupRecord> groups = new SortedDictionary<(string, int), GroupRecord>();
        private readonly SortedDictionary<int, PluRecord> plus = new SortedDictionary<int, PluRecord>();
        private readonly Dictionary<string, (int id, byte[] data)> graphs = new Dictionary<string, (int, byte[])>();
        private string currentGraph;
        private long groupsCounter;
        private long pluCounter;

        public Register(Options options)
        {
            this.options = options;
            passHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(options.Pass)));
        }

        public static JsonObject Answer(int code, string message, JsonNode result = null)
        {
            var answer = new JsonObject { ["code"] = code, ["message"] = message };
            if (result != null)
                answer["result"] = result;
            return answer;
        }

        private static JsonObject Ok(JsonNode result = null) => Answer(0, "OK", result);

        private static string Text(JsonNode node, string key)
            => node?[key] is JsonValue value && value.TryGetValue(out string text) ? text : null;

        private static long? Number(JsonNode node, string key)
            => node?[key] is JsonValue value && value.TryGetValue(out long number) ? number : (long?)null;

        public JsonObject Info()
        {
            return Ok(new JsonObject
            {
                ["model"] = options.Model,
                ["nrEwid"] = options.NrEwid,
                ["nrFabr"] = options.NrFabr,
                ["nrUnik"] = options.NrUnik,
                ["firmware"] = options.Firmware
            });
        }

        public JsonObject Handle(JsonObject request)
        {
            string command = Text(request, "command");
            var data = request["data"] as JsonObject;
            lock (this)
            {
                if (command == "info")
                    return Info();
                if (command == "sessionBegin")
                    return SessionBegin(data);
                string session = command == "sessionEnd" ? Text(data, "session") : Text(request, "session");
                if (session == null || !sessions.Contains(session))
                    return Answer(2, "Brak aktywnej sesji");
                switch (command)
                {
                    case "sessionEnd":
                        sessions.Remove(session);
                        return Ok();
                    case "setGroups": return SetGroups(data);
                    case "setPLU": return SetPlu(data);
                    case "getGroups": return GetGroups(data);
                    case "getPLU": return GetPlu(data);
                    case "graph": return Graph(data);
                    case "readJPKID": return ReadJpkid(data);
                    default: return Answer(3, $"Nieznane polecenie {command}");
                }
            }
        }

        private JsonObject SessionBegin(JsonObject data)
        {
            if (Text(data, "user") != options.User || !string.Equals(Text(data, "pass"), passHash, StringComparison.OrdinalIgnoreCase))
                return Answer(1, "Nieprawidłowy użytkownik lub hasło");
            string session = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            sessions.Add(session);
            return Ok(new JsonObject { ["session"] = session });
        }

        /// <summary>
        /// Mode "clear" empties the table first; "clear" and "replace" then add or replace each item
        /// by its key. The counter grows with each change.
        /// </summary>
        private static JsonObject Store<TKey, T>(JsonObject data, SortedDictionary<TKey, T> table, Func<T, TKey> key, Action<T> normalize, ref long counter)
        {
            string mode = Text(data, "mode");
            if (mode != "clear" && mode != "replace")
                return Answer(4, $"Nieprawidłowy tryb zapisu {mode}");
            var items = data["items"]?.Deserialize<List<T>>() ?? new List<T>();
            if (mode == "clear")
            {
                table.Clear();
                counter++;
            }
            foreach (var item in items.Where(i => i != null))
            {
                normalize(item);
                table[key(item)] = item;
                counter++;
            }
            return Ok(new JsonObject { ["counter"] = counter });
        }

        private JsonObject SetGroups(JsonObject data)
        {
            return Store(data, groups, g => (g.symbol, g.number), g => { g.symbol ??= ""; g.name ??= ""; }, ref groupsCounter);
        }

        private JsonObject SetPlu(JsonObject data)
        {
            return Store(data, plus, p => p.number, p => p.Normalize(), ref pluCounter);
        }

        private JsonObject GetGroups(JsonObject data)
        {
            if (Text(data, "mode") != "active")
                return Answer(4, "Nieobsługiwany tryb odczytu grup");
            string category = Text(data, "category");
            var items = groups.Values.Where(g => g.active && (category == null || g.symbol == category));
            return Ok(new JsonObject { ["counter"] = groupsCounter, ["items"] = JsonSerializer.SerializeToNode(items.ToList()) });
        }

        private JsonObject GetPlu(JsonObject data)
        {
            long? range = Number(data, "range");
            if (Text(data, "mode") != "active" || range == null)
                return Answer(4, "Nieobsługiwany tryb odczytu towarów");
            var items = plus.Values.Where(p => p.number >= range).Take(100);
            return Ok(new JsonObject { ["counter"] = pluCounter, ["items"] = JsonSerializer.SerializeToNode(items.ToList()) });
        }

        private JsonObject Graph(JsonObject data)
        {
            string name = Text(data, "name");
            string base64 = Text(data, "data");
            bool current = data?["current"] is JsonValue value && value.TryGetValue(out bool flag) && flag;
            if (string.IsNullOrEmpty(name))
                return Answer(4, "Brak nazwy grafiki");
            bool added = base64 != null;
            if (added)
            {
                byte[] bytes;
                try
                {
                    bytes = Convert.FromBase64String(base64);
                }
                catch (FormatException)
                {
                    return Answer(4, "Nieprawidłowe dane grafiki");
                }
                int id = graphs.TryGetValue(name, out var old) ? old.id : graphs.Count + 1;
                graphs[name] = (id, bytes);
            }
            else if (!graphs.ContainsKey(name))
                return Answer(6, $"Brak grafiki {name}");
            if (current)
                currentGraph = name;
            Console.WriteLine($"graph {name}: {graphs[name].data.Length} bytes{(added ? ", stored" : "")}{(currentGraph == name ? ", header in use" : "")}");
            return Ok(new JsonObject { ["isAdded"] = added, ["graphId"] = graphs[name].id });
        }

        private JsonObject ReadJpkid(JsonObject data)
        {
            long? jpkid = Number(data, "jpkid");
            string file = Path.Combine(options.Documents, $"{jpkid}.json");
            if (jpkid == null || !File.Exists(file))
                return Answer(5, $"Brak dokumentu o numerze JPKID {jpkid}");
            return Ok(JsonNode.Parse(File.ReadAllText(file)));
        }
    }

    public static class Program
    {
        /// <summary>
        /// Reads exactly length bytes; null when the peer closed before the first of them.
        /// </summary>
        private static async Task<byte[]> ReadAsync(NetworkStream stream, int length, bool mayEnd)
        {
            var buf = new byte[length];
            int pos = 0;
            while (pos < length)
            {
                int read = await stream.ReadAsync(buf, pos, length - pos);
                if (read == 0)
                {
                    if (pos == 0 && mayEnd)
                        return null;
                    throw new EndOfStreamException();
                }
                pos += read;
            }
            return buf;
        }

        private static async Task ServeAsync(TcpClient client, Register register)
        {
            var peer = client.Client.RemoteEndPoint;
            Console.WriteLine($"{peer}: connected");
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    while (true)
                    {
                        var header = await ReadAsync(stream, 5, true);
                        if (header == null)
                            break;
                        int length = header[1] << 24 | header[2] << 16 | header[3] << 8 | header[4];
                        if (header[0] != 1 || length < 0 || length > 1048576)
                            throw new InvalidDataException("wrong frame header");
                        var body = await ReadAsync(stream, length, false);
                        JsonObject response;
                        string command = null;
                        try
                        {
                            var request = JsonNode.Parse(body) as JsonObject;
                            command = request?["command"]?.ToString();
                            response = request != null ? register.Handle(request) : Register.Answer(4, "Oczekiwano obiektu JSON");
                        }
                        catch (JsonException)
                        {
                            response = Register.Answer(4, "Nieprawidłowy format JSON");
                        }
                        Console.WriteLine($"{peer}: {command} -> {response["code"]} {response["message"]}");
                        var json = Encoding.UTF8.GetBytes(response.ToJsonString());
                        var frame = new byte[] { 1, (byte)(json.Length >> 24), (byte)(json.Length >> 16), (byte)(json.Length >> 8), (byte)json.Length };
                        await stream.WriteAsync(frame.Concat(json).ToArray());
                    }
                }
                Console.WriteLine($"{peer}: closed");
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                Console.WriteLine($"{peer}: {e.Message}");
            }
        }

        private static async Task AnswerSearchAsync(UdpClient udp, Register register)
        {
            while (true)
            {
                try
                {
                    var datagram = await udp.ReceiveAsync();
                    if (Encoding.ASCII.GetString(datagram.Buffer) != "INFO")
                        continue;
                    var reply = Encoding.UTF8.GetBytes(register.Info().ToJsonString());
                    await udp.SendAsync(reply, reply.Length, datagram.RemoteEndPoint);
                    Console.WriteLine($"{datagram.RemoteEndPoint}: INFO search answered");
                }
                catch (SocketException e)
                {
                    Console.WriteLine($"UDP: {e.Message}");
                }
            }
        }

        public static async Task<int> Main(string[] args)
        {
            Options options;
            try
            {
                options = Options.Parse(args);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }
            var register = new Register(options);
            var listener = new TcpListener(IPAddress.Any, options.Port);
            listener.Start();
            var udp = new UdpClient(new IPEndPoint(IPAddress.Any, options.Port));
            Console.WriteLine($"EcrStandIn, a stand-in for the fiscal cash register (not a register), listens on TCP and UDP port {options.Port} on all local addresses.");
            Console.WriteLine($"Register {options.Model}, nrUnik {options.NrUnik}; login {options.User}; documents from {options.Documents}.");
            _ = AnswerSearchAsync(udp, register);
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = ServeAsync(client, register);
            }
        }
    }
}

namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu wyświetlenia grafiki na wyświetlaczu kasy.
    /// </summary>
    public class RequestGraph
    {
        /// <summary>
        /// Identyfikator sesji komunikacji.
        /// </summary>
        public string session { get; set; } = null;

        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "graph";

        /// <summary>
        /// Dane grafiki.
        /// </summary>
        public RequestGraphData data { get; set; } = new RequestGraphData();

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public RequestGraph()
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="name"></param>
        /// <param name="graph"></param>
        /// <param name="curr"></param>
        public RequestGraph(string sess, string name, string graph, bool curr)
        {
            // This constructor does not chain to this(), but the data initializer still runs, so
            // data is never null here.
            session = sess;

            // Name is the file name on the register's card. Its path may be at most 32 characters,
            // not counting the extension.
            data.name = name;
            // This is a Base64 sequence of pixel bits. It is optional and may be null.
            data.data = graph;
            data.current = curr;
        }
    }

    /// <summary>
    /// Klasa danych grafiki.
    /// </summary>
    public class RequestGraphData
    {
        /// <summary>
        /// Nazwa grafiki. Nazwa pliku na karcie CF. Nazwa może zawierać ścieżkę dostępu do pliku, nie dłuższą niż 32 znaki (bez rozszerzenia.
        /// </summary>
        public string name { get; set; } = null;

        /// <summary>
        /// Opcjonalna sekwencja Base64 zawierająca znaki będące cyframi 1/0 kolejnych pikseli wiersza bitmapy grafiki 8x1 lub 16x1.
        /// </summary>
        public string data { get; set; } = null;

        /// <summary>
        /// true - wyświetl natychmiast, false - wstaw do bufora wyświetlenia.
        /// </summary>
        public bool current { get; set; } = false;
    }
}

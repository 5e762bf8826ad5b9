namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu odczytu grup towarowych.
    /// </summary>
    public class RequestGetGroups
    {
        /// <summary>
        /// Identyfikator sesji komunikacji.
        /// </summary>
        public string session { get; set; } = null;

        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "getGroups";

        /// <summary>
        /// Dane grup towarowych.
        /// </summary>
        public RequestGetGroupsData data { get; set; } = new RequestGetGroupsData();

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public RequestGetGroups()
        {
        }

        /// <summary>
        /// Konstruktor żądania aktywnych grup towarowych.
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="category"></param>
        public RequestGetGroups(string sess, string category)
            : this()
        {
            // The active mode asks for all active groups. Category narrows them and may stay null.
            session = sess;
            data.mode = "active";
            data.category = category;
        }

        /// <summary>
        /// Konstruktor żądania zmienionych grup towarowych od zadanego stanu licznika zmian.
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="counter"></param>
        public RequestGetGroups(string sess, long counter)
            : this()
        {
            // The changed mode asks for groups modified since the given change counter.
            session = sess;
            data.mode = "changed";
            data.counter = counter;
        }
    }

    /// <summary>
    /// Klasa danych o żądaniu odczytu grup towarowych.
    /// </summary>
    public class RequestGetGroupsData
    {
        /// <summary>
        /// active - odczyt wszystkich aktywnych grup towarowych, zarejestrowany towar, changed - odczyt zmienionych, niezerejstrowany towar.
        /// </summary>
        public string mode { get; set; } = null;

        /// <summary>
        /// W mode=changed stan licznika modyfikacji GTC - towar od którego będą wysyłane informacje.
        /// </summary>
        public long? counter { get; set; } = null;

        /// <summary>
        /// Jeżeli jest zdefiniowany, to musi wskazywać na zarejestrowane kategoria towarów INT, VOL, KF, CNT, MAS, LEN, AREA, SPP.
        /// </summary>
        public string category { get; set; } = null;
    }
}

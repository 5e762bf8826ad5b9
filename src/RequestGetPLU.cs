namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu odczytu towarów.
    /// </summary>
    public class RequestGetPLU
    {
        /// <summary>
        /// Identyfikator sesji komunikacji.
        /// </summary>
        public string session { get; set; } = null;

        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "getPLU";

        /// <summary>
        /// Dane towarów.
        /// </summary>
        public RequestGetPLUData data { get; set; } = new RequestGetPLUData();

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public RequestGetPLU()
        {
        }

        /// <summary>
        /// Konstruktor żądania aktywnych towarów.
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="range"></param>
        public RequestGetPLU(string sess, int range)
            : this()
        {
            // The active mode reads PLUs in blocks. According to the data comment, range 1 covers
            // PLU 1 to 999 and range 2 covers 1000 to 1999.
            session = sess;
            data.mode = "active";
            data.range = range;
        }

        /// <summary>
        /// Konstruktor żądania zmienionych towarów od zadanego stanu licznika zmian.
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="counter"></param>
        public RequestGetPLU(string sess, long counter)
            : this()
        {
            // The changed mode reads products modified since the given change counter.
            session = sess;
            data.mode = "changed";
            data.counter = counter;
        }
    }

    /// <summary>
    /// Klasa danych o żądaniu odczytu towarów.
    /// </summary>
    public class RequestGetPLUData
    {
        /// <summary>
        /// active - odczyt wszystkich aktywnych towarów, zarejestrowany towar, changed - odczyt zmienionych, niezerejstrowany towar.
        /// </summary>
        public string mode { get; set; } = null;

        /// <summary>
        /// W mode=changed stan licznika modyfikacji PGT - towar od którego będą wysyłane informacje.
        /// </summary>
        public long? counter { get; set; } = null;

        /// <summary>
        /// W mode=active przedział odczytu towarów PLU.
        /// 1 - PLU 1..999, 2 - PLU 1000..1999, 3 - PLU 2000..2999 i tak dalej aż do 100.
        /// </summary>
        public int? range { get; set; } = null;
    }
}

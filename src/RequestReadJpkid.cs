namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu odczytu dokumentu.
    /// </summary>
    public class RequestReadJpkid
    {
        /// <summary>
        /// Identyfikator sesji komunikacji.
        /// </summary>
        public string session { get; set; } = null;

        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "readJPKID";

        /// <summary>
        /// Dane dokumetu.
        /// </summary>
        public RequestReadJpkidData data { get; set; } = new RequestReadJpkidData();

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public RequestReadJpkid()
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="jpkid"></param>
        public RequestReadJpkid(string sess, long jpkid)
        {
            // This constructor does not call this(), yet data is still created by its property
            // initializer.
            this.session = sess;
            // The JPKID is the document number that is unique within the register's memory.
            // ReadEcrDocumentsExecute counts it upward from 1.
            this.data.jpkid = jpkid;
        }
    }


    /// <summary>
    /// Klasa danych o źądaniu odczytu dokumentu.
    /// </summary>
    public class RequestReadJpkidData
    {
        /// <summary>
        /// Unikalny w pamięci kasy numer dokumentu sprzedaży np. pragonu fiskalnego lub faktury.
        /// </summary>
        public long jpkid { get; set; } = 0;
    }
}

using Newtonsoft.Json;

namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu drukowania raportu finansowego.
    /// </summary>
    public class RequestDFR
    {
        /// <summary>
        /// Identyfikator sesji komunikacji.
        /// </summary>
        public string session { get; set; } = null;

        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "dfr";

        /// <summary>
        /// Dane raportu.
        /// </summary>
        public RequestDFRData data { get; set; } = null;
    }


    /// <summary>
    /// Klasa danych raportu finansowego.
    /// </summary>
    public class RequestDFRData
    {
        /// <summary>
        /// Informacja opcjonalna - Numer fabryczny kasy.
        /// </summary>
        public string nrKasy { get; set; } = null;

        /// <summary>
        /// Informacja opcjonalna - Login kasjera.
        /// Login nie może zawierać znaków: '*' i ';'.
        /// </summary>
        public string kasjer { get; set; } = null;

        /// <summary>
        /// Czy wydrukować.
        /// false - nie drukuj, true - drukuj.
        /// </summary>
        public bool wydruk { get; set; } = false;
    }
}

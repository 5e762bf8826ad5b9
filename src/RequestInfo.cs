namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu odczytu danych kasy.
    /// </summary>
    public class RequestInfo
    {
        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "info";
    }
}

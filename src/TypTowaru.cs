namespace ObveNor
{
    /// <summary>
    /// PLU type as the register numbers it; Brak stands for "any type" in filters.
    /// </summary>
    public enum TypTowaru
    {
        Brak = 0,
        Towar = 1,
        Opakowanie = 2
    }
}

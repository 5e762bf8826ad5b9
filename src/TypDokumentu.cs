namespace ObveNor
{
    /// <summary>
    /// Kind of a register document; Nieznany (0) stands for a missing type.
    /// </summary>
    public enum TypDokumentu
    {
        Nieznany = 0,
        Nieokreslony,
        Paragon,
        ParagonAnulowany,
        Faktura,
        FakturaAnulowana,
        WydrukNiefiskalny,
        RaportDobowy,
        RaportFiskalizacji,
        Zdarzenie
    }
}

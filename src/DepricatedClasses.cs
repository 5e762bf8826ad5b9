using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace ObveNor
{
    /// <summary>
    /// idStPTU pairs a tax rate symbol with its value.
    /// </summary>
    public class TWart
    {
        public string idStPTU { get; set; }
        public long wartStPTU { get; set; }
    }
    #region Towar
    /// <summary>
    /// Towar przygotowany do zapisania do PLU na kasie ECR
    /// </summary>
    public class Towar: DependencyObject, ISerializable
    {
        /// <summary>
        /// Dopuszczalne znaki w unikalnej nazwie
        /// </summary>
        public const string UnikalneZnaki = ("ABCDEFGHIJKLMNOPQRSTUVWXYZĄĆĘŁŃÓŚŹŻ" + "0123456789" + ".,%/\\");

        /// <summary>
        /// Inicjalizacja pustego, nowego towaru. 
        /// Używane w przypadku składania nowego towaru w formularzu.
        /// </summary>
        public Towar()
        {
            KodyDodatkowe = new ObservableCollection<KodDodatkowy>();
            DaneGrup = new ObservableCollection<Grupa>();
            PowiazaneTowary = new ObservableCollection<Towar>();
        }
        /// <summary>
        /// Inicjalizacja nowego towaru na podstawie odpowiedzi z kasy ECR na polecenie GetPLU
        /// </summary>
        /// <param name="towar">Struktura jednego z rekordów z odpowiedzi z kasy ECR</param>
        public Towar(ResponseGetPLUItem towar) : this()
        {
            Numer = towar.number;
            // The raw type number is cast without checking. An unknown value is reported later by
            // Sprawdz as an invalid PLU type.
            Typ = (TypTowaru)towar.type;
            // Goods-only fields are taken from the record only for goods. Packaging gets null or
            // zero, so its optional values are never read.
            SymbolStawki = Typ == TypTowaru.Towar ? towar.taxRate : null;
            Nazwa = towar.name;
            NazwaUnikalna = UstalUnikalnaNazwe(Nazwa);
            // discountable is read only for goods, so a packaging record may omit it.
            PodlegaRabatom = Typ == TypTowaru.Towar ? towar.discountable.Value : false;
            CenaJednostkowa = towar.price.Value;
            JednostkaMiary = Typ == TypTowaru.Towar ? towar.unitName : null;
            PrecyzjaIlosci = Typ == TypTowaru.Towar ? towar.unitExactness.Value : 0;
            KodKreskowy = towar.barcode;
            // The main barcode also appears in the barcodes list. It is skipped there so it is not
            // duplicated as an extra code.
            if (towar.barcodes != null)
                foreach (ResponseGetPLUCode kod in towar.barcodes)
                    if (kod.barcode != KodKreskowy)
                        KodyDodatkowe.Add(new KodDodatkowy(kod));
            // Only the packaging PLU number is stored here; a record without one gives 0. DaneOpak
            // has to be resolved from it elsewhere.
            Opakowanie = Typ == TypTowaru.Towar ? towar.package ?? 0 : 0;
            // Group symbols are joined into one text, for example groups 1 and 3 become "1,3".
            // DaneGrup stays empty until it is resolved.
            Grupy = towar.groups != null
                ? String.Join(",", towar.groups)
                : null;
        }

        /// <summary>
        /// Konwersja towaru do formatu rekordu wymaganego przez polecenie SetPLUItem
        /// </summary>
        /// <returns>Rekord do zapisania na kasie ECR.</returns>
        public RequestSetPLUItem ToEcrItem()
        {
            RequestSetPLUItem item = new RequestSetPLUItem
            {
                number = Numer,
                type = (int)Typ,
                name = Nazwa,
                price = CenaJednostkowa,
                barcode = KodKreskowy
            };
            // Fields for goods only are sent only for goods. Packaging records leave them unset.
            if (Typ == TypTowaru.Towar)
            {
                item.taxRate = SymbolStawki;
                item.discountable = PodlegaRabatom;
                // A missing unit is sent as an empty string rather than null.
                item.unitName = JednostkaMiary ?? "";
                item.unitExactness = PrecyzjaIlosci;
                // With no packaging linked this is null, not 0.
                item.package = DaneOpak?.Numer;
                item.groups = DaneGrup.Select(g => g.Symbol).ToList();
            }
            // The barcodes list is created only when extra codes exist. Otherwise it stays null.
            if (KodyDodatkowe.Count > 0)
            {
                item.barcodes = new List<RequestSetPLUCode>();
                foreach (KodDodatkowy kod in KodyDodatkowe)
                    item.barcodes.Add(kod.ToEcrItem());
            }
            return item;
        }

        /// <summary>
        /// Odwołanie do bazy towarów zawierającej towar (null, gdy towar nie pochodzi z bazy towarów)
        /// </summary>
        [XmlIgnore]
        public BazaTowarowa Baza { get; set; }
        /// <summary>
        /// Odwołanie do towaru w bazie towarów, z którego został pobrany oraz do którego ma być zapisany (null, gdy towar nie pochodzi z bazy towarów)
        /// </summary>
        [XmlIgnore]
        public Towar Edycja { get; set; }

        /// <summary>
        /// Numer PLU w pamięci kasy ECR
        /// </summary>
        public int Numer { get { return (int)GetValue(NumerProperty); } set { SetValue(NumerProperty, value); } }
        /// <summary>
        /// Typ towaru
        /// </summary>
        public TypTowaru Typ { get { return (TypTowaru)GetValue(TypProperty); } set { SetValue(TypProperty, value); } }
        /// <summary>
        /// Symbol stawki podatkowej
        /// </summary>
        public string SymbolStawki { get { return (string)GetValue(SymbolStawkiProperty); } set { SetValue(SymbolStawkiProperty, value); } }
        /// <summary>
        /// Nazwa towaru wyświetlana na ekranie oraz na wydruku, np. paragonu
        /// </summary>
        public string Nazwa { get { return (string)GetValue(NazwaProperty); } set { SetValue(NazwaProperty, value); } }
        /// <summary>
        /// Unikalna nazwa towaru, aktualizowana przy zmianie nazwy.
        /// W nazwie unikalnej litery zamieniane są na wielkie, a usuwane są znaki spoza <see cref="UnikalneZnaki"/>.
        /// </summary>
        [XmlIgnore]
        public string NazwaUnikalna { get { return (string)GetValue(NazwaUnikalnaProperty); } set { SetValue(NazwaUnikalnaProperty, value); } }
        /// <summary>
        /// Czy towar podlega rabatom detalicznym
        /// </summary>
        public bool PodlegaRabatom { get { return (bool)GetValue(PodlegaRabatomProperty); } set { SetValue(PodlegaRabatomProperty, value); } }
        /// <summary>
        /// Cena jednostkowa w groszach
        /// </summary>
        public int CenaJednostkowa { get { return (int)GetValue(CenaJednostkowaProperty); } set { SetValue(CenaJednostkowaProperty, value); } }
        /// <summary>
        /// Jednostka miary sprzedaży towaru
        /// </summary>
        public string JednostkaMiary { get { return (string)GetValue(JednostkaMiaryProperty); } set { SetValue(JednostkaMiaryProperty, value); } }
        /// <summary>
        /// Precyzja sprzedaży towaru
        /// </summary>
        public int PrecyzjaIlosci { get { return (int)GetValue(PrecyzjaIlosciProperty); } set { SetValue(PrecyzjaIlosciProperty, value); } }
        /// <summary>
        /// Kod kreskowy towaru
        /// </summary>
        public string KodKreskowy { get { return (string)GetValue(KodKreskowyProperty); } set { SetValue(KodKreskowyProperty, value); } }
        /// <summary>
        /// Kody dodatkowe towaru
        /// </summary>
        public ObservableCollection<KodDodatkowy> KodyDodatkowe { get { return (ObservableCollection<KodDodatkowy>)GetValue(KodyDodatkoweProperty); } set { SetValue(KodyDodatkoweProperty, value); } }
        /// <summary>
        /// Numer PLU towaru, wykorzystywanego jako opakowanie
        /// </summary>
        public int Opakowanie { get { return (int)GetValue(OpakowanieProperty); } set { SetValue(OpakowanieProperty, value); } }
        /// <summary>
        /// Odwołanie do danych towaru, wykorzystywanego jako opakowanie (null, gdy towar nie używa opakowania)
        /// </summary>
        [XmlIgnore]
        public Towar DaneOpak { get { return (Towar)GetValue(DaneOpakProperty); } set { SetValue(DaneOpakProperty, value); } }
        /// <summary>
        /// Odwołania do innych towarów (PLU), używających towaru jako opakowania z bazy towarów
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Towar> PowiazaneTowary { get { return (ObservableCollection<Towar>)GetValue(PowiazaneTowaryProperty); } set { SetValue(PowiazaneTowaryProperty, value); } }
        /// <summary>
        /// Numery grup, do których należy towar, oddzielone przecinkami
        /// </summary>
        public string Grupy { get { return (string)GetValue(GrupyProperty); } set { SetValue(GrupyProperty, value); } }
        /// <summary>
        /// Odwołania do grup z bazy grup, do których należy towar
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Grupa> DaneGrup { get { return (ObservableCollection<Grupa>)GetValue(DaneGrupProperty); } set { SetValue(DaneGrupProperty, value); } }

        public static readonly DependencyProperty NumerProperty = DependencyProperty.Register(nameof(Numer), typeof(int), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty TypProperty = DependencyProperty.Register(nameof(Typ), typeof(TypTowaru), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty SymbolStawkiProperty = DependencyProperty.Register(nameof(SymbolStawki), typeof(string), typeof(Towar), new PropertyMetadata());
        /// <summary>
        /// The default value is an empty string. NazwaPropertyChanged keeps NazwaUnikalna in step
        /// with every change to Nazwa.
        /// </summary>
        public static readonly DependencyProperty NazwaProperty = DependencyProperty.Register(nameof(Nazwa), typeof(string), typeof(Towar), new PropertyMetadata("", NazwaPropertyChanged));
        public static readonly DependencyProperty NazwaUnikalnaProperty = DependencyProperty.Register(nameof(NazwaUnikalna), typeof(string), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty PodlegaRabatomProperty = DependencyProperty.Register(nameof(PodlegaRabatom), typeof(bool), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty CenaJednostkowaProperty = DependencyProperty.Register(nameof(CenaJednostkowa), typeof(int), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty JednostkaMiaryProperty = DependencyProperty.Register(nameof(JednostkaMiary), typeof(string), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty PrecyzjaIlosciProperty = DependencyProperty.Register(nameof(PrecyzjaIlosci), typeof(int), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty KodKreskowyProperty = DependencyProperty.Register(nameof(KodKreskowy), typeof(string), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty KodyDodatkoweProperty = DependencyProperty.Register(nameof(KodyDodatkowe), typeof(ObservableCollection<KodDodatkowy>), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty OpakowanieProperty = DependencyProperty.Register(nameof(Opakowanie), typeof(int), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty DaneOpakProperty = DependencyProperty.Register(nameof(DaneOpak), typeof(Towar), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty PowiazaneTowaryProperty = DependencyProperty.Register(nameof(PowiazaneTowary), typeof(ObservableCollection<Towar>), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty GrupyProperty = DependencyProperty.Register(nameof(Grupy), typeof(string), typeof(Towar), new PropertyMetadata());
        public static readonly DependencyProperty DaneGrupProperty = DependencyProperty.Register(nameof(DaneGrup), typeof(ObservableCollection<Grupa>), typeof(Towar), new PropertyMetadata());

        /// <summary>
        /// Aktualizuj nazwę unikalną przy zmianie nazwy.
        /// </summary>
        /// <param name="d">Obiekt, na rzecz którego zmieniono nazwę.</param>
        /// <param name="e">Dodatkowe dane o zdarzeniu.</param>
        private static void NazwaPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Towar)?.AktualizujNazweUnikalna();
        }

        /// <summary>
        /// Nazwa unikalna towaru ustalana na podstawie nazwy zwykłej.
        /// </summary>
        /// <param name="nazwa">Nazwa towaru</param>
        /// <returns>Uproszczona nazwa towaru</returns>
        /// <remarks>
        /// Uproszczenie nazwy polega na zamianie liter na wielkie i usunięciu znaków spoza stałej <see cref="UnikalneZnaki"/>.
        /// </remarks>
        public static string UstalUnikalnaNazwe(string nazwa)
        {
            // Example: "Mleko 3,2% 1l" becomes "MLEKO3,2%1L". Spaces are dropped because they are
            // missing from UnikalneZnaki. A null name gives an empty string.
            string wynik = "";
            // ToUpper uses the current culture, so Polish lowercase letters map onto the uppercase
            // ones listed in UnikalneZnaki.
            string n = (nazwa ?? "").ToUpper();
            for (int i = 0; i < n.Length; i++)
            {
                char z = n[i];
                if (UnikalneZnaki.IndexOf(z) >= 0)
                    wynik += z;
            }
            return wynik;
        }
        /// <summary>
        /// Aktualizuj nazwę unikalną w oparciu o nazwę zwykłą.
        /// </summary>
        public void AktualizujNazweUnikalna()
        {
            NazwaUnikalna = UstalUnikalnaNazwe(Nazwa);
        }
        /// <summary>
        /// Tworzenie kopii towaru.
        /// </summary>
        /// <param name="baza">Baza towarów zawierająca/przechowująca kopię towaru (kopia edytowanego towaru)</param>
        /// <returns>Kopia towaru</returns>
        public Towar Kopia(BazaTowarowa baza)
        {
            Towar kopia = new Towar
            {
                Baza = baza,
                Edycja = this,
                Numer = Numer,
                Typ = Typ,
                SymbolStawki = SymbolStawki,
                Nazwa = Nazwa,
                NazwaUnikalna = NazwaUnikalna,
                PodlegaRabatom = PodlegaRabatom,
                CenaJednostkowa = CenaJednostkowa,
                JednostkaMiary = JednostkaMiary,
                PrecyzjaIlosci = PrecyzjaIlosci,
                KodKreskowy = KodKreskowy,
                DaneOpak = DaneOpak,
                PowiazaneTowary = PowiazaneTowary
            };
            // Extra codes are copied one by one, each bound to the new owner. Editing a code in
            // the copy therefore leaves the original untouched until Zapisz.
            foreach (KodDodatkowy kod in KodyDodatkowe)
                kopia.KodyDodatkowe.Add(kod.Kopia(kopia));
            // Groups are added by reference. The copy gets its own list holding the same Grupa
            // objects.
            foreach (Grupa grupa in DaneGrup)
                kopia.DaneGrup.Add(grupa);
            return kopia;
        }
        /// <summary>
        /// Tworzenie kopii towaru w bazie towarów, z którego kopia pochodzi.
        /// </summary>
        /// <returns>Kopia towaru</returns>
        public Towar Kopia()
        {
            return Kopia(this.Baza);
        }
        /// <summary>
        /// Sprawdzanie poprawności numeru PLU.
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool SprawdzNumer(List<string> bledy)
        {
            int ile = bledy.Count;
            // Valid PLU numbers are from 1 to 10000 inclusive.
            if (Numer < 1 || Numer > 10000)
                bledy.Add("Nieprawidłowy numer PLU");
            return bledy.Count == ile;
        }
        /// <summary>
        /// Sprawdzanie poprawności symbolu stawki podatkowej.
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool SprawdzSymbolStawki(List<string> bledy)
        {
            int ile = bledy.Count;
            // A null or multi-character symbol reports the length error. Only a single letter from
            // A to G passes.
            if (SymbolStawki?.Length == 1)
            {
                if (SymbolStawki[0] < 'A' || SymbolStawki[0] > 'G')
                    bledy.Add("Nieprawidłowy symbol stawki podatkowej");
            }
            else
                bledy.Add("Nieprawidłowa długość oznaczenia stawki podatkowej");
            return bledy.Count == ile;
        }
        /// <summary>
        /// Sprawdzanie poprawności nazwy towaru lub opakowania.
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool SprawdzNazwe(List<string> bledy)
        {
            int ile = bledy.Count;
            // A null name counts as length 0, so it triggers the "too short" error.
            int dlugosc = Nazwa?.Length ?? 0;
            string nazwa = Typ == TypTowaru.Opakowanie ? "opakowania" : "towaru";
            if (dlugosc < 1)
                bledy.Add("Zbyt krótka nazwa " + nazwa);
            // Names longer than 42 characters are rejected.
            if (dlugosc > 42)
                bledy.Add("Zbyt długa nazwa " + nazwa);
            if (!BazaTowarowa.SprawdzTekst(Nazwa))
                bledy.Add("Nazwa " + nazwa + " zawiera niedozwolone znaki");
            // A name made only of characters outside UnikalneZnaki, such as spaces, has an empty
            // unique name and is rejected.
            if (UstalUnikalnaNazwe(Nazwa).Length == 0)
                bledy.Add("Nazwa " + nazwa + " nie zawiera znaków znaczących");
            return bledy.Count == ile;
        }
        /// <summary>
        /// Sprawdzanie poprawności ceny jednostkowej.
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool SprawdzCene(List<string> bledy)
        {
            int ile = bledy.Count;
            // Packaging must cost at least 1 grosz, while goods may be free. The upper limit is
            // 999999999 grosz for both.
            int min = Typ == TypTowaru.Opakowanie ? 1 : 0;
            string nazwa = Typ == TypTowaru.Opakowanie ? "opakowania" : "towaru";
            if (CenaJednostkowa < min)
                bledy.Add("Zbyt niska cena jednostkowa " + nazwa);
            if (CenaJednostkowa > 999999999)
                bledy.Add("Zbyt wysoka cena jednostkowa " + nazwa);
            return bledy.Count == ile;
        }
        /// <summary>
        /// Sprawdzanie poprawności jednostki miary sprzedaży.
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool SprawdzJednostke(List<string> bledy)
        {
            int ile = bledy.Count;
            // A null unit passes the length check. Whether it passes SprawdzTekst depends on that
            // method.
            if (JednostkaMiary?.Length > 10)
                bledy.Add("Zbyt długa jednostka miary");
            if (!BazaTowarowa.SprawdzTekst(JednostkaMiary))
                bledy.Add("Jednostka miary zawiera niedozwolone znaki");
            return bledy.Count == ile;
        }
        /// <summary>
        /// Sprawdzanie poprawności precyzji sprzedaży.
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool SprawdzPrecyzje(List<string> bledy)
        {
            int ile = bledy.Count;
            // Precision must be from 0 to 3.
            if (PrecyzjaIlosci < 0 || PrecyzjaIlosci > 3)
                bledy.Add("Nieprawidłowa precyzja ilości");
            return bledy.Count == ile;
        }
        /// <summary>
        /// Sprawdzanie poprawności kodu kreskowego towaru (lub opakowania).
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool SprawdzKodKreskowy(List<string> bledy)
        {
            int ile = bledy.Count;
            // Up to 13 characters are allowed, and SprawdzCyfry decides which characters are
            // accepted.
            if (KodKreskowy?.Length > 13)
                bledy.Add("Zbyt duża liczba znaków kodu kreskowego");
            if (!BazaTowarowa.SprawdzCyfry(KodKreskowy))
                bledy.Add("Kod kreskowy zawiera niedozwolone znaki");
            return bledy.Count == ile;
        }
        public bool SprawdzKodyDodatkowe(List<string> bledy)
        {
            int ile = bledy.Count;
            // Each code adds its own errors to the shared list. The result compares the count
            // before and after.
            foreach (KodDodatkowy kod in KodyDodatkowe)
                kod.Sprawdz(bledy);
            return bledy.Count == ile;
        }
        /// <summary>
        /// Sprawdzanie poprawności towaru lub opakowania.
        /// </summary>
        /// <param name="bledy">Znalezione błędy.</param>
        /// <returns>Czy nie było błędów.</returns>
        public bool Sprawdz(List<string> bledy)
        {
            // Every check appends to bledy instead of stopping, so all problems are collected in
            // one pass. The method returns true only if this call added nothing. Earlier entries
            // in the list do not affect the result.
            int ile = bledy.Count;
            SprawdzNumer(bledy);
            switch (Typ)
            {
                // Goods check every field. Packaging skips tax rate, unit and precision, because
                // those are never saved for it.
                case TypTowaru.Towar:
                    SprawdzNazwe(bledy);
                    SprawdzSymbolStawki(bledy);
                    SprawdzCene(bledy);
                    SprawdzJednostke(bledy);
                    SprawdzPrecyzje(bledy);
                    SprawdzKodKreskowy(bledy);
                    SprawdzKodyDodatkowe(bledy);
                    break;
                case TypTowaru.Opakowanie:
                    SprawdzNazwe(bledy);
                    SprawdzCene(bledy);
                    SprawdzKodKreskowy(bledy);
                    SprawdzKodyDodatkowe(bledy);
                    break;
                default:
                    bledy.Add("Nieprawidłowy typ PLU");
                    break;
            }
            return bledy.Count == ile;
        }
        public bool SprawdzPowiazanie(Grupa grupa, List<string> bledy)
        {
            int ile = bledy.Count;
            // A group already linked gives one error. Otherwise there is one error per linked
            // group sharing the new group's category, so an item holds at most one group per
            // category.
            if (DaneGrup.Contains(grupa))
                bledy.Add("Wybrana grupa jest już powiązana z towarem");
            else
                foreach (Grupa p in DaneGrup)
                    if (grupa.Kategoria.Symbol == p.Kategoria.Symbol)
                        bledy.Add("Towar jest już powiązany z grupą z tej kategorii");
            return bledy.Count == ile;
        }
        /// <summary>
        /// Zapisywanie danych towaru lub opakowania do towaru, z którego utworzono kopię, wraz z aktualizacją powiązań z opakowaniem, kodami dodatkowymi i grupami.
        /// </summary>
        public void Zapisz()
        {
            // A product built without Kopia has no original to write to, so saving does nothing.
            if (Edycja == null)
                return;
            Edycja.Numer = Numer;
            Edycja.Typ = Typ;
            // Tax rate, discount flag, unit and precision are meaningful only for goods. For
            // packaging they are stored as null, false, null and 0, matching what the ECR
            // constructor produces.
            Edycja.SymbolStawki = Typ == TypTowaru.Towar ? SymbolStawki : null;
            Edycja.Nazwa = Nazwa;
            // The unique name is recomputed rather than copied, so the original never carries a
            // stale value.
            Edycja.NazwaUnikalna = UstalUnikalnaNazwe(Nazwa);
            Edycja.PodlegaRabatom = Typ == TypTowaru.Towar ? PodlegaRabatom : false;
            Edycja.CenaJednostkowa = CenaJednostkowa;
            Edycja.JednostkaMiary = Typ == TypTowaru.Towar ? JednostkaMiary : null;
            Edycja.PrecyzjaIlosci = Typ == TypTowaru.Towar ? PrecyzjaIlosci : 0;
            Edycja.KodKreskowy = KodKreskowy;
            // The back-links in the packaging's PowiazaneTowary are updated only when the
            // packaging reference really changes. Leaving it unchanged avoids removing and
            // re-adding the same entry.
            if (Edycja.DaneOpak != DaneOpak)
            {
                // The item is detached from the previous packaging before the reference is
                // replaced. This way PowiazaneTowary never keeps an item that points elsewhere.
                Edycja.DaneOpak?.PowiazaneTowary.Remove(Edycja);
                // Packaging is kept only for goods, not for packaging items, and only when its PLU
                // number is above zero. Otherwise the link is cleared, so the old packaging loses
                // this item from its linked list and no new one gains it.
                Edycja.DaneOpak = Typ == TypTowaru.Towar && DaneOpak?.Numer > 0 ? DaneOpak : null;
                Edycja.DaneOpak?.PowiazaneTowary.Add(Edycja);
            }
            // This snapshot of the original's extra codes starts as the removal list. Every code
            // still present in the copy is struck from it, so what remains was deleted during
            // editing.
            List<KodDodatkowy> kodyDodatkowe = new List<KodDodatkowy>(Edycja.KodyDodatkowe);
            foreach (KodDodatkowy kod in KodyDodatkowe)
            {
                // A code with no Edycja was added in the copy. A new code is created for it on the
                // original and linked back before Zapisz copies its data.
                if (kod.Edycja == null)
                {
                    kod.Edycja = new KodDodatkowy() { Towar = Edycja };
                    Edycja.KodyDodatkowe.Add(kod.Edycja);
                }
                else
                    kodyDodatkowe.Remove(kod.Edycja);
                kod.Zapisz();
            }
            // This runs after the loop over the copy's codes, so only codes with no counterpart in
            // the copy are removed from the original.
            foreach (KodDodatkowy kod in kodyDodatkowe)
                Edycja.KodyDodatkowe.Remove(kod);
            // Groups follow the same snapshot-and-subtract pattern as the codes. Grupa objects are
            // shared, not copied, so membership is tested by reference.
            List<Grupa> grupy = new List<Grupa>(Edycja.DaneGrup);
            foreach (Grupa grupa in DaneGrup)
            {
                if (Edycja.DaneGrup.Contains(grupa))
                    grupy.Remove(grupa);
                else
                {
                    // Both sides of the link are set together, so the group's PowiazaneTowary
                    // always mirrors the item's DaneGrup.
                    Edycja.DaneGrup.Add(grupa);
                    grupa.PowiazaneTowary.Add(Edycja);
                }
            }
            // Groups left in the snapshot were unlinked in the copy. They are removed from both
            // the original and the group's back-link list.
            foreach (Grupa grupa in grupy)
            {
                Edycja.DaneGrup.Remove(grupa);
                grupa.PowiazaneTowary.Remove(Edycja);
            }
        }
        /// <summary>
        /// Dodawanie przypisanej grupy.
        /// </summary>
        /// <param name="grupa">Dodawana grupa.</param>
        public void DodajPowiazanie(Grupa grupa)
        {
            // Both sides of the link are changed together, keeping Grupa.PowiazaneTowary and
            // DaneGrup consistent.
            grupa.PowiazaneTowary.Add(this);
            DaneGrup.Add(grupa);
        }
        /// <summary>
        /// Usuwanie przypisania grupy.
        /// </summary>
        /// <param name="grupa">Grupa odpinana od towaru.</param>
        public void UsunPowiazanie(Grupa grupa)
        {
            grupa.PowiazaneTowary.Remove(this);
            DaneGrup.Remove(grupa);
        }
        /// <summary>
        /// Sortowanie grup według symboli grup.
        /// </summary>
        public void SortujGrupy()
        {
            // Groups are ordered by Symbol using the default string comparison.
            DaneGrup.Sort((p, q) => p.Symbol.CompareTo(q.Symbol));
        }
        /// <summary>
        /// Przygotowanie danych towaru lub opakowania do serializacji.
        /// </summary>
        public void BeforeSerialization()
        {
            foreach (KodDodatkowy kod in KodyDodatkowe)
                kod.BeforeSerialization();
            // The object links are flattened into Opakowanie and Grupy, because DaneOpak and
            // DaneGrup are marked XmlIgnore. No packaging is written as 0.
            Opakowanie = DaneOpak?.Numer ?? 0;
            // Example: groups with symbols "2" and "5" become "2,5". No groups give an empty
            // string.
            Grupy = String.Join(",", DaneGrup.Select(g => g.Symbol));
        }
        /// <summary>
        /// Przygotowanie po serializacji.
        /// </summary>
        public void AfterSerialization()
        {
            foreach (KodDodatkowy kod in KodyDodatkowe)
                kod.AfterSerialization();
        }
        /// <summary>
        /// Odbudowanie danych towaru lub opakowania po deserializacji.
        /// </summary>
        public void AfterDeserialization()
        {
            foreach (KodDodatkowy kod in KodyDodatkowe)
            {
                // After deserialization the codes lose their owner reference, so it is restored
                // here.
                kod.Towar = this;
                kod.BeforeSerialization();
            }
            // NazwaUnikalna is XmlIgnore, so it is rebuilt from the loaded name.
            NazwaUnikalna = UstalUnikalnaNazwe(Nazwa);
        }
    }
    #endregion


    public class TTowarRabatNarzut
    {
        public string nazwa { get; set; }
        public string opis { get; set; }
        public long wart { get; set; }
    }

    /// <summary>
    /// Daily totals: gross sum, tax sum and per-rate breakdown. sprzedNO may be absent.
    /// </summary>
    public class TTotDobowe
    {
        public long sumaBrutto { get; set; }
        public long sumaPod { get; set; }
        public List<TNettoVatPtu> wartWgPTU { get; set; }
        public long? sprzedNO { get; set; }
    }

    /// <summary>
    /// Each JSON key "00" to "21" maps to one event type. Several types share TTypZdarzenia00
    /// because they carry only info.
    /// </summary>
    public class TTypZdarzenia
    {
        [JsonProperty("00")]
        public TTypZdarzeniaFisk typ00 { get; set; }

        [JsonProperty("01")]
        public TTypZdarzenia00 typ01 { get; set; }

        [JsonProperty("02")]
        public TTypZdarzenia00 typ02 { get; set; }

        [JsonProperty("03")]
        public TTypZdarzenia00 typ03 { get; set; }

        [JsonProperty("04")]
        public TTypZdarzenia00 typ04 { get; set; }

        [JsonProperty("05")]
        public TTypZdarzenia00 typ05 { get; set; }

        [JsonProperty("06")]
        public TTypZdarzenia00 typ06 { get; set; }

        [JsonProperty("07")]
        public TTypZdarzenia07 typ07 { get; set; }

        [JsonProperty("08")]
        public TTypZdarzenia08 typ08 { get; set; }

        [JsonProperty("09")]
        public TTypZdarzenia09 typ09 { get; set; }

        [JsonProperty("10")]
        public TTypZdarzenia10 typ10 { get; set; }

        [JsonProperty("11")]
        public TTypZdarzenia00 typ11 { get; set; }

        [JsonProperty("12")]
        public TTypZdarzenia00 typ12 { get; set; }

        [JsonProperty("13")]
        public TTypZdarzenia13 typ13 { get; set; }

        [JsonProperty("14")]
        public TTypZdarzenia14 typ14 { get; set; }

        [JsonProperty("15")]
        public TTypZdarzenia15 typ15 { get; set; }

        [JsonProperty("16")]
        public TTypZdarzenia16 typ16 { get; set; }

        [JsonProperty("17")]
        public TTypZdarzenia17 typ17 { get; set; }

        [JsonProperty("18")]
        public TTypZdarzenia18 typ18 { get; set; }

        [JsonProperty("19")]
        public TTypZdarzenia19 typ19 { get; set; }

        [JsonProperty("20")]
        public TTypZdarzenia00 typ20 { get; set; }

        [JsonProperty("21")]
        public TTypZdarzenia21 typ21 { get; set; }
    }




    public class TTypZdarzeniaFisk
    {
        public string info { get; set; }
        public string category { get; set; }
        public string currency { get; set; }
        public string dataICzas { get; set; }
        public string evidectionalNumber { get; set; }
        public int pamiecChr { get; set; }
        public string receiptCounter { get; set; }
        public List<TPtuItem> stPTU { get; set; }

    }
    public class TTypZdarzenia00
    {
        public string info { get; set; }        
    }


    public class TTypZdarzenia07
    {
        public string info { get; set; }
        public List<TPtuItem> stPTU { get; set; }
    }
    public class TTypZdarzenia08 
    {
        public string info { get; set; }
        public string czasZm { get; set; }
    }

    public class TTypZdarzenia09
    {
        public string info { get; set; }
        public string walutaZm { get; set; }
    }

    public class TTypZdarzenia10
    {
        public string info { get; set; }
        public string konfigZm { get; set; }
        public string konfigTyp { get; set; }
    }
    public class TTypZdarzenia13
    {
        public string info { get; set; }
        public string firmwareId { get; set; }
        public string sumaZm { get; set; }
    }
    public class TTypZdarzenia14
    {
        public string info { get; set; }
        public int tryb { get; set; }
    }

    public class TTypZdarzenia15
    {
        public string info { get; set; }
        public int pamZm { get; set; }
    }

    public class TTypZdarzenia16
    {
        public string info { get; set; }
        public string serwID { get; set; }
    }

    public class TTypZdarzenia17
    {
        public string info { get; set; }
        public string noweZr { get; set; }
    }
    public class TTypZdarzenia18
    {
        public string info { get; set; }
        /// <summary>
        /// The changed address is kept as a structured TAdres.
        /// </summary>
        public TAdres adresZm { get; set; }
    }
    public class TTypZdarzenia19
    {
        public string info { get; set; }
        public string kluczZm { get; set; }
        public string kluczTyp { get; set; }
    }

    public class TTypZdarzenia21
    {
        public string info { get; set; }
        public TAtrybutyHarmonogramu atrybuty { get; set; }
    }

    /// <summary>
    /// One printout element, which may hold text, a barcode or a graphic code.
    /// </summary>
    public class TZawartoscWydruku
    {
        public string tekst { get; set; }
        public string kodKreskowy { get; set; }
        public string kodGraficzny { get; set; }
    }
}

/*
 * Holds a product database of categories, their groups and products, and keeps three private
 * indexes in step with the observable collections the UI binds to: groups by symbol, barcodes to
 * their owner, and products by number. Edits come in pairs: a Sprawdz* method appends error
 * messages to a list and returns true only if it added none, then the matching Zapisz* method
 * copies the working copy into the stored object, re-sorts and re-indexes. Przenies* and Usun*
 * methods keep the two-way links between groups and products, and between packaging and the
 * products using it, consistent on both sides. After deserialization, or after building from
 * device responses, AfterDeserialization fills the indexes and rebuilds the links from stored
 * numbers and symbols.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace ObveNor
{
    public class BazaTowarowa : DependencyObject, ISerializable
    {
        /// <summary>
        /// The characters SprawdzTekst accepts: printable ASCII from space to tilde plus the Polish
        /// letters; any other character fails the check.
        /// </summary>
        public const string DrukowalneZnaki = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~ĄĆĘŁŃÓŚŹŻąćęłńóśźż";

        public BazaTowarowa()
        {
            Kategorie = new ObservableCollection<Kategoria>();
            Towary = new ObservableCollection<Towar>();
            Opakowania = new ObservableCollection<Towar>();
            grupy = new SortedDictionary<string, Grupa>();
            kody = new Dictionary<string, object>();
            towary = new SortedDictionary<int, Towar>();
        }

        /// <summary>
        /// Builds the database from device lists, keeping only active groups and products of type 1
        /// or 2, then calls AfterDeserialization to fill the indexes and links.
        /// </summary>
        public BazaTowarowa(List<ResponseGetGroupsItem> grupy, List<ResponseGetPLUItem> towary) : this()
        {
            // Within one symbol the entries end up ordered by number, so the negative-numbered
            // category entry comes before its groups; e.g. symbol "A" with numbers 3, -1, 1
            // becomes -1, 1, 3.
            grupy.Sort((p, q) =>
            {
                int c = p.symbol.CompareTo(q.symbol);
                if (c == 0)
                    c = p.number.CompareTo(q.number);
                return c;
            });
            Kategoria kat = null;
            foreach (var grupa in grupy)
                if (grupa.active)
                {
                    // A negative number marks a category entry; later entries attach to it only
                    // while their symbol matches, so groups whose category entry is inactive or
                    // absent are dropped.
                    if (grupa.number < 0)
                    {
                        kat = new Kategoria(grupa);
                        Kategorie.Add(kat);
                    }
                    else if (kat != null && kat.Symbol == grupa.symbol)
                        kat.Grupy.Add(new Grupa(grupa));
                }
            foreach (var towar in towary)
                if (towar.type == 1 || towar.type == 2)
                    Towary.Add(new Towar(towar));
            AfterDeserialization();
        }

        /// <summary>
        /// Registered as dependency properties so bindings are notified when a collection instance
        /// is replaced.
        /// </summary>
        public static readonly DependencyProperty KategorieProperty = DependencyProperty.Register("Kategorie", typeof(ObservableCollection<Kategoria>), typeof(BazaTowarowa), null);
        public static readonly DependencyProperty TowaryProperty = DependencyProperty.Register("Towary", typeof(ObservableCollection<Towar>), typeof(BazaTowarowa), null);
        public static readonly DependencyProperty OpakowaniaProperty = DependencyProperty.Register("Opakowania", typeof(ObservableCollection<Towar>), typeof(BazaTowarowa), null);

        public ObservableCollection<Kategoria> Kategorie
        {
            get => (ObservableCollection<Kategoria>)GetValue(KategorieProperty);
            set => SetValue(KategorieProperty, value);
        }

        public ObservableCollection<Towar> Towary
        {
            get => (ObservableCollection<Towar>)GetValue(TowaryProperty);
            set => SetValue(TowaryProperty, value);
        }

        /// <summary>
        /// Not serialized; AfterDeserialization refills it from Towary by type.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Towar> Opakowania
        {
            get => (ObservableCollection<Towar>)GetValue(OpakowaniaProperty);
            set => SetValue(OpakowaniaProperty, value);
        }

        /// <summary>
        /// Builds a new list on each call, ordered by group symbol because the index is a
        /// SortedDictionary.
        /// </summary>
        public List<Grupa> Grupy => grupy.Values.ToList();

        /// <summary>
        /// Null counts as empty and passes; the scan stops at the first character missing from
        /// DrukowalneZnaki, so "Ąb" passes and "a\t" fails.
        /// </summary>
        public static bool SprawdzTekst(string text)
        {
            string txt = text ?? "";
            for (int i = 0; i < txt.Length; ++i)
            {
                char c = txt[i];
                if (DrukowalneZnaki.IndexOf(c) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts ASCII digits only; null or empty text passes.
        /// </summary>
        public static bool SprawdzCyfry(string text)
        {
            string txt = text ?? "";
            for (int i = 0; i < txt.Length; ++i)
            {
                char c = txt[i];
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the product numbers in ascending order and stops at the first gap: keys 1, 2, 4
        /// give 3, keys 2, 3 give 1. A result above 10000 is replaced by 1.
        /// </summary>
        public int PierwszyWolnyNumerTowaru()
        {
            int number = 1;
            foreach (int n in towary.Keys)
            {
                if (number != n)
                    break;
                ++number;
            }
            return (number <= 10000) ? number : 1;
        }

        /// <summary>
        /// edycja is a working copy and edycja.Edycja the stored object it edits, null for a new
        /// one; skipping that object lets an edit keep its own symbol. Comparing against the count
        /// at entry ignores errors already in the list.
        /// </summary>
        public bool SprawdzDaneKategorii(Kategoria edycja, List<string> bledy)
        {
            int count = bledy.Count;
            edycja.Sprawdz(bledy);
            foreach (var kategoria in Kategorie)
                if (kategoria != edycja.Edycja && kategoria.Symbol == edycja.Symbol)
                    bledy.Add("Symbol kategorii został już użyty");
            return bledy.Count == count;
        }

        public bool SprawdzDaneGrupy(Grupa edycja, List<string> bledy)
        {
            return edycja.Kategoria.Sprawdz(edycja, bledy);
        }

        /// <summary>
        /// kody maps a main barcode to its Towar and an additional barcode to its KodDodatkowy, so
        /// the owner product is resolved first; a code is a clash only when that owner is not the
        /// product being edited.
        /// </summary>
        public bool SprawdzDaneTowaru(Towar edycja, List<string> bledy)
        {
            int count = bledy.Count;
            edycja.Sprawdz(bledy);
            foreach (var towar in Towary)
                if (towar != edycja.Edycja && towar.NazwaUnikalna == edycja.NazwaUnikalna)
                    bledy.Add("Nazwa została już użyta");
            if (!string.IsNullOrEmpty(edycja.KodKreskowy))
            {
                if (kody.TryGetValue(edycja.KodKreskowy, out object obj))
                {
                    if (((obj is KodDodatkowy kod) ? kod.Towar : (obj as Towar)) != edycja.Edycja)
                        bledy.Add("Kod kreskowy został już użyty");
                }
            }
            foreach (var kod in edycja.KodyDodatkowe)
            {
                if (kody.TryGetValue(kod.KodKreskowy, out object obj))
                {
                    if (((obj is KodDodatkowy kodG) ? kodG.Towar : (obj as Towar)) != edycja.Edycja)
                        bledy.Add("Dodatkowy kod kreskowy został już użyty");
                }
            }
            return bledy.Count == count;
        }

        /// <summary>
        /// Here the indexed object is compared directly, so a code already used as any product's
        /// main code, or by another additional code, is an error; only the same KodDodatkowy being
        /// edited may keep it.
        /// </summary>
        public bool SprawdzDaneKoduDodatkowego(KodDodatkowy edycja, List<string> bledy)
        {
            int count = bledy.Count;
            edycja.Sprawdz(bledy);
            if (kody.TryGetValue(edycja.KodKreskowy ?? "", out object obj))
            {
                if (obj != edycja.Edycja)
                    bledy.Add("Kod kreskowy występuje już w bazie towarowej");
            }
            return bledy.Count == count;
        }

        /// <summary>
        /// Moving within the same category passes; otherwise each group of the target with the same
        /// Numer adds one message.
        /// </summary>
        public bool SprawdzPrzeniesienieGrupy(Grupa grupa, Kategoria kategoriaDocelowa, List<string> bledy)
        {
            int count = bledy.Count;
            if (grupa.Kategoria != kategoriaDocelowa)
            {
                foreach (var istniejaca in kategoriaDocelowa.Grupy)
                {
                    if (grupa.Numer == istniejaca.Numer)
                        bledy.Add($"Kategoria {kategoriaDocelowa.Symbol} zawiera już grupę o numerze {grupa.Numer}");
                }
            }
            return bledy.Count == count;
        }

        /// <summary>
        /// Every element is checked, so all clashes are reported together; elements must be Grupa
        /// or the foreach cast throws.
        /// </summary>
        public bool SprawdzPrzeniesienieGrup(System.Collections.IEnumerable lista, Kategoria kategoriaDocelowa, List<string> bledy)
        {
            int count = bledy.Count;
            foreach (Grupa grupa in lista)
                SprawdzPrzeniesienieGrupy(grupa, kategoriaDocelowa, bledy);
            return bledy.Count == count;
        }

        /// <summary>
        /// A product may sit in just one group per category, so any other group of the product in
        /// the target's category is an error. A move leaves the source group, so it is not counted
        /// then; a copy keeps it.
        /// </summary>
        public bool SprawdzPrzeniesienieTowaru(Towar towar, Grupa grupaZrodlowa, Grupa grupaDocelowa, List<string> bledy, bool kopiuj = false)
        {
            int count = bledy.Count;
            if (grupaZrodlowa != grupaDocelowa)
                foreach (var grupa in towar.DaneGrup)
                    if (grupa != grupaDocelowa && (kopiuj || grupa != grupaZrodlowa) && grupa.Kategoria.Symbol == grupaDocelowa.Kategoria.Symbol)
                        bledy.Add("Towar należy już do innej grupy w kategorii " + grupaDocelowa.Kategoria.Symbol);
            return bledy.Count == count;
        }

        public bool SprawdzPrzeniesienieTowarow(System.Collections.IEnumerable lista, Grupa grupaZrodlowa, Grupa grupaDocelowa, List<string> bledy, bool kopiuj = false)
        {
            int count = bledy.Count;
            foreach (Towar towar in lista)
                SprawdzPrzeniesienieTowaru(towar, grupaZrodlowa, grupaDocelowa, bledy, kopiuj);
            return bledy.Count == count;
        }

        /// <summary>
        /// For an existing category its groups are removed from the index under their symbols
        /// before Zapisz and re-added afterwards, so the index is keyed by the symbols as they
        /// stand after saving. A new category gets its stored instance and Baza before Zapisz fills
        /// it.
        /// </summary>
        public void ZapiszDaneKategorii(Kategoria edycja)
        {
            if (edycja.Edycja == null)
            {
                edycja.Edycja = new Kategoria() { Baza = this };
                Kategorie.Add(edycja.Edycja);
            }
            else
            {
                foreach (var grupa in edycja.Edycja.Grupy)
                    grupy.Remove(grupa.Symbol);
            }
            edycja.Zapisz();
            SortujKategorie();
            foreach (var grupa in edycja.Edycja.Grupy)
                grupy[grupa.Symbol] = grupa;
        }

        /// <summary>
        /// A new group is added to its category's list; an existing one is unindexed under its old
        /// symbol before Zapisz and re-indexed after it.
        /// </summary>
        public void ZapiszDaneGrupy(Grupa edycja)
        {
            if (edycja.Edycja == null)
            {
                edycja.Edycja = new Grupa() { Kategoria = edycja.Kategoria };
                edycja.Kategoria.Grupy.Add(edycja.Edycja);
            }
            else
                grupy.Remove(edycja.Edycja.Symbol);
            edycja.Zapisz();
            edycja.Kategoria.SortujGrupy();
            grupy[edycja.Edycja.Symbol] = edycja.Edycja;
        }

        /// <summary>
        /// For an existing product its old number and barcodes are removed from the indexes before
        /// Zapisz, then the saved values are indexed again, main code to the Towar and each
        /// additional code to its KodDodatkowy, as the Sprawdz methods expect.
        /// </summary>
        public void ZapiszDaneTowaru(Towar edycja)
        {
            if (edycja.Edycja == null)
            {
                edycja.Edycja = new Towar() { Baza = this };
                Towary.Add(edycja.Edycja);
                // For a new product the working copy's type decides membership in Opakowania.
                if (edycja.Typ == TypTowaru.Opakowanie)
                    Opakowania.Add(edycja.Edycja);
            }
            else
            {
                // A change of type to or from packaging moves the product into or out of
                // Opakowania.
                if (edycja.Typ == TypTowaru.Opakowanie && edycja.Edycja.Typ != TypTowaru.Opakowanie)
                    Opakowania.Add(edycja.Edycja);
                else if (edycja.Typ != TypTowaru.Opakowanie)
                    Opakowania.Remove(edycja.Edycja);
                towary.Remove(edycja.Edycja.Numer);
                if (!string.IsNullOrEmpty(edycja.Edycja.KodKreskowy))
                    kody.Remove(edycja.Edycja.KodKreskowy);
                foreach (var kod in edycja.Edycja.KodyDodatkowe)
                    kody.Remove(kod.KodKreskowy);
            }
            edycja.Zapisz();
            SortujTowary();
            // Only an addition can disturb the order of Opakowania; a removal leaves it sorted.
            if (edycja.Typ == TypTowaru.Opakowanie)
                SortujOpakowania();
            towary[edycja.Edycja.Numer] = edycja.Edycja;
            if (!string.IsNullOrEmpty(edycja.Edycja.KodKreskowy))
                kody[edycja.Edycja.KodKreskowy] = edycja.Edycja;
            foreach (var kod in edycja.Edycja.KodyDodatkowe)
                kody[kod.KodKreskowy] = kod;
        }

        /// <summary>
        /// A new additional code is appended to its product's list; an existing one is unindexed
        /// under its old code before Zapisz and re-indexed after.
        /// </summary>
        public void ZapiszDaneKoduDodatkowego(KodDodatkowy edycja)
        {
            if (edycja.Edycja == null)
            {
                edycja.Edycja = new KodDodatkowy() { Towar = edycja.Towar };
                edycja.Towar.KodyDodatkowe.Add(edycja.Edycja);
            }
            else
                kody.Remove(edycja.Edycja.KodKreskowy);
            edycja.Zapisz();
            kody[edycja.Edycja.KodKreskowy] = edycja.Edycja;
        }

        /// <summary>
        /// Both category lists and the group's back-reference change together. The symbol follows
        /// the new category, so it is re-indexed as in ZapiszDaneGrupy. The caller sorts.
        /// </summary>
        private void PrzeniesDaneGrupy(Grupa grupa, Kategoria kategoriaDocelowa)
        {
            if (grupa.Kategoria != kategoriaDocelowa)
            {
                grupy.Remove(grupa.Symbol);
                grupa.Kategoria.Grupy.Remove(grupa);
                kategoriaDocelowa.Grupy.Add(grupa);
                grupa.Kategoria = kategoriaDocelowa;
                grupa.UpdateSymbol();
                grupy[grupa.Symbol] = grupa;
            }
        }

        public void PrzeniesGrupe(Grupa grupa, Kategoria kategoriaDocelowa)
        {
            PrzeniesDaneGrupy(grupa, kategoriaDocelowa);
            kategoriaDocelowa.SortujGrupy();
        }

        /// <summary>
        /// Sorting once after the loop avoids re-sorting the target for each group; the source
        /// categories keep their order after removals.
        /// </summary>
        public void PrzeniesGrupy(System.Collections.IEnumerable lista, Kategoria kategoriaDocelowa)
        {
            foreach (Grupa grupa in lista)
                PrzeniesDaneGrupy(grupa, kategoriaDocelowa);
            kategoriaDocelowa.SortujGrupy();
        }

        /// <summary>
        /// A move unlinks the source group on both sides, a copy leaves it; the target link is
        /// added only if absent, so a product never appears twice in a group. Equal source and
        /// target do nothing.
        /// </summary>
        private void PrzeniesDaneTowaru(Towar towar, Grupa grupaZrodlowa, Grupa grupaDocelowa, bool kopiuj = false)
        {
            if (grupaZrodlowa != grupaDocelowa)
            {
                if (!kopiuj)
                {
                    grupaZrodlowa.PowiazaneTowary.Remove(towar);
                    towar.DaneGrup.Remove(grupaZrodlowa);
                }
                if (!grupaDocelowa.PowiazaneTowary.Contains(towar))
                {
                    grupaDocelowa.PowiazaneTowary.Add(towar);
                    towar.DaneGrup.Add(grupaDocelowa);
                }
            }
        }

        public void PrzeniesTowar(Towar towar, Grupa grupaZrodlowa, Grupa grupaDocelowa, bool kopiuj = false)
        {
            PrzeniesDaneTowaru(towar, grupaZrodlowa, grupaDocelowa, kopiuj);
            grupaDocelowa.SortujTowary();
            towar.SortujGrupy();
        }

        /// <summary>
        /// Each product's group list is sorted as it changes, the target group's product list once
        /// at the end.
        /// </summary>
        public void PrzeniesTowary(System.Collections.IEnumerable lista, Grupa grupaZrodlowa, Grupa grupaDocelowa, bool kopiuj = false)
        {
            foreach (Towar towar in lista)
            {
                PrzeniesDaneTowaru(towar, grupaZrodlowa, grupaDocelowa, kopiuj);
                towar.SortujGrupy();
            }
            grupaDocelowa.SortujTowary();
        }

        /// <summary>
        /// Unlinks the group from all its products and from the symbol index but leaves it in its
        /// category's list; callers remove it from there.
        /// </summary>
        private void UsunDaneGrupy(Grupa grupa)
        {
            foreach (var towar in grupa.PowiazaneTowary)
                towar.DaneGrup.Remove(grupa);
            grupa.PowiazaneTowary.Clear();
            grupy.Remove(grupa.Symbol);
        }

        public void UsunKategorie(Kategoria kategoria)
        {
            // Groups are unlinked inside the loop and the list is cleared only afterwards, rather
            // than removed one by one while it is being enumerated.
            foreach (var grupa in kategoria.Grupy)
                UsunDaneGrupy(grupa);
            kategoria.Grupy.Clear();
            Kategorie.Remove(kategoria);
        }

        public void UsunGrupe(Grupa grupa)
        {
            UsunDaneGrupy(grupa);
            grupa.Kategoria.Grupy.Remove(grupa);
        }

        /// <summary>
        /// Removes every trace of the product: its barcodes, the packaging link from each product
        /// that uses it, its own link to its packaging, its group links, both collections and the
        /// number index.
        /// </summary>
        public void UsunTowar(Towar towar)
        {
            if (!string.IsNullOrEmpty(towar.KodKreskowy))
                kody.Remove(towar.KodKreskowy);
            foreach (var kod in towar.KodyDodatkowe)
                kody.Remove(kod.KodKreskowy);
            towar.KodyDodatkowe.Clear();
            foreach (var t in towar.PowiazaneTowary)
                t.DaneOpak = null;
            towar.PowiazaneTowary.Clear();
            if (towar.DaneOpak != null)
                towar.DaneOpak.PowiazaneTowary.Remove(towar);
            foreach (var grupa in towar.DaneGrup)
                grupa.PowiazaneTowary.Remove(towar);
            towar.DaneGrup.Clear();
            Towary.Remove(towar);
            Opakowania.Remove(towar);
            towary.Remove(towar.Numer);
        }

        public void UsunKodDodatkowy(KodDodatkowy kod)
        {
            kod.Towar.KodyDodatkowe.Remove(kod);
            kody.Remove(kod.KodKreskowy);
        }

        public void SortujKategorie()
        {
            // Orders by symbol using string.CompareTo, which compares with the current culture.
            Kategorie.Sort((p, q) => p.Symbol.CompareTo(q.Symbol));
        }

        public void SortujTowary()
        {
            Towary.Sort((p, q) => p.Numer.CompareTo(q.Numer));
        }

        public void SortujOpakowania()
        {
            Opakowania.Sort((p, q) => p.Numer.CompareTo(q.Numer));
        }

        /// <summary>
        /// Runs after every product is in the number index; any nonzero Opakowanie must be a key
        /// there, since the indexer throws KeyNotFoundException otherwise.
        /// </summary>
        private void RebuildLinks()
        {
            foreach (Towar towar in Towary)
            {
                Towar opak = (towar.Opakowanie > 0) ? towary[towar.Opakowanie] : null;
                // A number pointing to a product that is not packaging is dropped and Opakowanie
                // reset to 0, keeping number and link in agreement.
                towar.DaneOpak = (opak != null && opak.Typ == TypTowaru.Opakowanie) ? opak : null;
                towar.Opakowanie = (towar.DaneOpak != null) ? towar.DaneOpak.Numer : 0;
                if (towar.DaneOpak != null)
                    towar.DaneOpak.PowiazaneTowary.Add(towar);
                // Grupy holds comma-separated group symbols; e.g. "A1,B2" links both groups when
                // indexed, and unknown symbols are skipped.
                foreach (var symbol in towar.Grupy.Split(','))
                    if (grupy.TryGetValue(symbol, out Grupa grupa))
                    {
                        towar.DaneGrup.Add(grupa);
                        grupa.PowiazaneTowary.Add(towar);
                    }
            }
        }

        /// <summary>
        /// Forwards the call to each category and product; AfterSerialization is its counterpart
        /// once serialization ends.
        /// </summary>
        public void BeforeSerialization()
        {
            foreach (var kategoria in Kategorie)
                kategoria.BeforeSerialization();
            foreach (var towar in Towary)
                towar.BeforeSerialization();
        }

        public void AfterSerialization()
        {
            foreach (var kategoria in Kategorie)
                kategoria.AfterSerialization();
            foreach (var towar in Towary)
                towar.AfterSerialization();
        }

        /// <summary>
        /// Restores back-references and fills the indexes with Add, so a duplicate group symbol,
        /// product number or barcode throws ArgumentException; the indexes are never cleared, so
        /// this suits one call on a freshly filled instance. RebuildLinks comes last because it
        /// needs both indexes complete.
        /// </summary>
        public void AfterDeserialization()
        {
            foreach (Kategoria kategoria in Kategorie)
            {
                kategoria.Baza = this;
                kategoria.AfterDeserialization();
                foreach (Grupa grupa in kategoria.Grupy)
                    grupy.Add(grupa.Symbol, grupa);
            }
            foreach (Towar towar in Towary)
            {
                towar.Baza = this;
                towar.AfterDeserialization();
                towary.Add(towar.Numer, towar);
                if (towar.Typ == TypTowaru.Opakowanie)
                    Opakowania.Add(towar);
                if (!string.IsNullOrEmpty(towar.KodKreskowy))
                    kody.Add(towar.KodKreskowy, towar);
                foreach (KodDodatkowy kod in towar.KodyDodatkowe)
                {
                    kod.Towar = towar;
                    kody.Add(kod.KodKreskowy, kod);
                }
            }
            RebuildLinks();
        }

        /// <summary>
        /// Group symbol to group, across all categories; used to resolve a product's group list.
        /// </summary>
        private SortedDictionary<string, Grupa> grupy;
        /// <summary>
        /// Barcode to its owner: a Towar for a main code, a KodDodatkowy for an additional code.
        /// </summary>
        private Dictionary<string, object> kody;
        /// <summary>
        /// Product number to product; its ascending key order is what PierwszyWolnyNumerTowaru
        /// relies on.
        /// </summary>
        private SortedDictionary<int, Towar> towary;
    }
}

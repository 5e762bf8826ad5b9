/*
 * Category with a letter symbol that owns a list of groups; each group's symbol is built from this
 * symbol, so changing Symbol refreshes all of them. Kopia makes a deep copy for editing: the
 * category is copied, and each group is copied to point at the new category. Zapisz merges the
 * edited copy back into the original. It adds new groups, updates existing ones, and deletes the
 * groups removed in the copy together with their links to goods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ObveNor
{
    public class Kategoria : DependencyObject, ISerializable
    {
        public Kategoria() { Grupy = new ObservableCollection<Grupa>(); }
        public Kategoria(ResponseGetGroupsItem kategoria) : this()
        {
            Symbol = kategoria.symbol;
            Nazwa = kategoria.name;
        }

        /// <summary>
        /// A category is sent with the same request type as a group, but with number -1 and active
        /// set to true.
        /// </summary>
        public RequestSetGroupsItem ToEcrItem()
        {
            return new RequestSetGroupsItem()
            {
                symbol = Symbol,
                number = -1,
                name = Nazwa,
                active = true
            };
        }

        [XmlIgnore] public BazaTowarowa Baza { get; set; }
        [XmlIgnore] public Kategoria Edycja { get; set; }

        /// <summary>
        /// The default symbol is "A". Each change refreshes the symbols of all groups.
        /// </summary>
        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(string), typeof(Kategoria), new PropertyMetadata("A", SymbolPropertyChanged));
        private static void SymbolPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { (d as Kategoria)?.SymbolChanged(); }
        public string Symbol { get { return (string)GetValue(SymbolProperty); } set { SetValue(SymbolProperty, value); } }
        public static readonly DependencyProperty NazwaProperty = DependencyProperty.Register("Nazwa", typeof(string), typeof(Kategoria), new PropertyMetadata());
        public string Nazwa { get { return (string)GetValue(NazwaProperty); } set { SetValue(NazwaProperty, value); } }
        public static readonly DependencyProperty GrupyProperty = DependencyProperty.Register("Grupy", typeof(ObservableCollection<Grupa>), typeof(Kategoria), new PropertyMetadata());
        public ObservableCollection<Grupa> Grupy { get { return (ObservableCollection<Grupa>)GetValue(GrupyProperty); } set { SetValue(GrupyProperty, value); } }
        public void SymbolChanged()
        {
            foreach (var grupa in this.Grupy)
            {
                grupa.UpdateSymbol();
            }
        }

        /// <summary>
        /// Symbol is set while Grupy is still empty, and each group copy takes its own symbol from
        /// its original. Each group copy points at its original through Edycja and shares that
        /// group's linked goods.
        /// </summary>
        public Kategoria Kopia(BazaTowarowa baza)
        {
            var kategoria = new Kategoria()
            {
                Baza = baza,
                Edycja = this,
                Symbol = Symbol,
                Nazwa = Nazwa
            };
            foreach (var grupa in Grupy)
            {
                kategoria.Grupy.Add(grupa.Kopia(kategoria));
            }
            return kategoria;
        }
        public Kategoria Kopia()
        {
            return Kopia(Baza);
        }

        /// <summary>
        /// Requires exactly one character from A to Z. For example, "a" fails the range check,
        /// while null or "AB" get the character-count message.
        /// </summary>
        public bool SprawdzSymbol(List<string> bledy)
        {
            var liczba = bledy.Count;
            if (Symbol?.Length == 1)
            {
                if (Symbol[0] < 'A' || Symbol[0] > 'Z')
                    bledy.Add("Nieprawidłowy znak symbolu kategorii");
            }
            else
                bledy.Add("Niepoprawna liczba znaków symbolu kategorii");

            return bledy.Count == liczba;
        }

        /// <summary>
        /// Length 0 and length above 31 give separate messages; a null name counts as 0.
        /// </summary>
        public bool SprawdzNazwe(List<string> bledy)
        {
            var liczba = bledy.Count;
            var dlugosc = Nazwa?.Length ?? 0;
            if (dlugosc < 1) bledy.Add("Zbyt krótka nazwa kategorii");
            if (dlugosc > 31) bledy.Add("Zbyt długa nazwa kategorii");
            if (!BazaTowarowa.SprawdzTekst(Nazwa)) bledy.Add("Nazwa kategorii zawiera niedozwolone znaki");
            return bledy.Count == liczba;
        }

        public bool Sprawdz(List<string> bledy)
        {
            var liczba = bledy.Count;
            SprawdzSymbol(bledy);
            SprawdzNazwe(bledy);
            return bledy.Count == liczba;
        }

        /// <summary>
        /// Validates the edited group, then compares its number with the other groups of this
        /// category, skipping the group it was copied from. For a new group Edycja is null, so
        /// every group is compared.
        /// </summary>
        public bool Sprawdz(Grupa edycja, List<string> bledy)
        {
            var liczba = bledy.Count;
            edycja.Sprawdz(bledy);
            foreach (var grupa in Grupy)
            {
                if (grupa != edycja.Edycja && grupa.Numer == edycja.Numer)
                    bledy.Add("Numer grupy został już użyty");
            }
            return bledy.Count == liczba;
        }

        /// <summary>
        /// Starts from a list of all original groups and strikes out each one still matched by a
        /// copy; whatever remains was deleted in the copy. A copy without Edycja is new, so an
        /// empty group is created in the original category and filled by grupa.Zapisz. Deleted
        /// groups are unlinked from their goods before they leave the list, and the groups are then
        /// sorted by number.
        /// </summary>
        public void Zapisz()
        {
            if (Edycja == null) return;

            // Assigning a new symbol to the original fires SymbolChanged there, which refreshes
            // its groups' symbols before the merge.
            Edycja.Symbol = Symbol;
            Edycja.Nazwa = Nazwa;
            var grupy = new List<Grupa>(Edycja.Grupy);
            foreach (var grupa in Grupy)
            {
                if (grupa.Edycja == null)
                {
                    grupa.Edycja = new Grupa()
                    {
                        Kategoria = Edycja
                    };
                    Edycja.Grupy.Add(grupa.Edycja);
                }
                else
                    grupy.Remove(grupa.Edycja);

                grupa.Zapisz();
            }
            foreach (var grupa in grupy)
            {
                foreach (var towar in grupa.PowiazaneTowary)
                {
                    towar.DaneGrup.Remove(grupa);
                }
                grupa.PowiazaneTowary.Clear();
                Edycja.Grupy.Remove(grupa);
            }
            Edycja.SortujGrupy();
        }

        /// <summary>
        /// Sorting goes through the list extension, so the same collection instance is kept for
        /// bindings.
        /// </summary>
        public void SortujGrupy()
        {
            Grupy.Sort((p, q) => p.Numer.CompareTo(q.Numer));
        }

        public void BeforeSerialization()
        {
            foreach (var grupa in Grupy)
                grupa.BeforeSerialization();
        }
        public void AfterSerialization()
        {
            foreach (var grupa in Grupy)
                grupa.AfterSerialization();
        }
        /// <summary>
        /// Gives each group its Kategoria before the group rebuilds its symbol, because the symbol
        /// starts with the category symbol.
        /// </summary>
        public void AfterDeserialization()
        {
            foreach (var grupa in Grupy)
            {
                grupa.Kategoria = this;
                grupa.AfterDeserialization();
            }
        }

        /// <summary>
        /// Gives, for example, "A - Food", or just the name when Symbol is null.
        /// </summary>
        public override string ToString()
        {
            return Symbol == null ? Nazwa : $"{Symbol} - {Nazwa}";
        }
    }
}

/*
 * A dialog for creating or editing one product of a BazaTowarowa. The constructor that takes a
 * database fills in defaults: the first free number, tax rate "A", discounts allowed, and the "no
 * packaging" placeholder. The constructor that takes a product edits the object returned by Kopia
 * rather than the passed one. Both constructors run the parameterless one first and then bind the
 * window to itself. Saving runs the database's validation and closes with DialogResult true only
 * when no errors are reported.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ObveNor
{
    public partial class TowarWindow : Window
    {
        #region Listy

        /// <summary>
        /// This static list is shared by all windows. Each window wraps it in its own
        /// ObservableCollection, so the collections are separate but the items are shared.
        /// </summary>
        private static List<DaneTypuTowaru> listaTypowTowarow = new List<DaneTypuTowaru>()
        {
            new DaneTypuTowaru() { Nazwa = "Towar", Typ = TypTowaru.Towar, Towar = true },
            new DaneTypuTowaru() { Nazwa = "Opakowanie", Typ = TypTowaru.Opakowanie, Opakowanie = true }
        };

        /// <summary>
        /// The tax rate letters A to G offered for selection.
        /// </summary>
        public static List<string> StawkiPodatkowe { get; private set; } = new List<string>() { "A", "B", "C", "D", "E", "F", "G" };

        public static List<int> PrecyzjeIlosci { get; private set; } = new List<int>() { 0, 1, 2, 3 };

        /// <summary>
        /// A placeholder with Numer 0 stands for "no linked packaging", so the packaging selection
        /// always has an item instead of null.
        /// </summary>
        public static List<Towar> BrakOpakowania { get; private set; } = new List<Towar>() { new Towar() { Numer = 0, Nazwa = "brak powiązanego opakowania" } };

        #endregion Listy

        #region Właściwości

        /// <summary>
        /// Edytowany towar.
        /// </summary>
        public static readonly DependencyProperty DaneProperty =
            DependencyProperty.Register("Dane", typeof(Towar), typeof(TowarWindow), new PropertyMetadata());

        public TowarWindow()
        {
            InitializeComponent();

            // Set in the parameterless constructor, so both other constructors, which chain to it,
            // get the type list.
            TypyTowaru = new ObservableCollection<DaneTypuTowaru>(listaTypowTowarow);
        }

        public TowarWindow(BazaTowarowa baza)
            : this()
        {
            // Baza is kept for the validation done on save.
            Baza = baza;
            Dane = new Towar()
            {
                Baza = baza,
                Numer = baza.PierwszyWolnyNumerTowaru(),
                Typ = TypTowaru.Towar,
                SymbolStawki = "A",
                PodlegaRabatom = true,
                DaneOpak = BrakOpakowania[0]
            };
            // Bindings resolve against this window's properties, such as Dane, TypyTowaru and
            // WybranyTypTowaru.
            DataContext = this;
        }

        public TowarWindow(Towar towar)
            : this()
        {
            Baza = towar.Baza;
            Dane = towar.Kopia();
            // A product without packaging gets the shared placeholder, so the edited copy carries
            // that object rather than null.
            if (Dane.DaneOpak == null) Dane.DaneOpak = BrakOpakowania[0];
            DataContext = this;
        }

        public BazaTowarowa Baza { get; private set; }

        public Towar Dane
        {
            get { return (Towar)GetValue(DaneProperty); }
            set { SetValue(DaneProperty, value); }
        }

        public static readonly DependencyProperty TypyTowaruProperty =
            DependencyProperty.Register("TypyTowaru", typeof(ObservableCollection<DaneTypuTowaru>), typeof(TowarWindow), new PropertyMetadata());

        public ObservableCollection<DaneTypuTowaru> TypyTowaru
        {
            get { return (ObservableCollection<DaneTypuTowaru>)GetValue(TypyTowaruProperty); }
            set { SetValue(TypyTowaruProperty, value); }
        }

        public static readonly DependencyProperty WybranyTypTowaruProperty =
            DependencyProperty.Register("WybranyTypTowaru", typeof(DaneTypuTowaru), typeof(TowarWindow), new PropertyMetadata());

        public DaneTypuTowaru WybranyTypTowaru
        {
            get { return (DaneTypuTowaru)GetValue(WybranyTypTowaruProperty); }
            set { SetValue(WybranyTypTowaruProperty, value); }
        }

        #endregion Właściwości

        #region Zdarzenia

        private void ZapiszButtonClick(object sender, RoutedEventArgs e)
        {
            List<string> bledy = new List<string>();
            // When Baza is null no validation runs, bledy stays empty and the save is always
            // accepted.
            Baza?.SprawdzDaneTowaru(Dane, bledy);
            if (bledy.Count > 0)
            {
                // All errors are shown together in one message, and the window stays open for
                // correction.
                MessageBox.Show(String.Join(Environment.NewLine, bledy), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            DialogResult = true;
            Close();
        }

        private void AnulujButtonClick(object sender, RoutedEventArgs e)
        {
            // DialogResult false tells the caller nothing was accepted. Dane is left as it was
            // edited and is not reverted.
            DialogResult = false;
            Close();
        }

        #endregion Zdarzenia
    }
}

/*
 * Dialog for choosing one or more products from the database, filtered by product type and a name
 * fragment. The filtered view wraps the database's product list, and changing either filter
 * property refreshes it. When the dialog is opened for a group, the type filter is fixed to
 * ordinary goods. On Select, that group validates its link to each chosen product. The dialog
 * closes with DialogResult true only when that validation returns no messages.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace ObveNor
{
    /// <summary>
    /// Interaction logic for WyborTowaru.xaml
    /// </summary>
    public partial class WyborTowaruWindow : Window
    {
        public WyborTowaruWindow()
        {
            InitializeComponent();
            // Extended selection is the default, so several products can be chosen at once unless
            // a caller changes TypWyboru.
            TypWyboru = SelectionMode.Extended;
        }

        public WyborTowaruWindow(BazaTowarowa baza) : this()
        {
            Baza = baza;
            towary = new CollectionViewSource { Source = baza.Towary };
            towary.Filter += DostepneTowaryFilter;            
            DostepneTowary = towary.View;
            DataContext = this;
        }

        private CollectionViewSource towary;

        public WyborTowaruWindow(BazaTowarowa baza, Grupa grupa) : this(baza)
        {
            Grupa = grupa;
            // For a group the type choice is turned off and only ordinary goods are listed; the
            // FiltrTypu setter also refreshes the view.
            WyborTypu = false;
            FiltrTypu = TypTowaru.Towar;
        }

        private void DostepneTowaryFilter(object sender, FilterEventArgs e)
        {
            var towar = e.Item as Towar;
            // TypTowaru.Brak means no type filter. Otherwise the type must match exactly, and the
            // name test ignores case, as in "kaw" matching "Kawa".
            e.Accepted = ((FiltrTypu == TypTowaru.Brak) || (FiltrTypu == towar.Typ)) &&
                         (string.IsNullOrEmpty(FiltrNazwy) || (towar.Nazwa.IndexOf(FiltrNazwy, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public SelectionMode TypWyboru { get; set; }
        public BazaTowarowa Baza { get; private set; }
        public Grupa Grupa { get; private set; }
        public IList WybraneTowary { get; private set; }

        /// <summary>
        /// The "dowolny typ" entry maps to TypTowaru.Brak, which the filter treats as accepting
        /// every type.
        /// </summary>
        public static List<DaneTypuTowaru> TypyTowarow { get; private set; } = new List<DaneTypuTowaru>
        {
            new DaneTypuTowaru{ Nazwa="dowolny typ", Typ=TypTowaru.Brak },
            new DaneTypuTowaru{ Nazwa="Towar", Typ=TypTowaru.Towar, Towar=true },
            new DaneTypuTowaru{ Nazwa="Opakowanie", Typ=TypTowaru.Opakowanie, Opakowanie=true }
        };
        
        public static readonly DependencyProperty WyborTypuProperty = DependencyProperty.Register("WyborTypu", typeof(bool), typeof(WyborTowaruWindow), new PropertyMetadata(true));

        public bool WyborTypu
        {
            get { return (bool)GetValue(WyborTypuProperty); }
            set { SetValue(WyborTypuProperty, value); }
        }

        public static readonly DependencyProperty FiltrTypuProperty = DependencyProperty.Register("FiltrTypu", typeof(TypTowaru), typeof(WyborTowaruWindow), new PropertyMetadata(TypTowaru.Brak, new PropertyChangedCallback(FiltrTypuPropertyChanged)));

        private static void FiltrTypuPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WyborTowaruWindow)?.UpdateFilters();
        }

        public TypTowaru FiltrTypu
        {
            get { return (TypTowaru)GetValue(FiltrTypuProperty); }
            set { SetValue(FiltrTypuProperty, value); }
        }

        public static readonly DependencyProperty FiltrNazwyProperty = DependencyProperty.Register("FiltrNazwy", typeof(string), typeof(WyborTowaruWindow), new PropertyMetadata("", new PropertyChangedCallback(FiltrNazwyPropertyChanged)));

        private static void FiltrNazwyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WyborTowaruWindow)?.UpdateFilters();
        }

        public string FiltrNazwy
        {
            get { return (string)GetValue(FiltrNazwyProperty); }
            set { SetValue(FiltrNazwyProperty, value); }
        }

        private void UpdateFilters()
        {
            towary?.View.Refresh();
        }

        public static readonly DependencyProperty DostepneTowaryProperty = DependencyProperty.Register("DostepneTowary", typeof(ICollectionView), typeof(WyborTowaruWindow), new PropertyMetadata(null));

        public ICollectionView DostepneTowary
        {
            get { return (ICollectionView)GetValue(DostepneTowaryProperty); }
            set { SetValue(DostepneTowaryProperty, value); }
        }

        public static readonly DependencyProperty WybranyTowarProperty = DependencyProperty.Register("WybranyTowar", typeof(Towar), typeof(WyborTowaruWindow), new PropertyMetadata(null));

        public Towar WybranyTowar
        {
            get { return (Towar)GetValue(WybranyTowarProperty); }
            set { SetValue(WybranyTowarProperty, value); }
        }
        
        private void WybraneTowaryChanged(object sender, SelectionChangedEventArgs e)
        {
            var lv = sender as ListView;
            // This keeps a reference to the ListView's live SelectedItems collection rather than a
            // snapshot, so later selection changes show through it.
            WybraneTowary = lv.SelectedItems;
        }
        
        private void WybierzButtonClick(object sender, RoutedEventArgs e)
        {
            List<string> msgList = new List<string>();
            // The multi-item path runs only for two or more selected items. With a single item,
            // the else branch checks WybranyTowar instead.
            if (WybraneTowary?.Count > 1)
            {
                foreach (var item in WybraneTowary)
                {
                    var towar = item as Towar;
                    // Products already linked to the group are skipped, so only new links are
                    // validated. When Grupa is null, nothing is checked and the dialog closes with
                    // true.
                    if (Grupa != null && !Grupa.PowiazaneTowary.Contains(towar))
                    {
                        Grupa?.SprawdzPowiazanie(towar, msgList);
                    }
                }
            }
            else
            {
            Grupa?.SprawdzPowiazanie(WybranyTowar, msgList);
            }

            if(msgList.Count>0)
            {
                MessageBox.Show(String.Join(Environment.NewLine, msgList), Title,  MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }

        private void AnulujButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

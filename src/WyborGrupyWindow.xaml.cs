/*
 * Dialog that lets the user pick a group from the database, narrowed by a category choice and a
 * name fragment. Changing either filter property runs its change callback, which refreshes the
 * filtered view, so the list follows the filters as they change. When a product was passed in, the
 * Select button asks it to validate the link to the chosen group. The dialog closes with
 * DialogResult true only when that check returns no messages, and Cancel closes it with false.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace ObveNor
{
    /// <summary>
    /// Interaction logic for WyborGrupyWindow.xaml
    /// </summary>
    public partial class WyborGrupyWindow : Window
    {
        public WyborGrupyWindow()
        {
            InitializeComponent();
        }

        public WyborGrupyWindow(BazaTowarowa baza) : this()
        {
            Baza = baza;
            // The view wraps baza.Grupy itself, so it reflects that collection directly; the
            // filter only hides groups and never copies them.
            grupy = new CollectionViewSource{Source = baza.Grupy};
            grupy.Filter += DostepneGrupyFilter;
            DostepneGrupy = grupy.View;
            // Setting this property runs FiltrKategoriiPropertyChanged, which refreshes the view;
            // grupy has already been assigned by this point, so the refresh reaches it.
            FiltrKategorii = DowolnaKategoria[0];
            ListaKategorii = baza.Kategorie;
            DataContext = this;
        }

        public WyborGrupyWindow(BazaTowarowa baza, Towar towar) : this(baza)
        {
            Towar = towar;
        }
        private CollectionViewSource grupy;

        private void DostepneGrupyFilter(object sender, FilterEventArgs e)
        {
            var grupa = e.Item as Grupa;
            // The "any category" entry is matched by reference, not by Symbol. If FiltrKategorii
            // is some other null-Symbol value, only groups whose category Symbol is also null
            // pass. The name test ignores case, so "mle" matches "Mleko".
            e.Accepted = ((FiltrKategorii == DowolnaKategoria[0]) || (grupa.Kategoria.Symbol == FiltrKategorii?.Symbol)) &&
                         (string.IsNullOrEmpty(FiltrNazwy) || (grupa.Nazwa.IndexOf(FiltrNazwy, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public  BazaTowarowa Baza { get; private set; }
        public Towar Towar { get; private set; }

        /// <summary>
        /// This single static entry is shared by every window of this type; the filter relies on
        /// its identity to mean "no category filter".
        /// </summary>
        public static List<Kategoria> DowolnaKategoria { get; private set; } = new List<Kategoria>
       { 
            new Kategoria{ Symbol=null, Nazwa="dowolna kategoria" }
        };
        
        public static readonly DependencyProperty FiltrKategoriiProperty = DependencyProperty.Register("FiltrKategorii", typeof(Kategoria), typeof(WyborGrupyWindow), new PropertyMetadata(null, new PropertyChangedCallback(FiltrKategoriiPropertyChanged)));

        private static void FiltrKategoriiPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WyborGrupyWindow)?.UpdateFilters();
        }

        public Kategoria FiltrKategorii
        {
            get { return (Kategoria)GetValue(FiltrKategoriiProperty); }
            set { SetValue(FiltrKategoriiProperty, value); }
        }

        public static readonly DependencyProperty ListaKategoriiProperty = DependencyProperty.Register("ListaKategorii", typeof(ObservableCollection<Kategoria>), typeof(WyborGrupyWindow), new PropertyMetadata(null));

        public ObservableCollection<Kategoria> ListaKategorii
        {
            get { return (ObservableCollection<Kategoria>)GetValue(ListaKategoriiProperty); }
            set { SetValue(ListaKategoriiProperty, value); }
        }

        public static readonly DependencyProperty FiltrNazwyProperty = DependencyProperty.Register("FiltrNazwy", typeof(string), typeof(WyborGrupyWindow), new PropertyMetadata("", new PropertyChangedCallback(FiltrNazwyPropertyChanged)));

        private static void FiltrNazwyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WyborGrupyWindow)?.UpdateFilters();
        }

        public string FiltrNazwy
        {
            get { return (string)GetValue(FiltrNazwyProperty); }
            set { SetValue(FiltrNazwyProperty, value); }
        }

        private void UpdateFilters()
        {
            // The null check covers the parameterless constructor, which never creates grupy.
            grupy?.View.Refresh();
        }

        public static readonly DependencyProperty DostepneGrupyProperty = DependencyProperty.Register("DostepneGrupy", typeof(ICollectionView), typeof(WyborGrupyWindow), new PropertyMetadata(null));

        public ICollectionView DostepneGrupy
        {
            get { return (ICollectionView)GetValue(DostepneGrupyProperty); }
            set { SetValue(DostepneGrupyProperty, value); }
        }

        public static readonly DependencyProperty WybranaGrupaProperty = DependencyProperty.Register("WybranaGrupa", typeof(Grupa), typeof(WyborGrupyWindow), new PropertyMetadata(null));

        public Grupa WybranaGrupa
        {
            get { return (Grupa)GetValue(WybranaGrupaProperty); }
            set { SetValue(WybranaGrupaProperty, value); }
        }

        private void WybierzButtonClick(object sender, RoutedEventArgs e)
        {
            List<string> msgList = new List<string>();
            // When no product was given, no check runs and the dialog closes with true, even if no
            // group is selected.
            Towar?.SprawdzPowiazanie(WybranaGrupa, msgList);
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

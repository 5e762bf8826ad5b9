/*
 * Dialog for creating or editing a category. It binds to itself and edits Dane, which is either a
 * new category tied to the product base or the result of Kopia on an existing one, so this window
 * never changes the passed object. The symbol choices are the letters A–Z not taken by other
 * categories of the base. Saving is allowed only when the base's validation reports no errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ObveNor
{
    /// <summary>
    /// Interaction logic for KategoriaWindow.xaml
    /// </summary>
    public partial class KategoriaWindow : Window
    {
        public KategoriaWindow()
        {
            InitializeComponent();
        }

        public KategoriaWindow(BazaTowarowa baza) : this()
        {
            Baza = baza;
            Dane = new Kategoria() { Baza = baza };
            PrzygotujSymboleKategorii();
            DataContext = this;
        }

        public KategoriaWindow(Kategoria kategoria) : this()
        {
            Baza = kategoria.Baza;
            Dane = kategoria.Kopia();
            PrzygotujSymboleKategorii();
            DataContext = this;
        }

        public BazaTowarowa Baza { get; private set; }

        public static readonly DependencyProperty DaneProperty = DependencyProperty.Register("Dane", typeof(Kategoria), typeof(KategoriaWindow), new PropertyMetadata());
        public Kategoria Dane { get { return (Kategoria)GetValue(DaneProperty); } set { SetValue(DaneProperty, value); } }
        public static readonly DependencyProperty SymboleKategoriiProperty = DependencyProperty.Register("SymboleKategorii", typeof(ObservableCollection<string>), typeof(KategoriaWindow), new PropertyMetadata());
        public ObservableCollection<string> SymboleKategorii { get { return (ObservableCollection<string>)GetValue(SymboleKategoriiProperty); } set { SetValue(SymboleKategoriiProperty, value); } }
        /// <summary>
        /// Fills SymboleKategorii with free letters. Dane.Edycja is the category being edited, so
        /// its own symbol stays on the list. For example, with A and C taken and C being edited, A
        /// is removed and C stays. If every letter is taken, the current symbol is added alone so
        /// the list is never empty. Otherwise a symbol missing from the list is replaced by the
        /// first free letter.
        /// </summary>
        private void PrzygotujSymboleKategorii()
        {
            SymboleKategorii = new ObservableCollection<string>();
            for (var i = 'A'; i <= 'Z'; i++) SymboleKategorii.Add(i.ToString());
            if (Baza != null)
            {
                foreach (var kategoria in Baza.Kategorie)
                {
                    if (kategoria != Dane.Edycja) SymboleKategorii.Remove(kategoria.Symbol);
                }
            }
            if (SymboleKategorii.Count == 0)
                SymboleKategorii.Add(Dane.Symbol);
            else if (!SymboleKategorii.Contains(Dane.Symbol))
                Dane.Symbol = SymboleKategorii[0];
        }

        private void ZapiszButtonClick(object sender, RoutedEventArgs e)
        {
            var bledy = new List<string>();
            // With no base there is nothing to validate against, so the dialog accepts the data as
            // it is.
            Baza?.SprawdzDaneKategorii(Dane, bledy);
            if (bledy.Count > 0)
                MessageBox.Show(string.Join(Environment.NewLine, bledy), Title, MessageBoxButton.OK, MessageBoxImage.Error);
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

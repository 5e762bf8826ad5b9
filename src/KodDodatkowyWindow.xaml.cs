/*
 * Dialog for adding or editing an additional barcode of a product. It edits Dane, which is either
 * a new code tied to the product or a copy made by Kopia. It closes with DialogResult true only
 * when the product base's validation finds no errors, and the caller decides what to do with Dane
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ObveNor
{
    /// <summary>
    /// Interaction logic for KodDodatkowyWindow.xaml
    /// </summary>
    public partial class KodDodatkowyWindow : Window
    {
        public KodDodatkowyWindow()
        {
            InitializeComponent();
        }

        public KodDodatkowyWindow(Towar towar) : this()
        {
            Towar = towar;
            Dane = new KodDodatkowy() { Towar = towar };
            DataContext = this;
        }

        public KodDodatkowyWindow(KodDodatkowy kod) : this()
        {
            Towar = kod.Towar;
            Dane = kod.Kopia();
            DataContext = this;
        }

        public Towar Towar { get; private set; }

        public static readonly DependencyProperty DaneProperty = DependencyProperty.Register("Dane", typeof(KodDodatkowy), typeof(KodDodatkowyWindow), new PropertyMetadata());
        public KodDodatkowy Dane { get { return (KodDodatkowy)GetValue(DaneProperty); } set { SetValue(DaneProperty, value); } }

        private void ZapiszButtonClick(object sender, RoutedEventArgs e)
        {
            var bledy = new List<string>();
            // When the product or its base is missing, no check runs and the data is accepted as
            // entered.
            Towar?.Baza?.SprawdzDaneKoduDodatkowego(Dane, bledy);
            if (bledy.Count > 0)
                MessageBox.Show(string.Join(Environment.NewLine, bledy), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            else
            {
                // This makes ShowDialog return true to the caller, while Anuluj makes it return
                // false.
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

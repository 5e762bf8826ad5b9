/*
 * Dialog to create or edit a PLU entry. Dane is a new entry or a copy of an existing one, bound
 * through the window itself. Saving validates Dane and closes with DialogResult true only when no
 * errors were found; cancelling closes with false.
 */
using System.Collections.Generic;
using System.Windows;

namespace ObveNor
{
	public partial class PLUWindow : Window
	{
		public static readonly DependencyProperty DaneProperty = DependencyProperty.Register("Dane", typeof(PLU), typeof(PLUWindow));

		public PLUWindow()
		{
			InitializeComponent();
		}

		public PLUWindow(BazaTowarowa baza) : this()
		{
			Dane = new PLU();
			Dane.UpdateSymbol();
			DataContext = this;
		}

		public PLUWindow(PLU plu) : this()
		{
			// Edits a copy, so the original entry changes only when the copy's Zapisz is called.
			Dane = plu.Kopia();
			DataContext = this;
		}

		public PLU Dane { get => (PLU)GetValue(DaneProperty); set => SetValue(DaneProperty, value); }

		private void ZapiszButtonClick(object sender, RoutedEventArgs e)
		{
			var bledy = new List<string>();
			Dane.Sprawdz(bledy);
			if (bledy.Count > 0)
			{
				MessageBox.Show(string.Join(System.Environment.NewLine, bledy), Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			DialogResult = true;
			Close();
		}

		private void AnulujButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}

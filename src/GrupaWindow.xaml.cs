/*
 * Dialog to add or edit a group of one category. The window is its own DataContext and edits Dane.
 * Dane is either a new group of the category or a copy of an existing group, so the original group
 * is not touched here. Saving validates Dane and closes with DialogResult true only when no errors
 * were found.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace ObveNor
{
	public partial class GrupaWindow : Window
	{
		public static readonly DependencyProperty DaneProperty = DependencyProperty.Register("Dane", typeof(Grupa), typeof(GrupaWindow));
		public static readonly DependencyProperty NumeryGrupProperty = DependencyProperty.Register("NumeryGrup", typeof(ObservableCollection<int>), typeof(GrupaWindow));

		public GrupaWindow()
		{
			InitializeComponent();
		}

		public GrupaWindow(Kategoria kategoria) : this()
		{
			Kategoria = kategoria;
			Dane = new Grupa
			{
				Kategoria = kategoria
			};
			// Needed because the new group keeps the default number 1, so no change callback has
			// set its symbol yet.
			Dane.UpdateSymbol();
			PrzygotujNumeryGrup();
			DataContext = this;
		}

		public GrupaWindow(Grupa grupa) : this()
		{
			Kategoria = grupa.Kategoria;
			Dane = grupa.Kopia();
			PrzygotujNumeryGrup();
			DataContext = this;
		}

		public Kategoria Kategoria { get; private set; }
		public Grupa Dane { get => (Grupa)GetValue(DaneProperty); set => SetValue(DaneProperty, value); }
		public ObservableCollection<int> NumeryGrup { get => (ObservableCollection<int>)GetValue(NumeryGrupProperty); set => SetValue(NumeryGrupProperty, value); }

		/// <summary>
		/// Offers the numbers 1 to 99 minus those used by the other groups of the category; the
		/// original being edited is skipped, so its own number stays available. If the current
		/// number is taken, the lowest free one is chosen. For example, if groups 1 and 2 exist, a
		/// new group moves from 1 to 3. If all 99 are taken, only the current number is offered.
		/// </summary>
		private void PrzygotujNumeryGrup()
		{
			NumeryGrup = new ObservableCollection<int>();
			for (int i = 1; i <= 99; i++)
				NumeryGrup.Add(i);
			if (Kategoria != null)
				foreach (var grupa in Kategoria.Grupy)
					if (grupa != Dane.Edycja)
						NumeryGrup.Remove(grupa.Numer);
			if (NumeryGrup.Count == 0)
				NumeryGrup.Add(Dane.Numer);
			else if (!NumeryGrup.Contains(Dane.Numer))
				Dane.Numer = NumeryGrup[0];
		}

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

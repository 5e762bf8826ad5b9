/*
 * Dialog to create or edit a menu. The window is its own DataContext and edits Dane, which is
 * either a new menu or a copy of an existing one. Saving validates Dane and closes with
 * DialogResult true only when no errors were found; cancelling closes with false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace ObveNor
{
	public partial class MenuWindow : Window
	{
		public static readonly DependencyProperty DaneProperty = DependencyProperty.Register("Dane", typeof(Menu), typeof(MenuWindow));
		public static readonly DependencyProperty NumeryListProperty = DependencyProperty.Register("NumeryList", typeof(ObservableCollection<int>), typeof(MenuWindow));

		public MenuWindow()
		{
			InitializeComponent();
		}

		public MenuWindow(BazaTowarowa baza) : this()
		{
			Dane = new Menu();
			Dane.UpdateSymbol();
			PrzygotujNumeryMenu();
			DataContext = this;
		}

		public MenuWindow(Menu menu) : this()
		{
			Dane = menu.Kopia();
			PrzygotujNumeryMenu();
			DataContext = this;
		}

		public Menu Dane { get => (Menu)GetValue(DaneProperty); set => SetValue(DaneProperty, value); }
		public ObservableCollection<int> NumeryList { get => (ObservableCollection<int>)GetValue(NumeryListProperty); set => SetValue(NumeryListProperty, value); }

		/// <summary>
		/// Offers every number from 1 to 999. Numbers already used by other menus stay in the list.
		/// </summary>
		private void PrzygotujNumeryMenu()
		{
			NumeryList = new ObservableCollection<int>();
			for (int i = 1; i <= 999; i++)
				NumeryList.Add(i);
			if (NumeryList.Count == 0)
				NumeryList.Add(Dane.Numer);
		}

		/// <summary>
		/// Messages from all checks are shown in one box, one per line, and the dialog stays open
		/// so the user can correct them.
		/// </summary>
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

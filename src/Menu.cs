/*
 * Numbered menu list whose symbol is a prefix plus the number, kept in step with Numer by a change
 * callback. The prefix is "E" when Type.TypListy is set and "L" otherwise. Goods are linked on
 * both sides, through PowiazaneTowary here and DaneMenu on each good. Editing uses a copy whose
 * Edycja points at the original and which shares its linked goods; Zapisz writes the number and
 * name back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace ObveNor
{
	public class Menu : DependencyObject, ISerializable
	{
		public static readonly DependencyProperty NumerProperty = DependencyProperty.Register("Numer", typeof(int), typeof(Menu), new PropertyMetadata(1, NumerPropertyChanged));
		public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(string), typeof(Menu));
		public static readonly DependencyProperty NazwaProperty = DependencyProperty.Register("Nazwa", typeof(string), typeof(Menu));
		public static readonly DependencyProperty PowiazaneTowaryProperty = DependencyProperty.Register("PowiazaneTowary", typeof(ObservableCollection<Towar>), typeof(Menu), new PropertyMetadata());

		/// <summary>
		/// Numer starts at its default, which fires no change, so the symbol is set here.
		/// </summary>
		public Menu()
		{
			PowiazaneTowary = new ObservableCollection<Towar>();
			UpdateSymbol();
		}

		public Menu(ResponseGetMenuListItem menu) : this()
		{
			Numer = menu.number;
			Nazwa = menu.name;
		}

		/// <summary>
		/// Always builds the request symbol with "L", whatever prefix Symbol uses. D2 pads to at
		/// least two digits, so 5 gives "L05" and 123 gives "L123". The number is cast to ushort,
		/// and the valid range of 1 to 999 fits.
		/// </summary>
		public RequestSetMenuListItem ToEcrItem()
		{
			return new RequestSetMenuListItem()
			{
				symbol = string.Format("L{0:D2}", Numer),
				number = (ushort)Numer,
				name = Nazwa,
			};
		}

		[XmlIgnore]
		public Menu Edycja { get; set; }

		private static void NumerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Menu).UpdateSymbol();
		}

		public int Numer { get => (int)GetValue(NumerProperty); set => SetValue(NumerProperty, value); }
		[XmlIgnore]
		public string Symbol { get => (string)GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
		public string Nazwa { get => (string)GetValue(NazwaProperty); set => SetValue(NazwaProperty, value); }
		[XmlIgnore]
		public ObservableCollection<Towar> PowiazaneTowary { get => (ObservableCollection<Towar>)GetValue(PowiazaneTowaryProperty); set => SetValue(PowiazaneTowaryProperty, value); }

		public void UpdateSymbol()
		{
			// Every linked good re-sorts its menus after the symbol changes.
			Symbol = string.Format("{0}{1:D2}", Type.TypListy ? "E" : "L", Numer);
			foreach (var towar in PowiazaneTowary)
				towar.SortujMenu();
		}

		/// <summary>
		/// Shares the original's PowiazaneTowary instance, so links changed through the copy also
		/// change the original.
		/// </summary>
		public Menu Kopia()
		{
			return new Menu
			{
				Edycja = this,
				Numer = Numer,
				Symbol = Symbol,
				Nazwa = Nazwa,
				PowiazaneTowary = PowiazaneTowary
			};
		}

		public bool SprawdzNumer(List<string> bledy)
		{
			int i = bledy.Count;
			// Accepts 1 to 999, the same range the dialog offers.
			if (this.Numer < 1 || this.Numer > 999)
				bledy.Add("Nieprawidłowy numer menu");
			return bledy.Count == i;
		}

		public bool SprawdzNazwe(List<string> bledy)
		{
			int i = bledy.Count;
			switch (this.Nazwa?.Length ?? 0)
			{
				case 0: bledy.Add("Zbyt krótka nazwa menu"); break;
				case var n when n > 31: bledy.Add("Zbyt długa nazwa menu"); break;
			}
			if (!BazaTowarowa.SprawdzTekst(this.Nazwa))
				bledy.Add("Nazwa menu zawiera niedozwolone znaki");
			return bledy.Count == i;
		}

		public bool Sprawdz(List<string> bledy)
		{
			int i = bledy.Count;
			SprawdzNumer(bledy);
			SprawdzNazwe(bledy);
			return bledy.Count == i;
		}

		/// <summary>
		/// Rejects only a duplicate link. This check puts no limit on how many menus a good belongs
		/// to.
		/// </summary>
		public bool SprawdzPowiazanie(Towar towar, List<string> bledy)
		{
			int i = bledy.Count;
			if (PowiazaneTowary.Contains(towar))
				bledy.Add("Wybrany towar " + towar.Nazwa + " jest już powiązny z menu " + Nazwa + " (" + Symbol + ")");
			return bledy.Count == i;
		}

		/// <summary>
		/// Does nothing on a menu without Edycja. UpdateSymbol is called explicitly because an
		/// unchanged number fires no change callback.
		/// </summary>
		public void Zapisz()
		{
			if (Edycja == null)
				return;
			Edycja.Numer = Numer;
			Edycja.Nazwa = Nazwa;
			Edycja.UpdateSymbol();
		}

		/// <summary>
		/// Updates both sides of the link; UsunPowiazanie removes both sides.
		/// </summary>
		public void DodajPowiazanie(Towar towar)
		{
			towar.DaneMenu.Add(this);
			PowiazaneTowary.Add(towar);
		}

		public void UsunPowiazanie(Towar towar)
		{
			towar.DaneMenu.Remove(this);
			PowiazaneTowary.Remove(towar);
		}

		public void SortujTowary()
		{
			PowiazaneTowary.Sort((p, q) => p.Numer.CompareTo(q.Numer));
		}

		public void BeforeSerialization()
		{
		}

		public void AfterSerialization()
		{
		}

		/// <summary>
		/// Rebuilds the symbol after loading, which also covers a stored number equal to the
		/// default 1.
		/// </summary>
		public void AfterDeserialization()
		{
			UpdateSymbol();
		}
	}
}

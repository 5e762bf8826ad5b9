/*
 * Numbered category whose symbol is a prefix plus a two-digit number. The prefix is "K" when
 * Type.TypKategorii is set and "C" otherwise, and the symbol is recomputed whenever Numer changes.
 * The category can be built from a device reply, turned into a request item, copied for editing
 * and written back with Zapisz. It can also be validated and have its groups sorted by number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;

namespace ObveNor
{
	public class Kategoria : DependencyObject, ISerializable
	{
		public static readonly DependencyProperty NumerProperty = DependencyProperty.Register("Numer", typeof(int), typeof(Kategoria), new PropertyMetadata(1, NumerPropertyChanged));
		public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(string), typeof(Kategoria));
		public static readonly DependencyProperty NazwaProperty = DependencyProperty.Register("Nazwa", typeof(string), typeof(Kategoria));
		public static readonly DependencyProperty UkrytaProperty = DependencyProperty.Register("Ukryta", typeof(bool), typeof(Kategoria));
		public static readonly DependencyProperty GrupyProperty = DependencyProperty.Register("Grupy", typeof(ObservableCollection<Grupa>), typeof(Kategoria), new PropertyMetadata());

		/// <summary>
		/// Numer starts at its default, which fires no change, so the symbol is set here.
		/// </summary>
		public Kategoria()
		{
			Grupy = new ObservableCollection<Grupa>();
			UpdateSymbol();
		}

		public Kategoria(ResponseGetCategoriesItem kategoria) : this()
		{
			Numer = kategoria.number;
			Nazwa = kategoria.name;
		}

		/// <summary>
		/// active is the inverse of Ukryta, so a hidden category is sent as inactive.
		/// </summary>
		public RequestSetCategoriesItem ToEcrItem()
		{
			return new RequestSetCategoriesItem()
			{
				symbol = Symbol,
				number = Numer,
				name = Nazwa,
				active = !Ukryta,
			};
		}

		[XmlIgnore]
		public BazaTowarowa Baza { get; set; }

		[XmlIgnore]
		public Kategoria Edycja { get; set; }

		private static void NumerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Kategoria).UpdateSymbol();
		}

		public int Numer { get => (int)GetValue(NumerProperty); set => SetValue(NumerProperty, value); }
		[XmlIgnore]
		public string Symbol { get => (string)GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
		public string Nazwa { get => (string)GetValue(NazwaProperty); set => SetValue(NazwaProperty, value); }
		public bool Ukryta { get => (bool)GetValue(UkrytaProperty); set => SetValue(UkrytaProperty, value); }
		[XmlIgnore]
		public ObservableCollection<Grupa> Grupy { get => (ObservableCollection<Grupa>)GetValue(GrupyProperty); set => SetValue(GrupyProperty, value); }

		public void UpdateSymbol()
		{
			// For example, number 7 gives "K07" or "C07". Every group in Grupy then rebuilds its
			// own symbol.
			Symbol = string.Format("{0}{1:D2}", Type.TypKategorii ? "K" : "C", Numer);
			foreach (var grupa in Grupy)
				grupa.UpdateSymbol();
		}

		/// <summary>
		/// The copy gets its own empty Grupy; groups are neither copied nor shared.
		/// </summary>
		public Kategoria Kopia(BazaTowarowa baza)
		{
			return new Kategoria
			{
				Baza = baza,
				Edycja = this,
				Numer = Numer,
				Symbol = Symbol,
				Nazwa = Nazwa,
				Ukryta = Ukryta
			};
		}

		public Kategoria Kopia()
		{
			return Kopia(Baza);
		}

		/// <summary>
		/// Accepts 1 to 99, which fits the two-digit part of the symbol.
		/// </summary>
		public bool SprawdzNumer(List<string> bledy)
		{
			int i = bledy.Count;
			if (this.Numer < 1 || this.Numer > 99)
				bledy.Add("Nieprawidłowy numer kategorii");
			return bledy.Count == i;
		}

		public bool SprawdzNazwe(List<string> bledy)
		{
			int i = bledy.Count;
			// A null name counts as length 0, and names of 1 to 31 characters pass the length
			// check.
			switch (this.Nazwa?.Length ?? 0)
			{
				case 0: bledy.Add("Zbyt krótka nazwa kategorii"); break;
				case var n when n > 31: bledy.Add("Zbyt długa nazwa kategorii"); break;
			}
			if (!BazaTowarowa.SprawdzTekst(this.Nazwa))
				bledy.Add("Nazwa kategorii zawiera niedozwolone znaki");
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
		/// Copies the number, name and hidden flag to the original. UpdateSymbol is called
		/// explicitly because an unchanged number fires no change callback.
		/// </summary>
		public void Zapisz()
		{
			if (Edycja == null)
				return;
			Edycja.Numer = Numer;
			Edycja.Nazwa = Nazwa;
			Edycja.Ukryta = Ukryta;
			Edycja.UpdateSymbol();
		}

		public void Sortuj()
		{
			Grupy.Sort((p, q) => p.Numer.CompareTo(q.Numer));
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

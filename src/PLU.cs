/*
 * Price look-up entry with a number, name, tax type and two "only" flags. Its symbol is "P" plus
 * the number padded to four digits. A callback on Numer refreshes the symbol, and a callback on
 * Typ sets TylkoTowar from the type's code. ToEcrItem builds the device request item. Editing
 * follows the same copy-and-Zapisz pattern through Edycja, and Sprawdz collects validation
 * messages.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace ObveNor
{
	public class PLU : DependencyObject, ISerializable
	{
		public static readonly DependencyProperty NumerProperty = DependencyProperty.Register("Numer", typeof(int), typeof(PLU), new PropertyMetadata(1, NumerPropertyChanged));
		public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(string), typeof(PLU));
		public static readonly DependencyProperty NazwaProperty = DependencyProperty.Register("Nazwa", typeof(string), typeof(PLU));
		/// <summary>
		/// The default is null, so the first assignment always fires TypPropertyChanged with an
		/// OldValue of null.
		/// </summary>
		public static readonly DependencyProperty TypProperty = DependencyProperty.Register("Typ", typeof(Typ), typeof(PLU), new PropertyMetadata(null, TypPropertyChanged));
		public static readonly DependencyProperty TylkoTowarProperty = DependencyProperty.Register("TylkoTowar", typeof(bool), typeof(PLU));
		public static readonly DependencyProperty TylkoOpakowanieProperty = DependencyProperty.Register("TylkoOpakowanie", typeof(bool), typeof(PLU));

		/// <summary>
		/// Numer starts at its default, which fires no change, so the symbol is set here.
		/// </summary>
		public PLU()
		{
			UpdateSymbol();
		}

		/// <summary>
		/// Only the number is taken from the reply; name and type stay unset.
		/// </summary>
		public PLU(ResponseGetPluListItem plu) : this()
		{
			Numer = (int)plu.number;
		}

		/// <summary>
		/// Typ must be set, because its Kod becomes taxLevel. The two flags are sent as 1 or 0.
		/// </summary>
		public RequestSetPluListItem ToEcrItem()
		{
			return new RequestSetPluListItem()
			{
				symbol = Symbol,
				number = (ushort)Numer,
				name = Nazwa,
				taxLevel = Typ.Kod,
				onlyGood = TylkoTowar ? 1 : 0,
				onlyPackage = TylkoOpakowanie ? 1 : 0,
			};
		}

		[XmlIgnore]
		public PLU Edycja { get; set; }

		private static void NumerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as PLU).UpdateSymbol();
		}

		/// <summary>
		/// On the first assignment, or when the code changes, TylkoTowar becomes true for any code
		/// except '#'. Assigning another Typ with the same Kod keeps the current TylkoTowar value.
		/// </summary>
		private static void TypPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((e.OldValue == null) || ((Typ)e.OldValue).Kod != ((Typ)e.NewValue).Kod)
				d.SetValue(TylkoTowarProperty, ((Typ)e.NewValue).Kod != '#');
		}

		public int Numer { get => (int)GetValue(NumerProperty); set => SetValue(NumerProperty, value); }
		[XmlIgnore]
		public string Symbol { get => (string)GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
		public string Nazwa { get => (string)GetValue(NazwaProperty); set => SetValue(NazwaProperty, value); }
		public Typ Typ { get => (Typ)GetValue(TypProperty); set => SetValue(TypProperty, value); }
		public bool TylkoTowar { get => (bool)GetValue(TylkoTowarProperty); set => SetValue(TylkoTowarProperty, value); }
		public bool TylkoOpakowanie { get => (bool)GetValue(TylkoOpakowanieProperty); set => SetValue(TylkoOpakowanieProperty, value); }

		public void UpdateSymbol()
		{
			// For example, 42 gives "P0042". Numbers above 9999 would get more digits.
			Symbol = string.Format("P{0:D4}", Numer);
		}

		/// <summary>
		/// Typ is assigned before TylkoTowar, so the flag set by the Typ callback is then replaced
		/// by the original's value.
		/// </summary>
		public PLU Kopia()
		{
			return new PLU
			{
				Edycja = this,
				Numer = Numer,
				Symbol = Symbol,
				Nazwa = Nazwa,
				Typ = Typ,
				TylkoTowar = TylkoTowar,
				TylkoOpakowanie = TylkoOpakowanie
			};
		}

		public bool SprawdzNumer(List<string> bledy)
		{
			int i = bledy.Count;
			// Accepts 1 to 9999, which fits the four-digit symbol.
			if (this.Numer < 1 || this.Numer > 9999)
				bledy.Add("Nieprawidłowy numer PLU");
			return bledy.Count == i;
		}

		public bool SprawdzNazwe(List<string> bledy)
		{
			int i = bledy.Count;
			switch (this.Nazwa?.Length ?? 0)
			{
				case 0: bledy.Add("Zbyt krótka nazwa towaru"); break;
				// PLU names may have up to 36 characters; a null name counts as 0.
				case var n when n > 36: bledy.Add("Zbyt długa nazwa towaru"); break;
			}
			if (!BazaTowarowa.SprawdzTekst(this.Nazwa))
				bledy.Add("Nazwa towaru zawiera niedozwolone znaki");
			return bledy.Count == i;
		}

		public bool SprawdzTyp(List<string> bledy)
		{
			int i = bledy.Count;
			// ToEcrItem reads Typ.Kod, so a missing type is reported here.
			if (this.Typ == null)
				bledy.Add("Niepoprawny typ");
			return bledy.Count == i;
		}

		public bool Sprawdz(List<string> bledy)
		{
			int i = bledy.Count;
			SprawdzNumer(bledy);
			SprawdzNazwe(bledy);
			SprawdzTyp(bledy);
			return bledy.Count == i;
		}

		public void Zapisz()
		{
			if (Edycja == null)
				return;
			// Typ is written before the flags for the same reason as in Kopia. Its callback may
			// change TylkoTowar, and the next assignment restores the edited value.
			Edycja.Numer = Numer;
			Edycja.Nazwa = Nazwa;
			Edycja.Typ = Typ;
			Edycja.TylkoTowar = TylkoTowar;
			Edycja.TylkoOpakowanie = TylkoOpakowanie;
			Edycja.UpdateSymbol();
		}

		public void BeforeSerialization()
		{
		}

		public void AfterSerialization()
		{
		}

		public void AfterDeserialization()
		{
			UpdateSymbol();
		}
	}
}

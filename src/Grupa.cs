/*
 * Models a group inside a category as a bindable object. It can be converted to a device request
 * item, copied for editing, validated and linked to goods. Editing works on a copy made by Kopia,
 * whose Edycja points at the original; Zapisz writes the number and name back and recomputes the
 * symbol. Links to goods are kept on both sides, in PowiazaneTowary here and in DaneGrup on each
 * good.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;

namespace ObveNor
{
	/// <summary>
	/// Group inside a category. Its symbol is the category symbol followed by a two-digit number,
	/// for example A and 7 give A07.
	/// </summary>
	public class Grupa : DependencyObject, ISerializable
	{
		/// <summary>
		/// The default number is 1. Each change of Numer calls UpdateSymbol, so Symbol follows the
		/// number.
		/// </summary>
		public static readonly DependencyProperty NumerProperty = DependencyProperty.Register("Numer", typeof(int), typeof(Grupa), new PropertyMetadata(1, NumerPropertyChanged));
		public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(string), typeof(Grupa));
		public static readonly DependencyProperty NazwaProperty = DependencyProperty.Register("Nazwa", typeof(string), typeof(Grupa));
		public static readonly DependencyProperty PowiazaneTowaryProperty = DependencyProperty.Register("PowiazaneTowary", typeof(ObservableCollection<Towar>), typeof(Grupa), new PropertyMetadata());

		public Grupa()
		{
			PowiazaneTowary = new ObservableCollection<Towar>();
		}

		public Grupa(ResponseGetGroupsItem grupa) : this()
		{
			Numer = grupa.number;
			Nazwa = grupa.name;
		}

		/// <summary>
		/// Sends the category symbol together with the group number, and active is always true.
		/// Kategoria must be set, since its Symbol is read.
		/// </summary>
		public RequestSetGroupsItem ToEcrItem()
		{
			return new RequestSetGroupsItem()
			{
				symbol = Kategoria.Symbol,
				number = Numer,
				name = Nazwa,
				active = true,
			};
		}

		[XmlIgnore]
		public Kategoria Kategoria { get; set; }

		/// <summary>
		/// Set only on copies made by Kopia, where it points at the group being edited. It is null
		/// on originals and on groups built directly.
		/// </summary>
		[XmlIgnore]
		public Grupa Edycja { get; set; }

		private static void NumerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Grupa).UpdateSymbol();
		}

		public int Numer { get => (int)GetValue(NumerProperty); set => SetValue(NumerProperty, value); }
		[XmlIgnore]
		public string Symbol { get => (string)GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
		public string Nazwa { get => (string)GetValue(NazwaProperty); set => SetValue(NazwaProperty, value); }
		[XmlIgnore]
		public ObservableCollection<Towar> PowiazaneTowary { get => (ObservableCollection<Towar>)GetValue(PowiazaneTowaryProperty); set => SetValue(PowiazaneTowaryProperty, value); }

		/// <summary>
		/// With category symbol "B" and number 5 the symbol is "B05"; with no category it is just
		/// "05". Every linked good then re-sorts its groups.
		/// </summary>
		public void UpdateSymbol()
		{
			Symbol = string.Format("{0}{1:D2}", Kategoria?.Symbol, Numer);
			foreach (var towar in PowiazaneTowary)
				towar.SortujGrupy();
		}

		/// <summary>
		/// Shares the original's PowiazaneTowary instance, so links changed through the copy also
		/// change the original. Numer is assigned before PowiazaneTowary, so a symbol update
		/// triggered by Numer walks the copy's fresh empty collection.
		/// </summary>
		public Grupa Kopia(Kategoria kat)
		{
			return new Grupa
			{
				Kategoria = kat,
				Edycja = this,
				Numer = Numer,
				Symbol = Symbol,
				Nazwa = Nazwa,
				PowiazaneTowary = PowiazaneTowary,
			};
		}

		public Grupa Kopia()
		{
			return Kopia(Kategoria);
		}

		/// <summary>
		/// Accepts 1 to 99, the range that fits the two-digit part of the symbol. Like the other
		/// checks, it appends messages to bledy and returns true only if this call added none.
		/// </summary>
		public bool SprawdzNumer(List<string> bledy)
		{
			int i = bledy.Count;
			if (this.Numer < 1 || this.Numer > 99)
				bledy.Add("Nieprawidłowy numer grupy");
			return bledy.Count == i;
		}

		public bool SprawdzNazwe(List<string> bledy)
		{
			int i = bledy.Count;
			// A null name counts as length 0. Names of 1 to 31 characters pass the length check.
			switch (this.Nazwa?.Length ?? 0)
			{
				case 0: bledy.Add("Zbyt krótka nazwa grupy"); break;
				case var n when n > 31: bledy.Add("Zbyt długa nazwa grupy"); break;
			}
			if (!BazaTowarowa.SprawdzTekst(this.Nazwa))
				bledy.Add("Nazwa grupy zawiera niedozwolone znaki");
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
		/// Rejects a good that is already in this group. It also rejects a good linked to any group
		/// whose category has this category's symbol, which keeps a good to one group per category.
		/// </summary>
		public bool SprawdzPowiazanie(Towar towar, List<string> bledy)
		{
			int i = bledy.Count;
			if (PowiazaneTowary.Contains(towar))
				bledy.Add("Wybrany towar " + towar.Nazwa + " jest już powiązny z grupą " + Nazwa + " (" + Symbol + ")");
			else
				foreach (var p in towar.DaneGrup)
					if (Kategoria.Symbol == p.Kategoria.Symbol)
						bledy.Add("Towar " + towar.Nazwa + " jest już powiązany z inną grupą w kategorii " + Kategoria.Nazwa + " (" + Kategoria.Symbol + ")");
			return bledy.Count == i;
		}

		/// <summary>
		/// Does nothing on a group without Edycja. UpdateSymbol is called explicitly because
		/// assigning an unchanged number fires no change callback.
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
			towar.DaneGrup.Add(this);
			PowiazaneTowary.Add(towar);
		}

		public void UsunPowiazanie(Towar towar)
		{
			towar.DaneGrup.Remove(this);
			PowiazaneTowary.Remove(towar);
		}

		public void SortujTowary()
		{
			PowiazaneTowary.Sort((p, q) => p.Numer.CompareTo(q.Numer));
		}

		/// <summary>
		/// These are the ISerializable hooks. JsonHelper calls them on the root object, and
		/// Kategoria forwards them to its groups.
		/// </summary>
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

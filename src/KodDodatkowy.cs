/*
 * Holds one additional barcode of a product: the barcode, a quantity and a price. It is built from
 * a register read reply and turned back into a register write request. Editing works on a copy
 * from Kopia, which remembers the original in Edycja, and Zapisz later copies the three values
 * back into that original. The Sprawdz methods append error messages to a shared list and return
 * true only when they added none, so a caller can gather every problem in one pass.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;

namespace ObveNor
{
    public class KodDodatkowy : DependencyObject, ISerializable
    {
        public KodDodatkowy() { }
        public KodDodatkowy(ResponseGetPLUCode kod) : this()
        {
            KodKreskowy = kod.barcode;
            Ilosc = kod.quantity;
            Cena = kod.price;
        }

        public RequestSetPLUCode ToEcrItem()
        {
            return new RequestSetPLUCode()
            {
                barcode = KodKreskowy,
                quantity = Ilosc,
                price = Cena
            };
        }

        /// <summary>
        /// Both references are skipped by XML serialization, so they are null after loading unless
        /// other code sets them.
        /// </summary>
        [XmlIgnore] public Towar Towar { get; set; }
        [XmlIgnore] public KodDodatkowy Edycja { get; set; }

        public static readonly DependencyProperty KodKreskowyProperty = DependencyProperty.Register("KodKreskowy", typeof(string), typeof(KodDodatkowy), new PropertyMetadata());
        public string KodKreskowy { get { return (string)GetValue(KodKreskowyProperty); } set { SetValue(KodKreskowyProperty, value); } }
        public static readonly DependencyProperty IloscProperty = DependencyProperty.Register("Ilosc", typeof(int), typeof(KodDodatkowy), new PropertyMetadata());
        public int Ilosc { get { return (int)GetValue(IloscProperty); } set { SetValue(IloscProperty, value); } }
        public static readonly DependencyProperty CenaProperty = DependencyProperty.Register("Cena", typeof(int), typeof(KodDodatkowy), new PropertyMetadata());
        public int Cena { get { return (int)GetValue(CenaProperty); } set { SetValue(CenaProperty, value); } }

        public KodDodatkowy Kopia(Towar towar)
        {
            return new KodDodatkowy()
            {
                Towar = towar,
                Edycja = this,
                KodKreskowy = KodKreskowy,
                Ilosc = Ilosc,
                Cena = Cena
            };
        }
        public KodDodatkowy Kopia()
        {
            return Kopia(Towar);
        }

        public bool SprawdzKodKreskowy(List<string> bledy)
        {
            var liczba = bledy.Count;
            // A null barcode counts as length 0 and fails the first check.
            var dlugosc = KodKreskowy?.Length ?? 0;
            if (dlugosc < 1) bledy.Add("Zbyt mała liczba znaków kodu kreskowego");
            if (dlugosc > 13) bledy.Add("Zbyt duża liczba znaków kodu kreskowego");
            if (!BazaTowarowa.SprawdzCyfry(KodKreskowy)) bledy.Add("Kod kreskowy zawiera niedozwolone znaki");
            return bledy.Count == liczba;
        }

        public bool SprawdzIlosc(List<string> bledy)
        {
            var liczba = bledy.Count;
            // Ilosc must be a multiple of 1000 from 1000 to 999999000. For example, 2500 fails
            // only the third check, and 0 fails only the first.
            if (Ilosc < 1000) bledy.Add("Zbyt mała ilość dla kodu dodatkowego");
            if (Ilosc > 999999000) bledy.Add("Zbyt duża ilość dla kodu dodatkowego");
            if (Ilosc % 1000 != 0) bledy.Add("Nieprawidłowa ilość dla kodu kreskowego");
            return bledy.Count == liczba;
        }

        public bool SprawdzCene(List<string> bledy)
        {
            var liczba = bledy.Count;
            // Towar must be set here. The lowest allowed price is 1 for a product of type
            // Opakowanie and 0 for any other type.
            var min = Towar.Typ == TypTowaru.Opakowanie ? 1 : 0;
            if (Cena < min) bledy.Add("Zbyt niska cena dla kodu dodatkowego");
            if (Cena > 999999999) bledy.Add("Zbyt wysoka cena dla kodu dodatkowego");
            return bledy.Count == liczba;
        }

        /// <summary>
        /// All three checks run even after one fails, so every message reaches the list.
        /// </summary>
        public bool Sprawdz(List<string> bledy)
        {
            var liczba = bledy.Count;
            SprawdzKodKreskowy(bledy);
            SprawdzIlosc(bledy);
            SprawdzCene(bledy);
            return bledy.Count == liczba;
        }

        public void Zapisz()
        {
            // An object not made by Kopia has no original to update, so saving does nothing.
            if (Edycja == null) return;

            Edycja.KodKreskowy = KodKreskowy;
            Edycja.Ilosc = Ilosc;
            Edycja.Cena = Cena;
        }

        public void BeforeSerialization()
        {
        }
        public void AfterSerialization()
        {
        }
        public void AfterDeserialization()
        {
        }
    }
}

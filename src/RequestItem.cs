using System.Collections.Generic;

namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu wyświetlenia towaru na wyświetlaczu kasy.
    /// </summary>
    public class RequestItem
    {
        /// <summary>
        /// Identyfikator sesji komunikacji.
        /// </summary>
        public string session { get; set; } = null;

        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "item";

        /// <summary>
        /// Dane towaru.
        /// </summary>
        public RequestItemData data { get; set; } = new RequestItemData();
    }


    /// <summary>
    /// Klasa informacji o towarze w potrzebnej kasie.
    /// </summary>
    public class RequestItemData
    {
        /// <summary>
        /// Opcjonalna Informacja o towarze wystawionym na paragonie.
        /// </summary>
        public RequestItemTowar towar { get; set; } = new RequestItemTowar();
    }

    /// <summary>
    /// Klasa informacji o towarze w potrzebnej kasie.
    /// </summary>
    public class RequestItemTowar
    {
        /// <summary>
        /// Opcjonalna Wartość brutto towaru lub usługi.
        /// </summary>
        public int? brutto { get; set; } = null;

        /// <summary>
        /// Opcjonalna Cena towaru.
        /// </summary>
        public int? cena { get; set; } = null;

        /// <summary>
        /// Opcjonalna 
        /// Stawka podatku oznaczona literą: A, B, C, D, E, F, G.
        /// </summary>
        public string idStPTU { get; set; } = null;

        /// <summary>
        /// Opcjonalna Ilość towaru.
        /// </summary>
        public string ilosc { get; set; } = null;

        /// <summary>
        /// Opcjonalna Jednostka miary.
        /// </summary>
        public string jm { get; set; } = null;

        /// <summary>
        /// Opcjonalna Nazwa towaru.
        /// </summary>
        public string nazwa { get; set; } = null;

        /// <summary>
        /// Opcjonalna 
        /// Numer PLU towaru (Nazwa towaru).
        /// </summary>
        public int? plu { get; set; } = null;

        /// <summary>
        /// Opcjonalna 
        /// Kod kreskowy towaru.
        /// Kod kreskowy służy do identyfikacji (odczytu danych towaru, w tym PLU) towaru za pomocą kas fiskalnych posiadających opcję jego odczytu z pliku.
        /// </summary>
        public string kod { get; set; } = null;

        /// <summary>
        /// Opcjonalna 
        /// true (1) - operacja, false (0) - towar.
        /// </summary>
        public bool oper { get; set; } = false;

        /// <summary>
        /// Opcjonalna 
        /// Wartość i procent wysokości rabatu - czy marży.
        /// </summary>
        public RequestItemRabat rabat { get; set; } = null;

        /// <summary>
        /// Opcjonalna 0 lub 1. Anulowanie pozycji paragonu NF. 1 wycofuje towar z paragonu.
        /// Możliwe są działania na ostatniej pozycji towarowej, rabacie marży na danej pozycji towarowej lub usłudze powiązanej z PLU - we właściwej kolejności.
        /// </summary>
        public int? storno { get; set; } = null;

        /// <summary>
        /// Opcjonalna Nazwy zwolnionej na podstawie przepisów o podatku od towarów i usług.
        /// Wykazanie kwoty podatku należnego jest obowiązkowe z zastrzeżeniem pktu 2).
        /// </summary>
        public List<RequestItemOpis> opis { get; set; } = null;

        /// <summary>
        /// Opcjonalna Atrybut z numerem pozycji towarowej (0,1,2,3,4,5,6 i kolejne) do rabatu pozycji.
        /// </summary>
        public int poz { get; set; } = -1;
    }

    /// <summary>
    /// Klasa opisu towaru.
    /// </summary>
    public class RequestItemOpis
    {
        /// <summary>
        /// Opcjonalna Dodatkowe informacje o towarze.
        /// </summary>
        public string tekst { get; set; } = null;

        /// <summary>
        /// Opcjonalna Kod kreskowy wyświetlany jako obrazek.
        /// </summary>
        public string kodKreskowy { get; set; } = null;

        /// <summary>
        /// Opcjonalna Kod graficzny np. QR.
        /// </summary>
        public string kodGraficzny { get; set; } = null;
    }

    /// <summary>
    /// Klasa rabatu.
    /// </summary>
    public class RequestItemRabat
    {
        /// <summary>
        /// Opcjonalna Nazwa specyfikacji rabatu np. przetwarzany np. UPUST, RABAT.
        /// </summary>
        public string nazwa { get; set; } = null;

        /// <summary>
        /// Opcjonalna Opis rabatu na paragonie.
        /// </summary>
        public string opis { get; set; } = null;

        /// <summary>
        /// Opcjonalne dofinansowanie pozycji towarowej.
        /// </summary>
        public int? wart { get; set; } = null;

        /// <summary>
        /// Opcjonalna Wysokość rabatu w setnych procenta np.: 1000 - 10.00 => 10%.
        /// </summary>
        public int? wys { get; set; } = null;
    }
}

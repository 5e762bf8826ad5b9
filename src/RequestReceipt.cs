using System.Collections.Generic;

namespace ObveNor
{
    /// <summary>
    /// Klasa informacji o żądaniu wydruku paragonu.
    /// </summary>
    public class RequestReceipt
    {
        /// <summary>
        /// Identyfikator sesji komunikacji.
        /// </summary>
        public string session { get; set; } = null;

        /// <summary>
        /// Nazwa polecenia.
        /// </summary>
        public string command { get; set; } = "receipt";

        /// <summary>
        /// Dane paragonu.
        /// </summary>
        public RequestReceiptData data { get; set; } = new RequestReceiptData();
    }


    /// <summary>
    /// Klasa danych paragonu.
    /// </summary>
    public class RequestReceiptData
    {
        /// <summary>
        /// Dane towaru wykorzystywanego w  opakowaniu zwrotnym.
        /// </summary>
        public RequestReceiptOpak opak { get; set; } = null;

        /// <summary>
        /// Dane rozliczenia rabatami, opłatami ...
        /// </summary>
        public RequestReceiptTotal total { get; set; } = null;


        /// <summary>
        /// Dane przeliczenia walutowego.
        /// </summary>
        public List<RequestReceiptPrzelicz> przelicz { get; set; } = null;

        /// <summary>
        /// Dane rozliczenia sprzedaży.
        /// </summary>
        public List<RequestReceiptPlatnosc> platnosc { get; set; } = null;

        /// <summary>
        /// Pozycje towarów na paragonie.
        /// </summary>
        public List<RequestReceiptPozycja> pozycja { get; set; } = new List<RequestReceiptPozycja>();

        /// <summary>
        /// Dane kas typu 2 - podatników innych niż rolnicy.
        /// </summary>
        public List<RequestReceipStawka> stPTU { get; set; } = new List<RequestReceipStawka>();

        /// <summary>
        /// Dane podsumy i informacje o kasie.
        /// </summary>
        public RequestReceiptPodsum podsum { get; set; } = new RequestReceiptPodsum();

        /// <summary>
        /// Numer fabryczny kasy.
        /// </summary>
        public string nrKasy { get; set; } = null;

        /// <summary>
        /// NIP dla faktur VAT.
        /// NIP kontrahenta od którego została nabyta usługa towarzyszaca dostawie towaru (transport, usługa dodatkowa ...)
        /// </summary>
        public string NIP { get; set; } = null;

        /// <summary>
        /// Cashier login. According to the same field in RequestDFRData, it must not contain '*' or
        /// ';'.
        /// </summary>
        public string kasjer { get; set; } = null;

        public string haslo { get; set; } = null;

        /// <summary>
        /// Optional list of client data, which stays null unless it is set.
        /// </summary>
        public List<RequestReceiptClient> client { get; set; } = null;

        /// <summary>
        /// false - nie drukuj, true - drukuj.
        /// </summary>
        public bool wydruk { get; set; } = false;
    }


    /// <summary>
    /// Klasa danych pozycji towarowej paragonu.
    /// </summary>
    public class RequestReceiptPozycja
    {
        /// <summary>
        /// Opcjonalna Informacja o towarze wystawionym na paragonie.
        /// </summary>
        public RequestReceiptTowar towar { get; set; } = null;

        /// <summary>
        /// Dane pozycji  towaru liczonego w opakowaniach zwrotnych np. puszki, butelki.
        /// </summary>
        public RequestReceiptZal zal { get; set; } = null;

        /// <summary>
        /// Dane pozycji rabatu na paragonie. Przetwarzany musi być ostatni towar.
        /// </summary>
        public RequestReceiptRabat rabat { get; set; } = null;
    }


    /// <summary>
    /// Klasa informacji o towarze w potrzebnej kasie.
    /// </summary>
    public class RequestReceiptTowar
    {
        /// <summary>
        /// Opcjonalna Brak w wersji 2-0. Numer wersji dostępny w funkcji getInfo
        /// Atrybut z numerem pozycji towarowej (0,1,2,3,4,5,6 i kolejne) do anulowania rabatu.
        /// </summary>
        public int poz { get; set; } = 0;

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
        /// Opcjonalna 0 lub 1. Anulowanie pozycji paragonu NF. 1 wycofuje towar z paragonu.
        /// Możliwe są działania na ostatniej pozycji towarowej, rabacie marży na danej pozycji towarowej lub usłudze powiązanej z PLU - we właściwej kolejności.
        /// </summary>
        public int? storno { get; set; } = null;

        /// <summary>
        /// Opcjonalna Nazwy zwolnionej na podstawie przepisów o podatku od towarów i usług.
        /// Wykazanie kwoty podatku należnego jest obowiązkowe z zastrzeżeniem pktu 2).
        /// </summary>
        public List<RequestReceiptTowarOpis> opis { get; set; } = null;

        /// <summary>
        /// Opcjonalna 
        /// Wartość i procent wysokości rabatu - czy marży.
        /// </summary>
        public RequestReceiptTowarRabat rabat { get; set; } = null;
    }
}

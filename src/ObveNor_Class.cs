/*
 * Plain data classes with only auto-properties and no logic describe a nested document tree. TJpk
 * wraps a TJpkKasa whose content list holds TContent entries pointing at the record classes, and
 * TKasaParagon and TParagon each wrap a TDokument with one TDaneParagonu. Every TDane class starts
 * with a long JPKID and an int pamiecChr. Receipt lines go through TPozycja, tax lists through
 * TPtuItem, and totals, packaging, currency and payment through TPodsum, TOpak, TTotal,
 * TPrzelicznikWaluty and TFormaPlatnosci. Each class has a public parameterless constructor and
 * public setters, so the imported Newtonsoft.Json can build the tree from JSON and write it back
 * by property name under default settings.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ObveNor
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// klasy
    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////

    public class TAdres
    {
        /// <summary>
        /// All six address parts are plain strings, so any text is kept exactly as received;
        /// nothing here requires, trims or checks any of them.
        /// </summary>
        public string kodPoczt { get; set; }
        public string miejsc { get; set; }
        public string nrDomu { get; set; }
        public string nrLok { get; set; }
        public string poczta { get; set; }
        public string ulica { get; set; }
    }


    public class TAtrybutyHarmonogramu
    {
        /// <summary>
        /// sendFreqEventHub and checkFreqWebApi are non-nullable ints, so a missing JSON key leaves
        /// 0 rather than null, and a reader cannot tell an absent value from a real zero.
        /// </summary>
        public int sendFreqEventHub { get; set; }
        public int checkFreqWebApi { get; set; }
        public string shippmentType { get; set; }
    }


    public class TBruttoVatPtu
    {
        public string idStPTU { get; set; }
        /// <summary>
        /// Amounts are long integers, so a fractional value can only be held already scaled to
        /// whole units.
        /// </summary>
        public long brutto { get; set; }
        public long vat { get; set; }
    }
    public class TContent
    {
        /// <summary>
        /// Each of the six properties is a separate reference that stays null unless set, so a
        /// reader has to test them one by one to see which records an entry carries; nothing here
        /// stops more than one from being set.
        /// </summary>
        public TDaneRaportuFiskalizacji rapFisk { get; set; }
        public TDaneRaportuDobowego rapDob { get; set; }
        public TDaneParagonuAnulowanego paragAnul { get; set; }
        public TDaneWydrukuNiefiskalnego wydrNiefisk { get; set; }
        public TDaneZdarzenia zdarzenie { get; set; }
        public TDaneInfo info { get; set; }
    }

    public class TDaneInfo
    {
        /// <summary>
        /// typObiektu is free text, and nothing here limits which values it may take.
        /// </summary>
        public long JPKID { get; set; }
        public int pamiecChr { get; set; }
        public string typObiektu { get; set; }
    }

    public class TDaneParagonu
    {
        /// <summary>
        /// Unlike TDaneParagonuAnulowanego, nrDok and nrParag here are plain int and there is no
        /// podpis, so a missing number reads as 0 instead of null, and a podpis block in the input
        /// is skipped under Newtonsoft.Json's default handling of unknown keys.
        /// </summary>
        public long JPKID { get; set; }
        public int pamiecChr { get; set; }
        public int? grafika { get; set; }
        public int nrDok { get; set; }
        /// <summary>
        /// pozycja, stPTU, przelicz and platnosc are lists left null until assigned, so code that
        /// appends to them must create each list first.
        /// </summary>
        public List<TPozycja> pozycja { get; set; }
        public List<TPtuItem> stPTU { get; set; }
        public TPodsum podsum { get; set; }
        public TOpak opak { get; set; }
        public TTotal total { get; set; }
        public List<TPrzelicznikWaluty> przelicz { get; set; }
        public List<TFormaPlatnosci> platnosc { get; set; }
        public int nrParag { get; set; }
        public string nrKasy { get; set; }
        public string zakSprzed { get; set; }
        public string NIP { get; set; }
        public string kasjer { get; set; }
    }
    public class TDaneParagonuAnulowanego
    {
        public long JPKID { get; set; }
        public int pamiecChr { get; set; }
        public int? grafika { get; set; }
        /// <summary>
        /// nrDok and nrParag are int? here, so an absent number stays null and is not confused with
        /// 0.
        /// </summary>
        public int? nrDok { get; set; }
        public List<TPozycja> pozycja { get; set; }
        public List<TPtuItem> stPTU { get; set; }
        public TPodsum podsum { get; set; }
        public TOpak opak { get; set; }
        public TTotal total { get; set; }
        public List<TPrzelicznikWaluty> przelicz { get; set; }
        public List<TFormaPlatnosci> platnosc { get; set; }
        public int? nrParag { get; set; }
        public string nrKasy { get; set; }
        public string zakSprzed { get; set; }
        public string NIP { get; set; }
        public string kasjer { get; set; }
        public TPodpis podpis { get; set; }
    }
    public class TDaneRaportuDobowego
    {
        public long JPKID { get; set; }
        public int pamiecChr { get; set; }
        /// <summary>
        /// nrDok and nrRap are the only plain int numbers in this class; the long? and int? fields
        /// after stPTU stay null when a report omits them, so sums over them must handle null.
        /// </summary>
        public int nrDok { get; set; }
        public int nrRap { get; set; }
        public string rozpSprzed { get; set; }
        public string zakSprzed { get; set; }
        public List<TPtuItem> stPTU { get; set; }
        public TTotDobowe sprzedPar { get; set; }
        public long? podatekNal { get; set; }
        public long? sprzedBrutto { get; set; }
        public long? sprzedNO { get; set; }
        public string waluta { get; set; }
        public int? sytAwaryjne { get; set; }
        public int? zdarzProgramL { get; set; }
        public int? zdarzProgramO { get; set; }
        public int? zmBazyTow { get; set; }
        public int? liczbaPar { get; set; }
        public int? liczbaParAnul { get; set; }
        public long? wartParAnul { get; set; }
        public int? dokNiefisk { get; set; }
        public int? biletyNorm { get; set; }
        public int? biletyDopl { get; set; }
        public int? biletyBezDopl { get; set; }
        public string zakRap { get; set; }
        public string nrKasy { get; set; }
        public string kasjer { get; set; }
        public TPodpis podpis { get; set; }
    }

    public class TDaneRaportuFiskalizacji
    {
        public long JPKID { get; set; }
        public int pamiecChr { get; set; }
        public int? nrDok { get; set; }
        public string dataFisk { get; set; }
        public List<TPtuItem> stPTU { get; set; }
        /// <summary>
        /// katKasy is a list of strings rather than one value, so several entries can be recorded,
        /// and it stays null until assigned.
        /// </summary>
        public List<string> katKasy { get; set; }
        public int? licznikParag { get; set; }
        public string model { get; set; }
        public string typWlasn { get; set; }
        public string sposobUzytk { get; set; }
        public string firmwareId { get; set; }
        /// <summary>
        /// dataFisk, sumaZm, firmwareId and the serw fields are all plain strings, so no parsing or
        /// format check happens here.
        /// </summary>
        public string sumaZm { get; set; }
        public string kodUS { get; set; }
        public string serwis { get; set; }
        public string serwID { get; set; }
        public string serwName { get; set; }
        public string waluta { get; set; }
        public string nrKasy { get; set; }
        public string kasjer { get; set; }
        public string zakRap { get; set; }
        public TPodpis podpis { get; set; }
    }

    public class TDaneWydrukuNiefiskalnego
    {
        public long JPKID { get; set; }
        public int pamiecChr { get; set; }
        public int? grafika { get; set; }
        public int nrDok { get; set; }
        /// <summary>
        /// zawart holds the printout content as a list that stays null until assigned; nrDok is a
        /// plain int and reads 0 when missing.
        /// </summary>
        public List<TZawartoscWydruku> zawart { get; set; }
        public string zak { get; set; }
        public string nrKasy { get; set; }
        public string kasjer { get; set; }
        public TPodpis podpis { get; set; }
    }

    public class TDaneZdarzenia
    {
        public long JPKID { get; set; }
        public int pamiecChr { get; set; }
        /// <summary>
        /// dataCzas is kept as a string, so no date parsing or time-zone handling happens here; its
        /// format is whatever the input holds.
        /// </summary>
        public string dataCzas { get; set; }
        public int nrRapDob { get; set; }
        public TTypZdarzenia typ { get; set; }
    }

    public class TDokument
    {
        /// <summary>
        /// Holds a single paragon, while TJpkKasa uses the same TNaglowek and TPodmiot types beside
        /// a list of TContent entries.
        /// </summary>
        public TNaglowek naglowek { get; set; }
        public TPodmiot podmiot1 { get; set; }
        public TDaneParagonu paragon { get; set; }
    }

    public class TFormaPlatnosci
    {
        public bool reszta { get; set; }
        /// <summary>
        /// kursWal is a double while wart and wartWaluty are whole longs, so any conversion between
        /// them goes through floating point and needs rounding to land back in a long.
        /// </summary>
        public double? kursWal { get; set; }
        public string nazwa { get; set; }
        public string waluta { get; set; }
        public string forma { get; set; }
        public long wart { get; set; }
        public long? wartWaluty { get; set; }
    }

    public class TJpk
    {
        /// <summary>
        /// One wrapper property, so the JSON form has a single top-level JPK key around the whole
        /// TJpkKasa.
        /// </summary>
        public TJpkKasa JPK { get; set; }
    }

    public class TJpkKasa
    {
        public TNaglowek naglowek { get; set; }
        public TPodmiot podmiot1 { get; set; }
        /// <summary>
        /// content is null until assigned, so a reader must tell a missing list apart from an empty
        /// one.
        /// </summary>
        public List<TContent> content { get; set; }
    }

    public class TKasaParagon
    {
        /// <summary>
        /// TKasaParagon and TParagon have the same single dokument property, so the same JSON fits
        /// either class.
        /// </summary>
        public TDokument dokument { get; set; }
    }

    public class TNaglowek
    {
        public string wersja { get; set; }
        public string dataJPK { get; set; }
        public string wysylka { get; set; }
    }

    public class TNettoVatPtu
    {
        public string idStPTU { get; set; }
        public long netto { get; set; }
        public long vat { get; set; }
    }

    public class TOpak
    {
        public List<TOpakowanie> daneOpak { get; set; }
        /// <summary>
        /// wart is stored on its own beside daneOpak; nothing here derives it from the cena and
        /// ilosc of the entries, so the two can disagree unless the caller keeps them in step.
        /// </summary>
        public long wart { get; set; }
    }

    public class TOpakowanie
    {
        public long cena { get; set; }
        public int ilosc { get; set; }
        public string nazwa { get; set; }
    }

    public class TParagon
    {
        public TDokument dokument { get; set; }
    }

    public class TParagonRabatNarzut
    {
        public string nazwa { get; set; }
        /// <summary>
        /// oper is bool? here but plain bool in TParagonTowar, where a missing value becomes false.
        /// </summary>
        public bool? oper { get; set; }
        public string opis { get; set; }
        public long wart { get; set; }
        public List<TWart> wartWgPTU { get; set; }
    }

    public class TParagonTowar
    {
        public long brutto { get; set; }
        public long cena { get; set; }
        public string idStPTU { get; set; }
        /// <summary>
        /// ilosc is text while cena and brutto are long, so the quantity keeps its exact written
        /// form, and any arithmetic on it needs the caller to parse it first.
        /// </summary>
        public string ilosc { get; set; }
        public string jm { get; set; }
        public string nazwa { get; set; }
        public bool oper { get; set; }
        public List<TZawartoscWydruku> opis { get; set; }
        public long? oplata { get; set; }
        public TTowarRabatNarzut rabat { get; set; }
        public long? wartUlgi { get; set; }
    }

    public class TParagonZaliczka
    {
        public bool? oper { get; set; }
        public string opis { get; set; }
        /// <summary>
        /// suma is optional while wart is a plain long, so wart reads 0 when absent and suma stays
        /// null.
        /// </summary>
        public long? suma { get; set; }

        public string idStPTU { get; set; }

        public long wart { get; set; }
    }

    public class TPodmiot
    {
        public string NIP { get; set; }
        public string nazwaPod { get; set; }
        public TAdres adresPod { get; set; }
        public string nrUnik { get; set; }
        public string nrFabr { get; set; }
        public string nrEwid { get; set; }
    }

    public class TPodpis
    {
        /// <summary>
        /// The three parts are plain strings; nothing here decodes or checks them.
        /// </summary>
        public string RSA { get; set; }
        public string SHA { get; set; }
        public string JPK { get; set; }
    }

    public class TPodsum
    {
        public long? sumaOpust { get; set; }
        public List<TBruttoVatPtu> sumaNetto { get; set; }
        public long? sumaPod { get; set; }
        public long? sprzedNO { get; set; }
        /// <summary>
        /// sumaBrutto is the only non-nullable amount in TPodsum, so it reads 0 when missing while
        /// sumaOpust, sumaPod and sprzedNO stay null.
        /// </summary>
        public long sumaBrutto { get; set; }
        public string waluta { get; set; }
    }

    public class TPozycja
    {
        /// <summary>
        /// Three separate references, each null unless set, so a reader must check which of towar,
        /// zal and rabat a given line carries.
        /// </summary>
        public TParagonTowar towar { get; set; }
        public TParagonZaliczka zal { get; set; }
        public TParagonRabatNarzut rabat { get; set; }
    }

    public class TPrzelicznikWaluty
    {
        /// <summary>
        /// kurs is a non-nullable double, so a missing rate reads 0.0; multiplying by it without a
        /// check would silently give zero.
        /// </summary>
        public double kurs { get; set; }
        public string waluta { get; set; }
        public long wart { get; set; }
    }

    public class TPtuItem
    {
        public string id { get; set; }
        /// <summary>
        /// wart is typed object so it can take a number or a string; under Newtonsoft.Json an
        /// integer arrives as long, a fraction as double and text as string, so callers must check
        /// the runtime type before using it.
        /// </summary>
        public object wart { get; set; }
    }

    public class TTotal
    {
        public int? bezpl { get; set; }
        /// <summary>
        /// Both totals are nullable, so an absent bezpl or zaplZwrot stays null rather than 0.
        /// </summary>
        public long? zaplZwrot { get; set; }
    }
}

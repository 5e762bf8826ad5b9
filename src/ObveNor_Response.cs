/*
 * Reply shapes for operations: every reply class except ResponseSessionEnd pairs an int code and a
 * string message with a result object of its own type, and ResponseSessionEnd has only code and
 * message. Code is a plain int and reads 0 when missing, while a missing result leaves a null
 * reference that must be checked before use. ResponseGetGroupsItem matches RequestSetGroupsItem,
 * and ResponseGetPLUItem with ResponseGetPLUCode matches RequestSetPLUItem with RequestSetPLUCode,
 * name for name and type for type, so data read back can be copied into a new request.
 * ResponseReadJpkidDoc gathers several record kinds into one flat class that reuses TPodsum,
 * TPodpis, TPozycja and the other T types.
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
    public class ResponseDFRResult
    {
        /// <summary>
        /// jpkid uses long, the same type as JPKID in the record classes, so it can be assigned or
        /// compared to them without a cast.
        /// </summary>
        public long jpkid { get; set; }
        public int counter { get; set; }
    }
    public class ResponseDFR
    {
        public int code { get; set; }
        public string message { get; set; }
        /// <summary>
        /// When the reply lacks result, this stays null, so check it before reading jpkid or
        /// counter.
        /// </summary>
        public ResponseDFRResult result { get; set; }
    }

    public class ResponseGetGroupsResult
    {
        public long counter { get; set; }
        /// <summary>
        /// counter is long while items stays null when absent; nothing here checks that counter
        /// equals items.Count.
        /// </summary>
        public List<ResponseGetGroupsItem> items { get; set; }
    }


    public class ResponseGetGroupsItem
    {
        /// <summary>
        /// Same names and types as RequestSetGroupsItem, so a group read back can be copied one to
        /// one into a setGroups item.
        /// </summary>
        public string symbol { get; set; }
        public int number { get; set; }
        public string name { get; set; }
        public bool active { get; set; }
    }

    public class ResponseGetGroups
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseGetGroupsResult result { get; set; }
    }


    public class ResponseGetPLUResult
    {
        public long counter { get; set; }
        public List<ResponseGetPLUItem> items { get; set; }
    }
    public class ResponseGetPLUItem
    {
        /// <summary>
        /// Same names and types as RequestSetPLUItem, including the nullable fields, so an item
        /// read back can be copied one to one into a setPLU item.
        /// </summary>
        public int number { get; set; }
        public int type { get; set; }
        public string taxRate { get; set; }
        public string name { get; set; }
        public bool? discountable { get; set; }
        public int? price { get; set; }
        public string unitName { get; set; }
        public int? unitExactness { get; set; }
        public string barcode { get; set; }
        public List<ResponseGetPLUCode> barcodes { get; set; }
        public int? package { get; set; }
        public List<string> groups { get; set; }
    }
    public class ResponseGetPLUCode
    {
        public string barcode { get; set; }
        public int quantity { get; set; }
        public int price { get; set; }
    }
    public class ResponseGetPLU
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseGetPLUResult result { get; set; }
    }


    public class ResponseGraphResult
    {
        /// <summary>
        /// Both fields are value types, so a missing isAdded reads false and a missing graphId
        /// reads 0.
        /// </summary>
        public bool isAdded { get; set; }
        public int graphId { get; set; }
    }

    public class ResponseGraph
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseGraphResult result { get; set; }
    }


    public class ResponseInfoResult
    {
        /// <summary>
        /// model, nrEwid, nrFabr and nrUnik share names with TPodmiot and TDaneRaportuFiskalizacji,
        /// so they can be copied there as plain strings.
        /// </summary>
        public string model { get; set; }
        public string nrEwid { get; set; }
        public string nrFabr { get; set; }
        public string nrUnik { get; set; }
        public string firmware { get; set; }
    }

    public class ResponseInfo
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseInfoResult result { get; set; }
    }
    public class ResponseItemResult
    {
        /// <summary>
        /// added is false both when the reply says so and when the key is missing, since a bool
        /// cannot be null.
        /// </summary>
        public bool added { get; set; }
    }
    public class ResponseItem
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseItemResult result { get; set; }
    }

    public class ResponseReadJpkidResult
    {
        public ResponseReadJpkidDoc document { get; set; }
        /// <summary>
        /// type sits beside document as a plain string and is not checked against the fields that
        /// document holds.
        /// </summary>
        public string type { get; set; }
    }
    public class ResponseReadJpkidDoc
    {
        /// <summary>
        /// Holds every property of TDaneParagonuAnulowanego, TDaneWydrukuNiefiskalnego,
        /// TDaneRaportuDobowego, TDaneRaportuFiskalizacji and TDaneZdarzenia in one flat class, so
        /// any of those records can be read into it, and fields a record lacks stay null. JPKID is
        /// the only non-nullable value field, and pamiecChr and nrRapDob are int? here though plain
        /// int in those classes.
        /// </summary>
        public long JPKID { get; set; }
        public int? pamiecChr { get; set; }
        public int? grafika { get; set; }
        public int? nrDok { get; set; }
        public string zakSprzed { get; set; }
        public List<TPtuItem> stPTU { get; set; }
        public string waluta { get; set; }
        public string nrKasy { get; set; }
        public string kasjer { get; set; }
        public string zakRap { get; set; }
        public TPodpis podpis { get; set; }
        /// <summary>
        /// JWS has no matching property in the record classes, so it is dropped if the document is
        /// copied into one of them.
        /// </summary>
        public string JWS { get; set; }
        public List<TPozycja> pozycja { get; set; }
        public TPodsum podsum { get; set; }
        public TOpak opak { get; set; }
        public TTotal total { get; set; }
        public List<TPrzelicznikWaluty> przelicz { get; set; }
        public List<TFormaPlatnosci> platnosc { get; set; }
        public int? nrParag { get; set; }
        public string NIP { get; set; }
        public List<TZawartoscWydruku> zawart { get; set; }
        public string zak { get; set; }
        public int? nrRap { get; set; }
        public string rozpSprzed { get; set; }
        public TTotDobowe sprzedPar { get; set; }
        public long? podatekNal { get; set; }
        public long? sprzedBrutto { get; set; }
        public long? sprzedNO { get; set; }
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
        public string dataFisk { get; set; }
        public List<string> katKasy { get; set; }
        public int? licznikParag { get; set; }
        public string model { get; set; }
        public string typWlasn { get; set; }
        public string sposobUzytk { get; set; }
        public string firmwareId { get; set; }
        public string sumaZm { get; set; }
        public string kodUS { get; set; }
        public string serwis { get; set; }
        public string serwID { get; set; }
        public string serwName { get; set; }
        public string dataCzas { get; set; }
        public int? nrRapDob { get; set; }
        public TTypZdarzenia typ { get; set; }

    }
    public class ResponseReadJpkid
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseReadJpkidResult result { get; set; }
    }

    public class ResponseReceiptResult
    {
        /// <summary>
        /// jpkid is long like JPKID, while pamiecChr is a plain int here and reads 0 when missing.
        /// </summary>
        public long jpkid { get; set; }
        public int pamiecChr { get; set; }
        public string rodzaj { get; set; }
    }
    public class ResponseReceipt
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseReceiptResult result { get; set; }
    }
    public class ResponseSaleResult
    {
        /// <summary>
        /// Both flags are plain bools and read false when missing from the reply.
        /// </summary>
        public bool sale { get; set; }
        public bool linePrint { get; set; }
    }
    public class ResponseSale
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseSaleResult result { get; set; }
    }
    public class ResponseSessionBeginResult
    {
        /// <summary>
        /// session has the same string type as the session values taken by RequestSessionEnd and by
        /// the setGroups, setPLU and taxRates requests.
        /// </summary>
        public string session { get; set; }
    }
    public class ResponseSessionBegin
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseSessionBeginResult result { get; set; }
    }

    public class ResponseSessionEnd
    {
        /// <summary>
        /// There is no result property, so any result object in the reply is skipped under
        /// Newtonsoft.Json's default handling of unknown keys.
        /// </summary>
        public int code { get; set; }
        public string message { get; set; }
    }
    public class ResponseSetGroupsResult
    {
        /// <summary>
        /// counter is a long and reads 0 when result carries no value.
        /// </summary>
        public long counter { get; set; }
    }

    public class ResponseSetGroups
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseSetGroupsResult result { get; set; }
    }

    public class ResponseSetPLUResult
    {
        public long counter { get; set; }
    }

    public class ResponseSetPLU
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseSetPLUResult result { get; set; }
    }

    public class ResponseTaxRatesResult
    {
        /// <summary>
        /// As in the other set replies, counter is a long and reads 0 when missing.
        /// </summary>
        public long counter { get; set; }
    }

    public class ResponseTaxRates
    {
        public int code { get; set; }
        public string message { get; set; }
        public ResponseTaxRatesResult result { get; set; }
    }
}

/*
 * Request-side data classes for receipt operations, holding only auto-properties. Unlike the T
 * classes, every whole-number field here is int or int?, so a value above 2,147,483,647 cannot be
 * expressed, and a value copied from a long field narrows. Nullable fields keep a missing value as
 * null, apart from a real 0.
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
    /// receiptItem

    public class RequestReceiptTowarOpis
    {
        public string tekst { get; set; }
        public string kodKreskowy { get; set; }
        public string kodGraficzny { get; set; }
    }

    public class RequestReceiptTowarRabat
    {
        public string nazwa { get; set; }
        public string opis { get; set; }
        /// <summary>
        /// wart and wys are both optional ints, so either may be left null while the other is set.
        /// </summary>
        public int? wart { get; set; }
        public int? wys { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptDiscount

    public class RequestReceiptZal
    {
        public int poz { get; set; }
        public bool oper { get; set; }
        public string opis { get; set; }
        public string idStPTU { get; set; }
        /// <summary>
        /// elem is a list of ints left null until assigned; poz is a plain int and reads 0 when not
        /// set.
        /// </summary>
        public List<int> elem { get; set; }
        public int? storno { get; set; }
        public int? wart { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptDeduction

    public class RequestReceiptRabat
    {
        public int poz { get; set; }
        public string nazwa { get; set; }
        public bool oper { get; set; }
        public string opis { get; set; }
        public List<int> elem { get; set; }
        public int? storno { get; set; }
        public int? wart { get; set; }
        public int? wys { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptTaxes

    public class RequestReceipStawka
    {
        public string id { get; set; }
        /// <summary>
        /// Same id and wart shape as TPtuItem and RequestTaxRatesItem, so entries can be copied
        /// field by field; wart as object accepts a number or text.
        /// </summary>
        public object wart { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptTotal

    public class RequestReceiptPodsum
    {
        public int? sumaBrutto { get; set; }
        public string waluta { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptPackaging

    public class RequestReceiptOpak
    {
        public int? wart { get; set; }
        /// <summary>
        /// Starts as an empty list so entries can be added straight away without a null check, and
        /// it is written as an empty array rather than null when nothing is added.
        /// </summary>
        public List<RequestReceiptOpakDane> daneOpak { get; set; } = new List<RequestReceiptOpakDane>();
    }
    public class RequestReceiptOpakDane
    {
        public int cena { get; set; }
        public int ilosc { get; set; }
        public string nazwa { get; set; }
        public int? plu { get; set; }
        public string kod { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptCalc

    public class RequestReceiptTotal
    {
        public int? total { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptPayment

    public class RequestReceiptPrzelicz
    {
        /// <summary>
        /// kurs is a non-nullable double, so an unset conversion rate is sent as 0.
        /// </summary>
        public double kurs { get; set; }
        public string waluta { get; set; }
    }

    public class RequestReceiptPlatnosc
    {
        public bool reszta { get; set; }
        public double? kursWal { get; set; }
        public string nazwa { get; set; }
        public string waluta { get; set; }
        public string forma { get; set; }
        /// <summary>
        /// wart is a required int here, while TFormaPlatnosci uses long for its wart, so copying a
        /// response value into a request narrows it.
        /// </summary>
        public int wart { get; set; }
        public int? wartWaluty { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// receiptClient
    public class RequestReceiptClient
    {
        /// <summary>
        /// type is a plain int and defaults to 0 when not set, with value left null.
        /// </summary>
        public int type { get; set; }
        public string value { get; set; }
    }
}

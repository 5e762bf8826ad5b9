/*
 * Command objects for requests. Each class has a command string preset to its own fixed name, and
 * each except RequestSale has a data object created by its property initializer, so a new instance
 * is ready to fill and serialize. Constructors, where present, copy their arguments into data, and
 * RequestSessionBegin passes the password through Sha256().BytesToHex() before storing it. The
 * session string sits in two places: inside data for sessionEnd, but as a top-level property
 * beside command and data for setGroups, setPLU and taxRates.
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
    /// sale
    public class RequestSale
    {
        /// <summary>
        /// Only the command name is sent; this class has no data or session property.
        /// </summary>
        public string command { get; set; } = "sale";
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// sessionBegin
    public class RequestSessionBegin
    {
        public string command { get; set; } = "sessionBegin";

        /// <summary>
        /// Created by its initializer, which runs before any constructor body, so the two-argument
        /// constructor can write into data without chaining to this().
        /// </summary>
        public RequestSessionBeginData data { get; set; } = new RequestSessionBeginData();

        #region constructor

        public RequestSessionBegin() { }
        public RequestSessionBegin(string user, string pass)
        {
            data.user = user;
            // The raw password is not kept: data.pass holds the result of Sha256() followed by
            // BytesToHex(), so changing either helper changes what is sent.
            data.pass = pass.Sha256().BytesToHex();
        }

        #endregion
    }
    public class RequestSessionBeginData
    {
        public string user { get; set; }
        public string pass { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// sessionEnd
    public class RequestSessionEnd
    {
        public string command { get; set; } = "sessionEnd";

        public RequestSessionEndData data { get; set; } = new RequestSessionEndData();

        #region constructor

        public RequestSessionEnd() { }

        /// <summary>
        /// The this() call only runs the empty constructor; data already exists from its
        /// initializer either way.
        /// </summary>
        public RequestSessionEnd(string sess) : this()
        {
            // Here the session goes inside data, unlike setGroups, setPLU and taxRates, where it
            // sits at the top level.
            data.session = sess;
        }

        #endregion
    }

    public class RequestSessionEndData
    {
        public string session { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// setGroups
    public class RequestSetGroups
    {
        public string command { get; set; } = "setGroups";

        public RequestSetGroupsData data { get; set; } = new RequestSetGroupsData();

        #region constructor

        public RequestSetGroups() { }

        public RequestSetGroups(string sess, string mode, List<RequestSetGroupsItem> items)
        {
            // session is set on the request itself, not in data, so it is written next to command.
            session = sess;
            data.mode = mode;
            // items is stored by reference, not copied, so later changes to the caller's list show
            // up when the request is serialized.
            data.items = items;
        }

        #endregion

        public string session { get; set; }
    }

    public class RequestSetGroupsData
    {
        public string mode { get; set; }

        public List<RequestSetGroupsItem> items { get; set; }
    }

    public class RequestSetGroupsItem
    {
        public string symbol { get; set; }
        public int number { get; set; }
        public string name { get; set; }
        public bool active { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// setPLU
    public class RequestSetPLU
    {
        public string command { get; set; } = "setPLU";

        public RequestSetPLUData data { get; set; } = new RequestSetPLUData();

        #region constructor

        public RequestSetPLU() { }

        public RequestSetPLU(string sess, string mode, List<RequestSetPLUItem> items)
        {
            session = sess;
            data.mode = mode;
            // As in RequestSetGroups, items is the caller's own list, not a copy.
            data.items = items;
        }

        #endregion

        public string session { get; set; }
    }

    public class RequestSetPLUData
    {
        public string mode { get; set; }

        public List<RequestSetPLUItem> items { get; set; }
    }

    public class RequestSetPLUItem
    {
        public int number { get; set; }

        public int type { get; set; }

        public string taxRate { get; set; }

        public string name { get; set; }

        /// <summary>
        /// Nullable fields stay null when not set, so under default Newtonsoft.Json settings they
        /// are written as null rather than left out.
        /// </summary>
        public bool? discountable { get; set; }

        public int? price { get; set; }

        public string unitName { get; set; }

        public int? unitExactness { get; set; }

        public string barcode { get; set; }

        /// <summary>
        /// barcode holds one string, while barcodes lists RequestSetPLUCode entries, each with its
        /// own quantity and price.
        /// </summary>
        public List<RequestSetPLUCode> barcodes { get; set; }

        public int? package { get; set; }

        public List<string> groups { get; set; }
    }

    public class RequestSetPLUCode
    {
        public string barcode { get; set; }

        public int quantity { get; set; }

        public int price { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// taxRates
    public class RequestTaxRates
    {
        /// <summary>
        /// There is no constructor, so session stays null until set.
        /// </summary>
        public string session { get; set; }

        public string command { get; set; } = "taxRates";

        public RequestTaxRatesData data { get; set; } = new RequestTaxRatesData();
    }

    public class RequestTaxRatesData
    {
        /// <summary>
        /// Created empty, so rates can be added at once; an unfilled request sends an empty stPTU
        /// list.
        /// </summary>
        public List<RequestTaxRatesItem> stPTU { get; set; } = new List<RequestTaxRatesItem>();
    }

    public class RequestTaxRatesItem
    {
        public string id { get; set; }
        public object wart { get; set; }
    }
}

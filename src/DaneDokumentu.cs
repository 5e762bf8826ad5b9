/*
 * Builds a fixed-width text preview of a record read from a cash register's store and exposes the
 * record's fields as WPF dependency properties. A caller sets the identity (protected-memory
 * number, JPKID, type) through the constructor or Update, then calls Prepare with a number.
 * Prepare loads and deserializes the record once, keeps it in Dane, and passes control to one
 * builder chosen by the record's type code. Each builder sets Typ, NrDok, Data and Info, lays out
 * rows through Print into a StringBuilder, and stores the text in Tresc. Print fits left, centered
 * and right-aligned parts into 42-character rows, while PrepareNazwaPod and PrepareAdres lay out
 * the seller's name and address.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace ObveNor
{
  /// <summary>
  /// Holds one record and its rendered preview. Every public property is backed by a
  /// DependencyProperty, so it can be data-bound and raises WPF change notifications when a builder
  /// assigns it.
  /// </summary>
  public class DaneDokumentu : DependencyObject
  {
    #region DependencyProperty

    /// <summary>
    /// The metadata gives no explicit default, so an unset property reads as its type's default: 0
    /// for the numbers, null for the nullable and reference types.
    /// </summary>
    public static readonly DependencyProperty PamiecChrProperty =
    DependencyProperty.Register("PamiecChr", typeof(int), typeof(DaneDokumentu), new PropertyMetadata());

    public static readonly DependencyProperty JpkidProperty =
      DependencyProperty.Register("Jpkid", typeof(long), typeof(DaneDokumentu), new PropertyMetadata());

    public static readonly DependencyProperty TypProperty =
      DependencyProperty.Register("Typ", typeof(TypDokumentu), typeof(DaneDokumentu), new PropertyMetadata());

    public static readonly DependencyProperty DaneProperty =
      DependencyProperty.Register("Dane", typeof(ResponseReadJpkidResult), typeof(DaneDokumentu), new PropertyMetadata());

    public static readonly DependencyProperty NrDokProperty =
      DependencyProperty.Register("NrDok", typeof(int?), typeof(DaneDokumentu), new PropertyMetadata());

    public static readonly DependencyProperty DataProperty =
      DependencyProperty.Register("Data", typeof(string), typeof(DaneDokumentu), new PropertyMetadata());

    public static readonly DependencyProperty InfoProperty =
      DependencyProperty.Register("Info", typeof(string), typeof(DaneDokumentu), new PropertyMetadata());

    public static readonly DependencyProperty TrescProperty =
      DependencyProperty.Register("Tresc", typeof(string), typeof(DaneDokumentu), new PropertyMetadata());

    #endregion DependencyProperty
    #region Properties

    public int PamiecChr
    {
      get => (int)GetValue(PamiecChrProperty);
      set => SetValue(PamiecChrProperty, value);
    }

    public long Jpkid
    {
      get => (long)GetValue(JpkidProperty);
      set => SetValue(JpkidProperty, value);
    }

    public TypDokumentu Typ
    {
      get => (TypDokumentu)GetValue(TypProperty);
      set => SetValue(TypProperty, value);
    }

    public ResponseReadJpkidResult Dane
    {
      get => (ResponseReadJpkidResult)GetValue(DaneProperty);
      set => SetValue(DaneProperty, value);
    }

    public int? NrDok
    {
      get => (int?)GetValue(NrDokProperty);
      set => SetValue(NrDokProperty, value);
    }

    public string Data
    {
      get => (string)GetValue(DataProperty);
      set => SetValue(DataProperty, value);
    }

    public string Info
    {
      get => (string)GetValue(InfoProperty);
      set => SetValue(InfoProperty, value);
    }

    public string Tresc
    {
      get => (string)GetValue(TrescProperty);
      set => SetValue(TrescProperty, value);
    }

    #endregion Properties

    /// <summary>
    /// Width of a preview row in characters. Print pads and wraps to this value, and PrepareAdres
    /// uses it to decide when to start a new row.
    /// </summary>
    private const int lineWidth = 42;
    /// <summary>
    /// Gap that Print inserts between the left and center parts. Print also needs at least this
    /// many free characters before it will put left and right on one row.
    /// </summary>
    private const string separator = "  ";
    /// <summary>
    /// Printed through Print's center path, so it is indented: (42 + 32) / 2 = 37 gives five
    /// leading spaces.
    /// </summary>
    private const string lineSeparator = "--------------------------------";

    public DaneDokumentu() : base()
    {
    }

    /// <summary>
    /// Passes force as true, so a new instance starts with no loaded record and no preview.
    /// </summary>
    public DaneDokumentu(EcrDocumentInfo info) : this()
    {
      Update(info, true);
    }

    /// <summary>
    /// Only the identity fields are copied from info. When force is true, the loaded record and
    /// every derived value are cleared, so the next Prepare reloads and rebuilds. When force is
    /// false, any existing preview is kept, even if the identity has changed.
    /// </summary>
    public void Update(EcrDocumentInfo info, bool force)
    {
      PamiecChr = info.pamiecChr;
      Jpkid = info.JPKID;
      Typ = info.typ;

      if(force)
      {
        Dane = null;
        NrDok = null;
        Data = null;
        Info = null; 
        Tresc = null;
      }
    }

    /// <summary>
    /// Renders the preview at most once per loaded record. number is passed to GetDocumentFile
    /// together with the identity, and every builder prints it as the last row.
    /// </summary>
    public void Prepare(string number)
    {
      // Dane doubles as the "already prepared" flag. Clear it with Update(info, true) to force a
      // reload.
      if(Dane != null) return;

      string file = Config.Instance.GetDocumentFile(number, PamiecChr, Jpkid);
      // Dane is assigned before the switch, so the early return above applies from now on. If a
      // builder throws, or the type code matches no case, a later call still returns without
      // rebuilding.
      Dane = JsonHelper.Deserialize<ResponseReadJpkidResult>(file);

      // An unknown type code leaves Typ, NrDok, Data, Info and Tresc unchanged.
      switch(Dane.type)
      {
        case "PR": PrepareParagon(number); break;
        case "PA": PrepareParagonAnulowany(number); break;
        case "WN": PrepareWydrukNiefiskalny(number); break;
        case "RD": PrepareRaportDobowy(number); break;
        case "RF": PrepareRaportFiskalizacji(number); break;
        case "ZE": PrepareZdarzenie(number); break; 
      }
    }

    /// <summary>
    /// Unlike the other builders, this one reads the receipt from the payload segment of the signed
    /// JWS in Dane.document, not from the plain document fields. The JWS signature segment supplies
    /// the short code printed near the end.
    /// </summary>
    private void PrepareParagon(string number)
    {
      Typ = TypDokumentu.Paragon;

      string[] jwt = Dane.document.JWS.Split('.');
      // A compact JWS has three dot-separated segments. With any other count, only Typ has been
      // changed and no preview is produced.
      if (jwt.Length != 3) return;
      
      TParagon paragon = JsonHelper.Deserialize<TParagon>(jwt[1].DecB64U());

      TDaneParagonu dane = paragon.dokument.paragon;
      NrDok = dane.nrDok;
      Data = dane.zakSprzed;
      // Amounts are stored in hundredths and divided by 100 for display. For example, 1234 becomes
      // 12.34. The decimal separator follows the current culture.
      Info = string.Format("{0:F2}", dane.total.zaplZwrot / 100.0M);

      string stPTU = "";
      StringBuilder tresc = new StringBuilder();
      var stawkiPTU = new Dictionary<string, decimal>();

      PrepareNazwaPod(tresc, paragon.dokument.podmiot1.nazwaPod);
      PrepareAdres(tresc, paragon.dokument.podmiot1.adresPod);
      Print(tresc, null, "NIP " + paragon.dokument.podmiot1.NIP, null);
      // D5 pads the JPKID with zeros to five digits, so 42 prints as 00042.
      Print(tresc, $"NR JPKID: {dane.JPKID:D5}", null, $"NR DOK: {dane.nrDok}");
      Print(tresc, null, "PODGLĄD DOKUMENTU Z BAZY DANYCH KASY", null);
      Print(tresc, null, "PARAGON FISKALNY", null);

      foreach(TPozycja poz in dane.pozycja)
      {
        if(poz.towar != null)
        {
          // For a storno line the divisor is -100, which flips the sign of the displayed values.
          // The discount factor in the next line flips as well.
          decimal m = poz.towar.oper ? -100 : 100;
          // Adds back the item's own discount to show the value before it. Worked example for a
          // normal line: brutto 900 and rabat.wart -100 give 900 - (-100) = 1000, shown as 10.00.
          // The discount row then shows -1.00 and the final row shows 9.00.
          long brutto = poz.towar.brutto - (poz.towar.rabat?.wart ?? 0) * (poz.towar.oper ? -1 : 1);

          if(poz.towar.oper)
          {
            Print(tresc, null, "STORNO", null);
          }

          // Right column is the amount followed by the tax-rate id, for example 10.00A.
          Print(tresc, poz.towar.nazwa, $"{poz.towar.ilosc}{poz.towar.jm} x {poz.towar.cena / 100.0M:F2}", $"{brutto / m:F2}{poz.towar.idStPTU}");

          if(poz.towar.rabat != null)
          {
            Print(tresc, poz.towar.rabat.nazwa, null, $"{poz.towar.rabat.wart / 100.0M:F2}");
            Print(tresc, null, null, $"{poz.towar.brutto / m:F2}{poz.towar.idStPTU}");
          }
        }
        else if(poz.zal != null)
        {
          Print(tresc, null, "ROZLICZENIE ZALICZKI", null);
          // The advance value is negated, so an advance already paid shows as a deduction.
          Print(tresc, poz.zal.opis, null, $"{-poz.zal.wart / 100.0M:F2}{poz.zal.idStPTU}");
          Print(tresc, "SUMA DO DOPLATY", null, $"{poz.zal.suma / 100.0M:F2}");
        }
        else if(poz.rabat != null)
        {
          bool first = true;

          // An opis of "3" is labelled as a surcharge. Any other value is labelled as a discount.
          Print(tresc, poz.rabat.opis == "3" ? "NARZUT" : "OPUST", null, $"{poz.rabat.wart / 100.0M:F2}");
          foreach(TWart wart in poz.rabat.wartWgPTU)
          {
            // The discount's name appears only on the first per-rate row. Later rows leave left
            // empty, so Print puts the PTU text on a row of its own.
            Print(tresc, first? poz.rabat.nazwa : null, null, $"PTU {wart.idStPTU} {wart.wartStPTU / 100.0M:F2}");
            first = false;
          }
        }
      }

      Print(tresc, null, lineSeparator, null);

      if(dane.podsum.sumaOpust != null)
        Print(tresc, "SUMA OPUST/NARZUT", null, $"{dane.podsum.sumaOpust / 100.0M:F2}");

      // stPTU collects, one character per rate, the ids whose value is a string; these rates have
      // no percentage. stawkiPTU maps every other id to its rate in hundredths of a percent. The
      // lookups further on use IndexOf, so each id is expected to be a single character.
      foreach (TPtuItem ptu in dane.stPTU)
      {
        if(ptu.wart is string)
          stPTU += ptu.id;
        else 
          stawkiPTU[ptu.id] = Convert.ToDecimal(ptu.wart);
      }

      foreach (TBruttoVatPtu item in dane.podsum.sumaNetto)
      {
        // Ids listed in stPTU get the "ZW" prefix and all others get "OP". For example, with stPTU
        // "G", id A prints SP.OP.A and id G prints SP.ZW.G.
        string prefix = stPTU.IndexOf(item.idStPTU) < 0 ? "OP" : "ZW";

        Print(tresc, $"SP.{prefix}.{item.idStPTU}", null, $"{item.brutto / 100.0M:F2}");
      }
  
      // Tax amounts are listed only for rates with a numeric percentage. stawkiPTU must hold each
      // such id, or the indexer throws KeyNotFoundException.
      foreach (TBruttoVatPtu item in dane.podsum.sumaNetto)
      {
        if(stPTU.IndexOf(item.idStPTU) < 0)
          Print(tresc, $"PTU {item.idStPTU} {stawkiPTU[item.idStPTU] / 100.0M:F2}", null, $"{item.vat / 100.0M:F2}");
      }

      Print(tresc, "SUMA PTU", null, $"{dane.podsum.sumaPod / 100.0M:F2}");
      Print(tresc, "SUMA " + dane.podsum.waluta, null, $"{dane.podsum.sumaBrutto / 100.0M:F2}");
      Print(tresc, null, lineSeparator, null);

      // The returnable-packaging section is printed only when the receipt carries packaging data.
      if (dane.opak != null)
      {
        // Holds the previous item's price. A zero value means no item has been seen yet.
        long wydanieOpakPrzyjecie = 0;

        Print(tresc, null, "ROZLICZENIE OPAKOWAŃ ZWROTNYCH", null);

        foreach (TOpakowanie item in dane.opak.daneOpak)
        {
          // A subheading is printed for the first item and again each time the price sign changes.
          // Prices 50, 50, -50 give WYDANIA before the first and PRZYJĘCIA before the third. A
          // zero price resets the tracker, so the next item gets a heading again.
          if (wydanieOpakPrzyjecie == 0 || wydanieOpakPrzyjecie * item.cena < 0)
            Print(tresc, null, "OPAKOWANIA ZWROTNE " + (item.cena < 0 ? "PRZYJĘCIA" : "WYDANIA"), null);

          // The unit price is shown without its sign, while the line total keeps it. For example,
          // 2 x -50 shows 2 x 0.50 and -1.00.
          Print(tresc, item.nazwa, $"{item.ilosc} x {Math.Abs(item.cena) / 100.0M:F2}", $"{item.ilosc * item.cena / 100.0M:F2}");
          wydanieOpakPrzyjecie = item.cena;
        }

        Print(tresc, "OPAKOWANIA ZWROTNE SUMA", null, $"{dane.opak.wart / 100.0M:F2}");
        Print(tresc, null, lineSeparator, null);
      }

      // A negative total is labelled as money to return and a positive or zero total as money to
      // pay.
      Print(tresc, dane.total.zaplZwrot < 0 ? "DO ZWROTU" : "DO ZAPLATY", null, $"{dane.total.zaplZwrot / 100.0M:F2}");
      Print(tresc, null, lineSeparator, null);

      // The null-conditional makes a missing conversion list behave like an empty one, so the
      // section is skipped.
      if (dane.przelicz?.Count > 0)
      {
        Print(tresc, null, "PRZELICZENIE INFORMACYJNE", null);

        foreach (TPrzelicznikWaluty item in dane.przelicz)
        {
          Print(tresc, null, $"1 {item.waluta} = {item.kurs:F4} {dane.podsum.waluta}", null);
          Print(tresc, "SUMA " + item.waluta, null, $"{item.wart / 100.0M:F2}");
        }

        Print(tresc, null, lineSeparator, null);
      }

      Print(tresc, null, "ROZLICZENIE PŁATNOŚCI", null);

      foreach (TFormaPlatnosci item in dane.platnosc)
      {
        // A payment in the base currency takes one row. A foreign-currency payment takes three
        // rows: name, exchange rate (four decimals) and the amount in both currencies. A change
        // entry gets the RESZTA prefix.
        if(string.IsNullOrEmpty(item.waluta))
          Print(tresc, (item.reszta ? "RESZTA " : "") + item.nazwa, null, $"{item.wart / 100.0M:F2}");
        else
        {
          Print(tresc, (item.reszta ? "RESZTA " : "") + item.nazwa + " " + item.waluta, null, null);
          Print(tresc, "PRZELICZNIK:", null, $"1 {item.waluta} = {item.kursWal:F4} {dane.podsum.waluta}");
          Print(tresc, null, null, $"{item.wartWaluty / 100.0M:F2} {item.waluta} = {item.wart / 100.0M:F2} {dane.podsum.waluta}");
        }
      }

      Print(tresc, null, null, $"PARAGON NUMER: {dane.nrParag:D5}");
      Print(tresc, "Kasa: " + dane.nrKasy, null, "Kasjer: " + dane.kasjer);

      if(dane.NIP != null)
        Print(tresc, "NIP NABYWCY: " + dane.NIP, null, null);

      Print(tresc, null, null, dane.zakSprzed);

      // Prints the first 40 characters of the hex form of the decoded JWS signature segment as a
      // short check value.
      Print(tresc, null, jwt[2].DecB64U().BytesToHex().Substring(0, 40), null);
      Print(tresc, null, number.ToString(), null);
  
      Tresc = tresc.ToString();
    }

    /// <summary>
    /// Reads the cancelled receipt straight from Dane.document, with no JWS decoding. The layout
    /// follows PrepareParagon, but the seller header, packaging, payment and currency sections are
    /// left out.
    /// </summary>
    private void PrepareParagonAnulowany(string number)
    {
      Typ = TypDokumentu.ParagonAnulowany;

      ResponseReadJpkidDoc dane = Dane.document;
      NrDok = dane.nrDok;
      Data = dane.zakSprzed;
      // Without a summary block, Info is empty and the whole tax summary section below is skipped.
      Info = dane.podsum != null ? $"{dane.podsum.sumaBrutto / 100.0M:F2}" : "";

      string stPTU = "";
      StringBuilder tresc = new StringBuilder();
      var stawkiPTU = new Dictionary<string, decimal>();

      Print(tresc, $"NR JPKID: {dane.JPKID:D5}", null, $"NR DOK: {dane.nrDok}");
      Print(tresc, null, "PODGLĄD DOKUMENTU Z BAZY DANYCH KASY", null);
      Print(tresc, null, "PARAGON FISKALNY", null);

      foreach (TPozycja poz in dane.pozycja)
      {
        if (poz.towar != null)
        {
          decimal m = poz.towar.oper ? -100 : 100;
          long brutto = poz.towar.brutto - (poz.towar.rabat?.wart ?? 0) * (poz.towar.oper ? -1 : 1);

          if (poz.towar.oper)
          {
            Print(tresc, null, "STORNO", null);
          }

          Print(tresc, poz.towar.nazwa, $"{poz.towar.ilosc}{poz.towar.jm} x {poz.towar.cena / 100.0M:F2}", $"{brutto / m:F2}{poz.towar.idStPTU}");

          if (poz.towar.rabat != null)
          {
            Print(tresc, poz.towar.rabat.nazwa, null, $"{poz.towar.rabat.wart / 100.0M:F2}");
            Print(tresc, null, null, $"{poz.towar.brutto / m:F2}{poz.towar.idStPTU}");
          }
        }
        else if (poz.zal != null)
        {
          Print(tresc, null, "ROZLICZENIE ZALICZKI", null);
          Print(tresc, poz.zal.opis, null, $"{-poz.zal.wart / 100.0M:F2}{poz.zal.idStPTU}");
          Print(tresc, "SUMA DO DOPLATY", null, $"{poz.zal.suma / 100.0M:F2}");
        }
        else if (poz.rabat != null)
        {
          bool first = true;

          Print(tresc, poz.rabat.opis == "3" ? "NARZUT" : "OPUST", null, $"{poz.rabat.wart / 100.0M:F2}");
          foreach (TWart wart in poz.rabat.wartWgPTU)
          {
            Print(tresc, first ? poz.rabat.nazwa : null, null, $"PTU {wart.idStPTU} {wart.wartStPTU / 100.0M:F2}");
            first = false;
          }
        }
      }

      Print(tresc, null, lineSeparator, null);

      if(dane.podsum != null)
      {
        if (dane.podsum.sumaOpust != null)
          Print(tresc, "SUMA OPUST/NARZUT", null, $"{dane.podsum.sumaOpust / 100.0M:F2}");

        foreach (TPtuItem ptu in dane.stPTU)
        {
          if (ptu.wart is string)
            stPTU += ptu.id;
          else
            stawkiPTU[ptu.id] = Convert.ToDecimal(ptu.wart);
        }

        foreach (TBruttoVatPtu item in dane.podsum.sumaNetto)
        {
          string prefix = stPTU.IndexOf(item.idStPTU) < 0 ? "OP" : "ZW";

          Print(tresc, $"SP.{prefix}.{item.idStPTU}", null, $"{item.brutto / 100.0M:F2}");
        }

        foreach (TBruttoVatPtu item in dane.podsum.sumaNetto)
        {
          if (stPTU.IndexOf(item.idStPTU) < 0)
            Print(tresc, $"PTU {item.idStPTU} {stawkiPTU[item.idStPTU] / 100.0M:F2}", null, $"{item.vat / 100.0M:F2}");
        }

        Print(tresc, "SUMA PTU", null, $"{dane.podsum.sumaPod / 100.0M:F2}");
        Print(tresc, "SUMA " + dane.podsum.waluta, null, $"{dane.podsum.sumaBrutto / 100.0M:F2}");
        Print(tresc, null, lineSeparator, null);
      }

      Print(tresc, null, "TRANSAKCJA ANULWANA", null);
      tresc.AppendLine();

      Print(tresc, null, null, $"PARAGON NUMER: {dane.nrParag:D5}");
      Print(tresc, null, null, dane.zakSprzed);

      // The first 40 characters of the stored RSA signature serve as the short check value.
      Print(tresc, null, dane.podpis.RSA.Substring(0, 40), null);
      Print(tresc, null, number.ToString(), null);

      Tresc = tresc.ToString();
    }

    /// <summary>
    /// Prints only the text entries of the stored printout, framed by non-fiscal markers. Entries
    /// without tekst are skipped.
    /// </summary>
    private void PrepareWydrukNiefiskalny(string number)
    {
      Typ = TypDokumentu.WydrukNiefiskalny;

      ResponseReadJpkidDoc dane = Dane.document;
      NrDok = dane.nrDok;
      Data = dane.zak;
      Info = "";

      StringBuilder tresc = new StringBuilder();

      Print(tresc, $"NR JPKID: {dane.JPKID:D5}", null, $"NR DOK: {dane.nrDok}");
      Print(tresc, null, "PODGLĄD DOKUMENTU Z BAZY DANYCH KASY", null);
      Print(tresc, null, "# NIEFISKALNY #", null);

      foreach (TZawartoscWydruku item in dane.zawart)
      {
        if(item.tekst != null)
        {
          Print(tresc, item.tekst, null, null);
        }
      }

      Print(tresc, null, "# NIEFISKALNY #", null);

      Print(tresc, "Kasa: " + dane.nrKasy, null, "Kasjer: " + dane.kasjer);

      Print(tresc, null, null, dane.zak);

      Print(tresc, null, dane.podpis.RSA.Substring(0, 40), null);
      Print(tresc, null, number.ToString(), null);

      Tresc = tresc.ToString();
    }

    /// <summary>
    /// Daily report: lists every tax rate, then sales and tax per rate, the totals and the
    /// counters. Optional numeric fields use GetValueOrDefault, so a missing value prints as 0.
    /// </summary>
    private void PrepareRaportDobowy(string number)
    {
      Typ = TypDokumentu.RaportDobowy;

      ResponseReadJpkidDoc dane = Dane.document;
      NrDok = dane.nrDok;
      Data = dane.zakRap;
      Info = "";

      string stPTU = "";
      StringBuilder tresc = new StringBuilder();

      Print(tresc, $"NR JPKID: {dane.JPKID:D5}", null, $"NR DOK: {dane.nrDok}");
      Print(tresc, null, "PODGLĄD DOKUMENTU Z BAZY DANYCH KASY", null);
      Print(tresc, null, "RAPORT FISKALNY DOBOWY", null);
      Print(tresc, null, lineSeparator, null);
      
      Print(tresc, null, null, $"NR RAP: {dane.nrRap:D5}");
      // A missing start or end of sales prints as BRAK.
      Print(tresc, "POCZĄTEK SPRZEDAŻY", null, dane.rozpSprzed ?? "BRAK");
      Print(tresc, "KONIEC SPRZEDAŻY", null, dane.zakSprzed ?? "BRAK");
      Print(tresc, null, lineSeparator, null);

      foreach (TPtuItem ptu in dane.stPTU)
      {
        // A string rate is printed as it is. A numeric rate is stored in hundredths of a percent,
        // so 2300 prints as 23.00%.
        string tax = ptu.wart is string ? (string)ptu.wart : $"{Convert.ToDecimal(ptu.wart) / 100.0M:F2}%";

        Print(tresc, "PTU " + ptu.id, null, tax);

        // Only string-valued rates are collected here. The loops below use this set to print the
        // "ZW" prefix and to leave those rates out of the tax-amount rows.
        if(ptu.wart is string)
          stPTU += ptu.id;
      }

      Print(tresc, null, lineSeparator, null);

      foreach (TNettoVatPtu item in dane.sprzedPar.wartWgPTU)
      {
        string prefix = stPTU.IndexOf(item.idStPTU) < 0 ? "OP" : "ZW";

        Print(tresc, "SPRZEDAŻ " + prefix + ".PTU " + item.idStPTU, null, $"{item.netto / 100.0M:F2}");
      }

      foreach (TNettoVatPtu item in dane.sprzedPar.wartWgPTU)
      {
        if (stPTU.IndexOf(item.idStPTU) < 0)
          Print(tresc, "KWOTA PTU " + item.idStPTU, null, $"{item.vat / 100.0M:F2}");
      }

      Print(tresc, "ŁĄCZNA KWOTA PTU", null, $"{dane.podatekNal.GetValueOrDefault() / 100.0M:F2}");
      Print(tresc, "ŁĄCZNA SPRZEDAŻ BRUTTO", null, $"{dane.sprzedBrutto.GetValueOrDefault() / 100.0M:F2}");
      Print(tresc, "WALUTA EWIDENCYJNA", null, dane.waluta);
      Print(tresc, null, lineSeparator, null);

      Print(tresc, null, "ZDARZENIA", null);
      Print(tresc, "SYTUACJE AWARYJNE", null, dane.sytAwaryjne.GetValueOrDefault().ToString());
      Print(tresc, "PROGRAMOWANIE", null, string.Format("L: {0}, O: {1}", dane.zdarzProgramL.GetValueOrDefault(), dane.zdarzProgramO.GetValueOrDefault()));
      Print(tresc, "ZMIANY W BAZIE", null, dane.zmBazyTow.GetValueOrDefault().ToString());
      Print(tresc, "PARAGONY", null, dane.liczbaPar.GetValueOrDefault().ToString());
      Print(tresc, "PARAGONY ANULOWANE LICZBA", null, dane.liczbaParAnul.GetValueOrDefault().ToString());
      Print(tresc, "PARAGONY ANULOWANE WARTOŚĆ", null, $"{dane.wartParAnul.GetValueOrDefault() / 100.0M:F2}");
      Print(tresc, "DOKUMENTY NIEFISKALNE", null, dane.dokNiefisk.GetValueOrDefault().ToString());

      Print(tresc, "Kasa: " + dane.nrKasy, null, "Kasjer: " + dane.kasjer);
      Print(tresc, null, null, dane.zakRap);

      Print(tresc, null, dane.podpis.RSA.Substring(0, 40), null);
      Print(tresc, null, number.ToString(), null);

      Tresc = tresc.ToString();
    }

    /// <summary>
    /// Fiscalization report: fiscalization date, all tax rates and the register's configuration
    /// values.
    /// </summary>
    private void PrepareRaportFiskalizacji(string number)
    {
      Typ = TypDokumentu.RaportFiskalizacji;

      ResponseReadJpkidDoc dane = Dane.document;
      NrDok = dane.nrDok;
      Data = dane.zakRap;
      Info = "";

      StringBuilder tresc = new StringBuilder();

      Print(tresc, $"NR JPKID: {dane.JPKID:D5}", null, $"NR DOK: {dane.nrDok}");
      Print(tresc, null, "PODGLĄD DOKUMENTU Z BAZY DANYCH KASY", null);
      Print(tresc, null, "RAPORT FISKALNY FISKALIZACJI", null);
      Print(tresc, "FISKALIZACJA", null, dane.dataFisk);
      Print(tresc, null, lineSeparator, null);
      Print(tresc, null, "STAWKI PTU", null);

      foreach (TPtuItem ptu in dane.stPTU)
      {
        string tax = ptu.wart is string ? (string)ptu.wart : $"{Convert.ToDecimal(ptu.wart) / 100.0M:F2}%";

        Print(tresc, "PTU " + ptu.id, null, tax);
      }

      Print(tresc, null, lineSeparator, null);

      // The register categories are joined with commas onto a single right-aligned row, which
      // Print wraps if it is longer than 42.
      Print(tresc, "Kategoria kasy", null, String.Join(",", dane.katKasy));
      Print(tresc, "Numeracja paragonów", null, dane.licznikParag.ToString());
      Print(tresc, "Typ i model", null, dane.model);
      Print(tresc, "Program pracy kasy", null, dane.firmwareId);
      Print(tresc, "Kod US", null, dane.kodUS);
      Print(tresc, "Waluta ewidencyjna", null, dane.waluta);
      Print(tresc, null, lineSeparator, null);

      Print(tresc, "Kasa: " + dane.nrKasy, null, "Kasjer: " + dane.kasjer);
      Print(tresc, null, null, dane.zakRap);

      Print(tresc, null, dane.podpis.RSA.Substring(0, 40), null);
      Print(tresc, null, number.ToString(), null);

      Tresc = tresc.ToString();
    }

    /// <summary>
    /// Event record: NrDok is cleared because events carry no document number. Data comes from the
    /// event timestamp.
    /// </summary>
    private void PrepareZdarzenie(string number)
    {
      Typ = TypDokumentu.Zdarzenie;

      ResponseReadJpkidDoc dane = Dane.document;
      NrDok = null;
      Data = dane.dataCzas;
      Info = "";

      StringBuilder tresc = new StringBuilder();

      Print(tresc, $"NR JPKID: {dane.JPKID:D5}", null, null);
      Print(tresc, null, "PODGLĄD ZDARZENIA Z BAZY DANYCH KASY", null);

      // The event kind is the first non-null typNN member, tested in order from typ00 to typ21.
      // Only that branch renders and sets Info. If none is set, the preview has just the JPKID
      // header and the footer, and Info stays empty.
      if (dane.typ.typ00 != null)
        PrepareZdarzenieTyp00(tresc, dane, dane.typ.typ00);

      else if (dane.typ.typ01 != null)
        PrepareZdarzenieTyp01(tresc, dane, dane.typ.typ01);

      else if (dane.typ.typ02 != null)
      {
        Info = "błąd pam.chr.";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ02.info, 2);
      }
      else if (dane.typ.typ03 != null)
      {
        Info = "awaria zasil.";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ03.info, 3);
      }
      else if (dane.typ.typ04 != null)
        PrepareZdarzenieTyp04(tresc, dane, dane.typ.typ04);

      else if (dane.typ.typ05 != null)
      {
        Info = "błąd aktual.";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ05.info, 5);
      }
      else if (dane.typ.typ06 != null)
      {
        Info = "numeracja dok.";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ06.info, 6);
      }
      else if (dane.typ.typ07 != null)
        PrepareZdarzenieTyp07(tresc, dane, dane.typ.typ07);

      else if (dane.typ.typ08 != null)
        PrepareZdarzenieTyp08(tresc, dane, dane.typ.typ08);

      else if (dane.typ.typ09 != null)
        PrepareZdarzenieTyp09(tresc, dane, dane.typ.typ09);

      else if (dane.typ.typ10 != null)
        PrepareZdarzenieTyp10(tresc, dane, dane.typ.typ10);

      else if (dane.typ.typ11 != null)
      {
        Info = "alg.weryfik.";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ11.info, 11);
      }
      else if (dane.typ.typ12 != null)
        PrepareZdarzenieTyp12(tresc, dane, dane.typ.typ12);

      else if (dane.typ.typ13 != null)
        PrepareZdarzenieTyp13(tresc, dane, dane.typ.typ13);

      else if (dane.typ.typ14 != null)
      {
        Info = "tryb serwisowy";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ14.info, 14);
      }
      else if (dane.typ.typ15 != null)
      {
        Info = "wymiana pam.chr.";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ15.info, 15);
      }
      else if (dane.typ.typ16 != null)
      {
        Info = "przegląd techn.";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ16.info, 16);
      }
      else if (dane.typ.typ17 != null)
        PrepareZdarzenieTyp17(tresc, dane, dane.typ.typ17);

      else if (dane.typ.typ18 != null)
        PrepareZdarzenieTyp18(tresc, dane, dane.typ.typ18);

      else if (dane.typ.typ19 != null)
        PrepareZdarzenieTyp19(tresc, dane, dane.typ.typ19);

      else if (dane.typ.typ20 != null)
      {
        Info = "inna blokada";
        PrepareZdarzenieNagl(tresc, dane, dane.typ.typ20.info, 20);
      }
      else if (dane.typ.typ21 != null)
        PrepareZdarzenieTyp21(tresc, dane, dane.typ.typ21);

      Print(tresc, null, lineSeparator, null);
      // number is printed directly here, while the other builders call ToString on it.
      Print(tresc, null, number, null);

      Tresc = tresc.ToString();
    }

    /// <summary>
    /// Splits the seller's name at its first newline into two centered rows. A newline at position
    /// 0 does not split, and the whole string is printed as one row.
    /// </summary>
    private void PrepareNazwaPod(StringBuilder tresc, string nazwa)
    {
      int pos = nazwa.IndexOf('\n');

      Print(tresc, null, pos > 0 ? nazwa.Substring(0, pos) : nazwa, null);

      if (pos > 0)
        Print(tresc, null, nazwa.Substring(pos + 1), null);
    }

    /// <summary>
    /// Lays out the address in up to 42-character rows, carrying the pending text in pom. Postcode
    /// and post office come first, then town, then street, with the house number appended to the
    /// last row when it fits. When no post office is given, the postcode shares a row with the
    /// town.
    /// </summary>
    private void PrepareAdres(StringBuilder tresc, TAdres adres)
    {
      string pom = adres.kodPoczt;
      int domLen, domLen1;
      // Width of the space still needed before the town. It drops to 0 once the post-office row
      // has been printed, because pom then starts empty.
      int sep = 1;

      if(!string.IsNullOrEmpty(adres.nrDomu))
      {
        // domLen is the width of "nrDomu/nrLok", counting the slash only when nrLok is set.
        // domLen1 adds the leading space. Number 12 with flat 3 gives domLen 4 and domLen1 5.
        domLen = adres.nrDomu.Length + (string.IsNullOrEmpty(adres.nrLok) ? 0 : 1) + (adres.nrLok?.Length ?? 0);
        domLen1 = domLen + 1;
      }
      else
        domLen = domLen1 = 0;

      if(!string.IsNullOrEmpty(adres.poczta))
      {
        // If the postcode, a space and the post office exceed 42, the postcode is printed on its
        // own row first.
        if(pom.Length + sep + adres.poczta.Length > lineWidth)
        {
          Print(tresc, null, pom, null);
          pom = "";
        }
        else
          pom += " ";

        pom += adres.poczta;
        Print(tresc, null, pom, null);
        pom = "";
        sep = 0;
      }

      if(!string.IsNullOrEmpty(adres.ulica))
      {
        int pos  = adres.ulica.IndexOf('\n');
        string ulica1 = pos > 0 ? adres.ulica.Substring(0, pos) : adres.ulica;
        string ulica2 = pos > 0 ? adres.ulica.Substring(pos + 1) : null;

        // With a street, the town always closes its row. The street then becomes the pending text
        // that receives the house number. A two-line street prints its first line and keeps the
        // second as pending.
        if(pom.Length + sep + adres.miejsc.Length > lineWidth)
        {
          Print(tresc, null, pom, null);
          pom = "";
        }
        else if(sep > 0)
          pom += " ";

        pom += adres.miejsc;
        Print(tresc, null, pom, null);
        pom = ulica1;

        if(!string.IsNullOrEmpty(ulica2))
        {
          Print(tresc, null, pom, null);
          pom = ulica2;
        }
      }
      else
      { 
        // Without a street, the town and house number should share a row, so the check includes
        // domLen1. A 6-character postcode, an 8-character town and house 12/3 give 6 + 1 + 8 + 5 =
        // 20, so the result is one row of 20 characters.
        if(pom.Length + sep + adres.miejsc.Length + domLen1 > lineWidth)
        {
          Print(tresc, null, pom, null);
          pom = "";
        }
        else if(sep > 0)
          pom += " ";

        pom += adres.miejsc;
      }

      if(domLen > 0)
      {
        // The leading space is counted too, so a row never passes 42 characters. For example, a
        // 38-character row plus " 12/3" is 43 and the number goes to a new row.
        if(pom.Length + domLen1 > lineWidth)
        {
          Print(tresc, null, pom, null);
          pom = "";
        }
        else
          pom += " ";

        pom += adres.nrDomu;

        if(!string.IsNullOrEmpty(adres.nrLok))
          pom += "/" + adres.nrLok;
      }

      // Flushes the last pending row, which may be an empty line if pom is empty.
      Print(tresc, null, pom, null);
    }

    /// <summary>
    /// Common event header: description, event type (7 prints as TYP07), timestamp with daily
    /// report number, and JPKID padded to eight digits.
    /// </summary>
    private void PrepareZdarzenieNagl(StringBuilder tresc, ResponseReadJpkidDoc dane, string info, int typ)
    {
      Print(tresc, null, info, null);
      Print(tresc, null, null, $"ZDARZENIE TYP{typ:D2}");
      Print(tresc, dane.dataCzas, null, $"NR RAP: {dane.nrRapDob:D5}");
      Print(tresc, null, null, $"JPKID: {dane.JPKID:D8}");
    }

    /// <summary>
    /// Fiscalization event: after the header, shows its timestamp, every tax rate in the same
    /// format as the reports, and the register settings recorded by the event.
    /// </summary>
    private void PrepareZdarzenieTyp00(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzeniaFisk zdarz)
    {
      Info = "fiskalizacja";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 0);
      Print(tresc, "DATA I CZAS", null, zdarz.dataICzas);
      Print(tresc, null, "STAWKI PODATKOWE", null);

      foreach (TPtuItem ptu in zdarz.stPTU)
      {
        string ptuVal = ptu.wart is string ? (string)ptu.wart : $"{Convert.ToDecimal(ptu.wart) / 100.0M:F2}%";
        Print(tresc, "PTU " + ptu.id, null, ptuVal);
      }

      Print(tresc, "KATEGORIA", null, zdarz.category);
      Print(tresc, "LICZNIK PARAGONÓW", null, zdarz.receiptCounter);
      Print(tresc, "NR EWIDENCYJNY", null, zdarz.evidectionalNumber);
      // D2 pads the memory number to two digits, so 3 prints as 03.
      Print(tresc, "PAMIĘĆ CHRONIONA NR", null, zdarz.pamiecChr.ToString("D2"));
      Print(tresc, "WALUTA EWIDENCYJNA", null, zdarz.currency);
    }

    private void PrepareZdarzenieTyp01(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia00 zdarz)
    {
      Info = "syt.awaryjna";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 1);
    }

    private void PrepareZdarzenieTyp04(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia00 zdarz)
    {
      Info = "blokada ewid.";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 4);
    }

    /// <summary>
    /// Tax-rate change event: lists the new rates, formatting numeric values from hundredths of a
    /// percent.
    /// </summary>
    private void PrepareZdarzenieTyp07(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia07 zdarz)
    {
      Info = "stawki pod.";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 7);

      foreach (TPtuItem ptu in zdarz.stPTU)
      {
        string ptuVal = ptu.wart is string ? (string)ptu.wart : $"{Convert.ToDecimal(ptu.wart) / 100.0M:F2}%";
        Print(tresc, "PTU " + ptu.id, null, ptuVal);
      }
    }

    private void PrepareZdarzenieTyp08(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia08 zdarz)
    {
      Info = "czas kasy";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 8);
      Print(tresc, null, null, "PO ZMIANIE: " + zdarz.czasZm);
    }

    private void PrepareZdarzenieTyp09(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia09 zdarz)
    {
      Info = "waluta ewid.";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 9);
      Print(tresc, null, null, "PO ZMIANIE: " + zdarz.walutaZm);
    }

    private void PrepareZdarzenieTyp10(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia10 zdarz)
    {
      Info = "przekaz danych";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 10);
      // Shows the configuration kind and its new value on one right-aligned row.
      Print(tresc, null, null, $"{zdarz.konfigTyp}: {zdarz.konfigZm}");
    }

    private void PrepareZdarzenieTyp12(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia00 zdarz)
    {
      Info = "zamknięcie";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 12);
    }

    private void PrepareZdarzenieTyp13(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia13 zdarz)
    {
      Info = "aktualizacja";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 13);
      Print(tresc, null, null, "WERSJA PROGRAMU: " + zdarz.firmwareId);
      Print(tresc, null, "SUMA PROGRAMU PRACY KASY:", null);
      Print(tresc, null, zdarz.sumaZm, null);
    }

    private void PrepareZdarzenieTyp17(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia17 zdarz)
    {
      Info = "źródło aktual.";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 17);
      Print(tresc, null, null, "noweZr: " + zdarz.noweZr);
    }

    private void PrepareZdarzenieTyp18(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia18 zdarz)
    {
      Info = "zmiana adresu";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 18);
      // The changed address is laid out by the same rules as the seller's address on receipts.
      PrepareAdres(tresc, zdarz.adresZm);
    }

    private void PrepareZdarzenieTyp19(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia19 zdarz)
    {
      Info = "wymiana klucza";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 19);
      Print(tresc, null, $"WYMIANA KLUCZA {zdarz.kluczTyp}", null);
      Print(tresc, null, zdarz.kluczZm, null);
    }

    private void PrepareZdarzenieTyp21(StringBuilder tresc, ResponseReadJpkidDoc dane, TTypZdarzenia21 zdarz)
    {
      Info = "harmonogram";
      PrepareZdarzenieNagl(tresc, dane, zdarz.info, 21);
      // The two frequencies are printed with ToString and the shipment type as stored, with no
      // unit conversion.
      Print(tresc, "Wysyłka EventHub:", null, zdarz.atrybuty.sendFreqEventHub.ToString());
      Print(tresc, "Sprawdzenie WebApi:", null, zdarz.atrybuty.checkFreqWebApi.ToString());
      Print(tresc, "Typ wysyłki:", null, zdarz.atrybuty.shippmentType);
    }

    /// <summary>
    /// Appends one or more rows for a left, center and right part. A null or empty part is skipped,
    /// and with all three skipped nothing is appended. When left and right both fit, they share one
    /// row. Otherwise each part gets its own rows: left aligned left, center centered, right
    /// aligned right. Parts longer than 42 are cut into 42-character pieces.
    /// </summary>
    private void Print(StringBuilder sb, string left, string center, string right)
    {
      int leftLen = left == null ? 0 : left.Length;
      int centerLen = center == null ? 0 : center.Length;
      int rightLen = right == null ? 0 : right.Length;

      // Sharing a row requires at least two spare characters after subtracting all parts and, when
      // center is present, its two-space separator. For example, "SUMA PTU" (8) and "12.34" (5)
      // leave 29, so the row is "SUMA PTU" padded to 37, then "12.34", 42 characters in all.
      if (leftLen > 0 && rightLen > 0)
      {
        string sep = "";
        int len = lineWidth - leftLen - rightLen;

        if(centerLen > 0)
        {
          sep = separator;
          len -= centerLen + sep.Length;
        }

        if(len >= separator.Length)
        {
          string t = left + sep + center;

          sb.AppendLine(t.PadRight(lineWidth - rightLen) + right);
          return;
        }
      }

      if (leftLen > 0)
      {
        // A part of exactly 42 characters is not cut. One of 50 gives a 42-character row, then an
        // 8-character row.
        for (; leftLen > lineWidth; leftLen -= lineWidth)
        {
          sb.AppendLine(left.Substring(0, lineWidth));
          left = left.Substring(lineWidth);
        }

        sb.AppendLine(left);

        // When left had to stand alone but center and right both exist, they are retried as a
        // left/right pair. Center then becomes left-aligned instead of centered.
        if(centerLen > 0 && rightLen > 0)
        {
          Print(sb, center, null, right);
          return;
        }
      }

      if (centerLen > 0)
      {
        for (; centerLen > lineWidth; centerLen -= lineWidth)
        {
          sb.AppendLine(center.Substring(0, lineWidth));
          center = center.Substring(lineWidth);
        }

        // Pads so that the text sits in the middle of the row. A 16-character title gets (42 + 16)
        // / 2 = 29 total width, which means 13 leading spaces.
        sb.AppendLine(center.PadLeft((lineWidth + centerLen) / 2));
      }

      if (rightLen > 0)
      {
        for (; rightLen > lineWidth; rightLen -= lineWidth)
        {
          sb.AppendLine(right.Substring(0, lineWidth));
          right = right.Substring(lineWidth);
        }

        // The last piece is right-aligned to the full row width. Earlier full pieces are printed
        // as they are.
        sb.AppendLine(right.PadLeft(lineWidth));
      }
    }
  }
}

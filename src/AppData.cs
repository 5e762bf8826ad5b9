/*
 * Holds the window's bindable state as WPF dependency properties, and runs each long operation
 * against a device through an Execute object. The public async operations share one pattern: they
 * return null when Busy is set. Otherwise they set Busy, keep the operation in currentExecute so
 * Cancel can reach it, await Run, apply results only when Run returns true, and clear both fields
 * in a finally block. WybierzKase is the single point where the active device changes; it resets
 * the cached document list when NumerUnikatowy differs. BazaTowarowa is created, loaded, saved,
 * downloaded, uploaded and pruned through selection-based helpers. The header image is flattened
 * onto white, scaled toward 384 pixels, cropped and converted to black and white before it is
 * sent.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;

namespace ObveNor
{
    /// <summary>
    /// DependencyObject gives thread affinity: SetValue must run on the owning thread. The async
    /// methods rely on their awaits resuming on the calling synchronization context, so they must
    /// be started from that thread.
    /// </summary>
    public class AppData : DependencyObject, ISerializable
    {
        #region dependency properties
        /// <summary>
        /// Busy starts false and NotBusy starts true, so the pair agrees before the Busy setter
        /// ever runs.
        /// </summary>
        public static readonly DependencyProperty BusyProperty =
            DependencyProperty.Register(
                nameof(Busy),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(false));

        public static readonly DependencyProperty NotBusyProperty =
            DependencyProperty.Register(
                nameof(NotBusy),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(true));

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register(
                nameof(Progress),
                typeof(ProgressInfo),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty DostepneDokumentyKasyProperty =
            DependencyProperty.Register(
                nameof(DostepneDokumentyKasy),
                typeof(ObservableCollection<DaneDokumentu>),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty WybranyDokumentKasyProperty =
            DependencyProperty.Register(
                nameof(WybranyDokumentKasy),
                typeof(DaneDokumentu),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty PodgladDokumentuKasyProperty =
            DependencyProperty.Register(
                nameof(PodgladDokumentuKasy),
                typeof(DaneDokumentu),
                typeof(AppData),
                new PropertyMetadata(null));

        /// <summary>
        /// Of the three Wybor flags, only this one defaults to true; WyborWskazanePolaczenie and
        /// WyborWyszukaneKasy start false.
        /// </summary>
        public static readonly DependencyProperty WyborBezPolaczeniaProperty =
            DependencyProperty.Register(
                nameof(WyborBezPolaczenia),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(true));

        public static readonly DependencyProperty DostepneKasyBezPolaczeniaProperty =
            DependencyProperty.Register(
                nameof(DostepneKasyBezPolaczenia),
                typeof(ObservableCollection<string>),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty WybranaKasaBezPolaczeniaProperty =
            DependencyProperty.Register(
                nameof(WybranaKasaBezPolaczenia),
                typeof(string),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty WyborWskazanePolaczenieProperty =
            DependencyProperty.Register(
                nameof(WyborWskazanePolaczenie),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(false));

        public static readonly DependencyProperty AdresWskazanegoPolaczeniaProperty =
            DependencyProperty.Register(
                nameof(AdresWskazanegoPolaczenia),
                typeof(string),
                typeof(AppData),
                new PropertyMetadata(""));

        public static readonly DependencyProperty PortWskazanegoPolaczeniaProperty =
            DependencyProperty.Register(
                nameof(PortWskazanegoPolaczenia),
                typeof(int),
                typeof(AppData),
                new PropertyMetadata(5002));

        public static readonly DependencyProperty WyborWyszukaneKasyProperty =
            DependencyProperty.Register(
                nameof(WyborWyszukaneKasy),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(false));

        public static readonly DependencyProperty DostepneKasyPoWyszukaniuProperty =
            DependencyProperty.Register(
                nameof(DostepneKasyPoWyszukaniu),
                typeof(ObservableCollection<DaneKasy>),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty WybranaKasaPoWyszukaniuProperty =
            DependencyProperty.Register(
                nameof(WybranaKasaPoWyszukaniu),
                typeof(DaneKasy),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty PortKasyPoWyszukaniuProperty =
            DependencyProperty.Register(
                nameof(PortKasyPoWyszukaniu),
                typeof(int),
                typeof(AppData),
                new PropertyMetadata(5002));

        public static readonly DependencyProperty OdczytaneDaneKasyProperty =
            DependencyProperty.Register(
                nameof(OdczytaneDaneKasy),
                typeof(DaneKasy),
                typeof(AppData),
                new PropertyMetadata(null));

        /// <summary>
        /// The properties registered from here down to WybranaGrupaTowaru have no PropertyMetadata,
        /// so their defaults are the type defaults: null for every one of these reference types.
        /// </summary>
        public static readonly DependencyProperty NumerUnikatowyProperty =
            DependencyProperty.Register(
                nameof(NumerUnikatowy),
                typeof(string),
                typeof(AppData));

        public static readonly DependencyProperty NumerEwidencyjnyProperty =
            DependencyProperty.Register(
                nameof(NumerEwidencyjny),
                typeof(string),
                typeof(AppData));

        public static readonly DependencyProperty WersjaProgramuProperty =
            DependencyProperty.Register(
                nameof(WersjaProgramu),
                typeof(string),
                typeof(AppData));

        public static readonly DependencyProperty AdresPortKasyProperty =
            DependencyProperty.Register(
                nameof(AdresPortKasy),
                typeof(IPEndPoint),
                typeof(AppData));

        public static readonly DependencyProperty NazwaUzytkownikaProperty =
            DependencyProperty.Register(
                nameof(NazwaUzytkownika),
                typeof(string),
                typeof(AppData));

        public static readonly DependencyProperty HasloDostepuProperty =
            DependencyProperty.Register(
                nameof(HasloDostepu),
                typeof(string),
                typeof(AppData));

        public static readonly DependencyProperty BazaTowarowaProperty =
            DependencyProperty.Register(
                nameof(BazaTowarowa),
                typeof(BazaTowarowa),
                typeof(AppData));

        public static readonly DependencyProperty WybranaKategoriaProperty =
            DependencyProperty.Register(
                nameof(WybranaKategoria),
                typeof(Kategoria),
                typeof(AppData));

        public static readonly DependencyProperty WybranaGrupaKategoriiProperty =
            DependencyProperty.Register(
                nameof(WybranaGrupaKategorii),
                typeof(Grupa),
                typeof(AppData));

        public static readonly DependencyProperty WybranyTowarGrupyProperty =
            DependencyProperty.Register(
                nameof(WybranyTowarGrupy),
                typeof(Towar),
                typeof(AppData));

        public static readonly DependencyProperty WybranyTowarProperty =
            DependencyProperty.Register(
                nameof(WybranyTowar),
                typeof(Towar),
                typeof(AppData));

        public static readonly DependencyProperty WybranyKodDodatkowyTowaruProperty =
            DependencyProperty.Register(
                nameof(WybranyKodDodatkowyTowaru),
                typeof(KodDodatkowy),
                typeof(AppData));

        public static readonly DependencyProperty WybranaGrupaTowaruProperty =
            DependencyProperty.Register(
                nameof(WybranaGrupaTowaru),
                typeof(Grupa),
                typeof(AppData));

        public static readonly DependencyProperty ObrazOryginalnyProperty =
            DependencyProperty.Register(
                nameof(ObrazOryginalny),
                typeof(BitmapSource),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ObrazNaglowkaProperty =
            DependencyProperty.Register(
                nameof(ObrazNaglowka),
                typeof(BitmapSource),
                typeof(AppData),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SzerokoscObrazuProperty =
            DependencyProperty.Register(
                nameof(SzerokoscObrazu),
                typeof(double),
                typeof(AppData),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty WysokoscObrazuProperty =
            DependencyProperty.Register(
                nameof(WysokoscObrazu),
                typeof(double),
                typeof(AppData),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty ZmniejszObrazProperty =
            DependencyProperty.Register(
                nameof(ZmniejszObraz),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(true));

        public static readonly DependencyProperty PowiekszObrazProperty =
            DependencyProperty.Register(
                nameof(PowiekszObraz),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(false));

        /// <summary>
        /// A percentage: GenerujObrazNaglowka divides it by 100, so the default of 100.0 means no
        /// extra scaling.
        /// </summary>
        public static readonly DependencyProperty SkalujObrazProperty =
            DependencyProperty.Register(
                nameof(SkalujObraz),
                typeof(double),
                typeof(AppData),
                new PropertyMetadata(100.0));

        public static readonly DependencyProperty AktywnaGrafikaProperty =
            DependencyProperty.Register(
                nameof(AktywnaGrafika),
                typeof(bool),
                typeof(AppData),
                new PropertyMetadata(true));

        public static readonly DependencyProperty NazwaGrafikiProperty =
            DependencyProperty.Register(
                nameof(NazwaGrafiki),
                typeof(string),
                typeof(AppData),
                new PropertyMetadata("Logo"));
        #endregion

        #region fields
        /// <summary>
        /// The operation now running, or null. The Busy guard means at most one public operation
        /// stores here at a time. Each finally block resets it, so Cancel after completion does
        /// nothing.
        /// </summary>
        private Execute currentExecute;
        /// <summary>
        /// Index of the entries in DostepneDokumentyKasy, keyed by JPKID, so repeated reads update
        /// items in place instead of duplicating them. It must stay in step with that collection:
        /// items are added to both, and WybierzKase clears both together.
        /// </summary>
        private SortedDictionary<long, DaneDokumentu> dokumenty;
        #endregion

        #region constructors
        /// <summary>
        /// Creates every collection up front. Later code calls Add, Contains and Clear on them
        /// without null checks.
        /// </summary>
        public AppData()
        {
            Progress = new ProgressInfo();
            BazaTowarowa = new BazaTowarowa();
            DostepneDokumentyKasy =
                new ObservableCollection<DaneDokumentu>();
            dokumenty = new SortedDictionary<long, DaneDokumentu>();
            DostepneKasyBezPolaczenia =
                new ObservableCollection<string>();
            DostepneKasyPoWyszukaniu =
                new ObservableCollection<DaneKasy>();
            // The text is "wer. " followed by the assembly version as reported by
            // GetName().Version.
            AppVersion = string.Format("wer. {0}",
                Assembly.GetExecutingAssembly().GetName().Version);
        }
        #endregion

        #region properties
        [XmlIgnore]
        public string AppVersion { get; private set; }

        [XmlIgnore]
        public bool Busy
        {
            get => (bool)GetValue(BusyProperty);
            // The setter is private so that only the operations below toggle Busy. Writing NotBusy
            // here keeps it the exact inverse, letting bindings enable controls without a
            // converter.
            private set
            {
                SetValue(BusyProperty, value);
                NotBusy = !value;
            }
        }

        [XmlIgnore]
        public bool NotBusy
        {
            get => (bool)GetValue(NotBusyProperty);
            private set => SetValue(NotBusyProperty, value);
        }

        [XmlIgnore]
        public ProgressInfo Progress
        {
            get => (ProgressInfo)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }
        #endregion

        #region methods
        /// <summary>
        /// Forwards to the running operation. When nothing is running, currentExecute is null and
        /// the call does nothing.
        /// </summary>
        public void Cancel()
        {
            currentExecute?.Cancel();
        }

        /// <summary>
        /// Runs the two lookups one after the other. The first has released Busy by the time the
        /// second checks it, so both actually run. Any exception from either is swallowed, which
        /// leaves the lists as they were.
        /// </summary>
        public async Task Init()
        {
            try
            {
                await OdswiezDostepneDaneKasAsync();
                // The 1000 passed here is the search timeout; SearchEcrExecute also receives its
                // own fixed 1000 inside WyszukajDostepneKasyAsync.
                await WyszukajDostepneKasyAsync(1000);
            }
            catch
            {
            }
        }

        public void NowaBazaTowarowa()
        {
            this.BazaTowarowa = new BazaTowarowa();
        }

        /// <summary>
        /// Replaces the whole database object, so bindings to BazaTowarowa see a new instance. The
        /// Wybrana and Wybrany selections are not reset here.
        /// </summary>
        public void OtworzBazeTowarowa(string file)
        {
            this.BazaTowarowa = XmlHelper.Deserialize<BazaTowarowa>(file);
        }

        public void ZapiszBazeTowarowa(string file)
        {
            XmlHelper.Serialize<BazaTowarowa>(this.BazaTowarowa, file);
        }

        #region odczytywanie dokumentów kasy
        [XmlIgnore]
        public ObservableCollection<DaneDokumentu> DostepneDokumentyKasy
        {
            get => (ObservableCollection<DaneDokumentu>)
                GetValue(DostepneDokumentyKasyProperty);
            set => SetValue(DostepneDokumentyKasyProperty, value);
        }

        [XmlIgnore]
        public DaneDokumentu WybranyDokumentKasy
        {
            get => (DaneDokumentu)GetValue(WybranyDokumentKasyProperty);
            set => SetValue(WybranyDokumentKasyProperty, value);
        }

        [XmlIgnore]
        public DaneDokumentu PodgladDokumentuKasy
        {
            get => (DaneDokumentu)GetValue(PodgladDokumentuKasyProperty);
            set => SetValue(PodgladDokumentuKasyProperty, value);
        }

        /// <summary>
        /// Merges a batch into the cache by JPKID. A known document is updated in place, with force
        /// passed on. An unknown one is appended to both the visible collection and the index.
        /// Duplicate JPKIDs within one batch therefore yield one item, updated by each later entry.
        /// </summary>
        private void AktualizujDaneDokumentow(List<EcrDocumentInfo> list,
            bool force)
        {
            foreach (EcrDocumentInfo document in list)
            {
                DaneDokumentu item;
                if (dokumenty.TryGetValue(document.JPKID, out item))
                {
                    item.Update(document, force);
                    // After a forced update, the preview built by Prepare may no longer match the
                    // item, so it is dropped and must be requested again through
                    // PodgladWybranegoDokumentuKasy.
                    if (force && item == PodgladDokumentuKasy)
                    {
                        PodgladDokumentuKasy = null;
                    }
                }
                else
                {
                    item = new DaneDokumentu(document);
                    DostepneDokumentyKasy.Add(item);
                    dokumenty[document.JPKID] = item;
                }
            }
        }

        /// <summary>
        /// Shared body of the read and download commands. It uses the connection and login state
        /// left by WybierzKase and the login properties. It returns null only when another
        /// operation is running; otherwise it returns the operation's Message whether or not Run
        /// succeeded.
        /// </summary>
        private async Task<string> OdczytajDokumentyKasyAsync(bool force)
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new ReadEcrDocumentsExecute(Progress,
                        AdresPortKasy, NazwaUzytkownika, HasloDostepu,
                        NumerUnikatowy, force);
                    currentExecute = execute;
                    if (await execute.Run())
                    {
                        // Results are merged only on success, so a failed or cancelled run leaves
                        // the current list untouched.
                        AktualizujDaneDokumentow(execute.Result, force);
                    }
                    return execute.Message;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Passes force = false; PobierzDokumentyKasyAsync below is the same call with force =
        /// true.
        /// </summary>
        public async Task<string> OdczytajDokumentyKasyAsync()
        {
            return await OdczytajDokumentyKasyAsync(false);
        }

        public async Task<string> PobierzDokumentyKasyAsync()
        {
            return await OdczytajDokumentyKasyAsync(true);
        }

        /// <summary>
        /// Prepare is given the current NumerUnikatowy before the item becomes the preview. If
        /// Prepare throws, the exception is swallowed and PodgladDokumentuKasy keeps its previous
        /// value. With no selection, nothing happens.
        /// </summary>
        public void PodgladWybranegoDokumentuKasy()
        {
            if (WybranyDokumentKasy != null)
            {
                try
                {
                    WybranyDokumentKasy.Prepare(NumerUnikatowy);
                    PodgladDokumentuKasy = WybranyDokumentKasy;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region wybór dostępnych danych kas
        [XmlIgnore]
        public bool WyborBezPolaczenia
        {
            get => (bool)GetValue(WyborBezPolaczeniaProperty);
            set => SetValue(WyborBezPolaczeniaProperty, value);
        }

        [XmlIgnore]
        public ObservableCollection<string> DostepneKasyBezPolaczenia
        {
            get => (ObservableCollection<string>)
                GetValue(DostepneKasyBezPolaczeniaProperty);
            set => SetValue(DostepneKasyBezPolaczeniaProperty, value);
        }

        [XmlIgnore]
        public string WybranaKasaBezPolaczenia
        {
            get => (string)GetValue(WybranaKasaBezPolaczeniaProperty);
            set => SetValue(WybranaKasaBezPolaczeniaProperty, value);
        }

        /// <summary>
        /// Has no Busy check and does not clear currentExecute. The caller must already hold Busy
        /// and reset currentExecute itself, as OdswiezDostepneDaneKasAsync and
        /// SprawdzWskazanePolaczenieAsync do. It returns execute.Success even when Run reports
        /// false.
        /// </summary>
        private async Task<bool> OdswiezDostepneDaneKasProcAsync()
        {
            var execute = new SearchEcrDataExecute(Progress);
            currentExecute = execute;
            if (await execute.Run())
            {
                // The selection is captured before the list is replaced, because the new
                // collection may no longer bind to the old selected value.
                var wybrane = WybranaKasaBezPolaczenia;
                DostepneKasyBezPolaczenia = new ObservableCollection<string>(
                    execute.Results);
                // Keeps the previous choice if it is still listed, otherwise falls back to the
                // first entry. Example: previous "A", results ["B", "C"] selects "B". With an
                // empty result, neither branch runs and the old value stays.
                if (!string.IsNullOrEmpty(wybrane) &&
                    DostepneKasyBezPolaczenia.Contains(wybrane))
                {
                    WybranaKasaBezPolaczenia = wybrane;
                }
                else if (DostepneKasyBezPolaczenia.Count > 0)
                {
                    WybranaKasaBezPolaczenia = DostepneKasyBezPolaczenia[0];
                }
            }
            return execute.Success;
        }

        /// <summary>
        /// Returns null when busy, otherwise the success flag from the refresh.
        /// </summary>
        public async Task<bool?> OdswiezDostepneDaneKasAsync()
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    return await OdswiezDostepneDaneKasProcAsync();
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads documents stored for the current NumerUnikatowy rather than reading a device. They
        /// are merged with force = true, so matching cached items are overwritten and an affected
        /// preview is cleared.
        /// </summary>
        public async Task<bool?> OdczytajDostepneDaneKasyAsync()
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new ReadSavedDocumentsExecute(Progress,
                        NumerUnikatowy);
                    currentExecute = execute;
                    if (await execute.Run())
                    {
                        AktualizujDaneDokumentow(execute.Result, true);
                    }
                    return execute.Success;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects by identifier only, so WybierzKase sets NumerEwidencyjny, WersjaProgramu and
        /// AdresPortKasy to null. Operations that connect through AdresPortKasy therefore get no
        /// endpoint after this path. Selection happens before the Busy check inside
        /// OdczytajDostepneDaneKasyAsync, so it takes effect even when that call returns null.
        /// </summary>
        public async Task<bool?> WybierzKaseBezPolaczenia()
        {
            WybierzKase(WybranaKasaBezPolaczenia);
            return await OdczytajDostepneDaneKasyAsync();
        }
        #endregion

        #region wybór wskazanego połączenia
        [XmlIgnore]
        public bool WyborWskazanePolaczenie
        {
            get => (bool)GetValue(WyborWskazanePolaczenieProperty);
            set => SetValue(WyborWskazanePolaczenieProperty, value);
        }

        /// <summary>
        /// Unlike the neighboring selection properties, this one and the port below carry no
        /// XmlIgnore, so an XmlSerializer pass over this object includes them.
        /// </summary>
        public string AdresWskazanegoPolaczenia
        {
            get => (string)GetValue(AdresWskazanegoPolaczeniaProperty);
            set => SetValue(AdresWskazanegoPolaczeniaProperty, value);
        }

        public int PortWskazanegoPolaczenia
        {
            get => (int)GetValue(PortWskazanegoPolaczeniaProperty);
            set => SetValue(PortWskazanegoPolaczeniaProperty, value);
        }

        /// <summary>
        /// Queries the device at the typed address and port. On success it records the reply and
        /// makes that device active. The offline list is refreshed only when the device is not
        /// already in it; the refresh helper is called directly because Busy is already held here.
        /// </summary>
        public async Task<bool?> SprawdzWskazanePolaczenieAsync()
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new ReadEcrInfoExecute(Progress,
                        AdresWskazanegoPolaczenia, PortWskazanegoPolaczenia);
                    currentExecute = execute;
                    if (await execute.Run())
                    {
                        OdczytaneDaneKasy = execute.Result;
                        WybierzKase(execute.Result);
                        if (!DostepneKasyBezPolaczenia.Contains(
                            execute.Result.NumerUnikatowy))
                        {
                            // This replaces currentExecute with the refresh operation, so Cancel
                            // now reaches the refresh. The finally block below clears it either
                            // way.
                            await OdswiezDostepneDaneKasProcAsync();
                        }
                    }
                    return execute.Success;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }
        #endregion

        #region wybór wyszukanej kasy
        [XmlIgnore]
        public bool WyborWyszukaneKasy
        {
            get => (bool)GetValue(WyborWyszukaneKasyProperty);
            set => SetValue(WyborWyszukaneKasyProperty, value);
        }

        [XmlIgnore]
        public ObservableCollection<DaneKasy> DostepneKasyPoWyszukaniu
        {
            get => (ObservableCollection<DaneKasy>)
                GetValue(DostepneKasyPoWyszukaniuProperty);
            set => SetValue(DostepneKasyPoWyszukaniuProperty, value);
        }

        [XmlIgnore]
        public DaneKasy WybranaKasaPoWyszukaniu
        {
            get => (DaneKasy)GetValue(WybranaKasaPoWyszukaniuProperty);
            set => SetValue(WybranaKasaPoWyszukaniuProperty, value);
        }

        public int PortKasyPoWyszukaniu
        {
            get => (int)GetValue(PortKasyPoWyszukaniuProperty);
            set => SetValue(PortKasyPoWyszukaniuProperty, value);
        }

        /// <summary>
        /// timeout is passed to SearchEcrExecute together with a fixed 1000. On success the result
        /// list replaces the old collection.
        /// </summary>
        public async Task<bool?> WyszukajDostepneKasyAsync(int timeout)
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new SearchEcrExecute(Progress, timeout, 1000);
                    currentExecute = execute;
                    if (await execute.Run())
                    {
                        // The selection is matched by NumerUnikatowy, not by reference, because
                        // the search yields new DaneKasy objects. When the previous device is
                        // missing or nothing was selected, FirstOrDefault gives null and the
                        // selection is cleared. Unlike the offline list, there is no fallback to
                        // the first entry.
                        var wybrane = WybranaKasaPoWyszukaniu?.NumerUnikatowy;
                        DostepneKasyPoWyszukaniu =
                            new ObservableCollection<DaneKasy>(execute.Results);
                        WybranaKasaPoWyszukaniu =
                            DostepneKasyPoWyszukaniu.FirstOrDefault(
                                d => d.NumerUnikatowy == wybrane);
                    }
                    return execute.Success;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Requires WybranaKasaPoWyszukaniu to be non-null, since its Adres is read. It connects on
        /// PortKasyPoWyszukaniu, not on any port carried by the search result. Unlike
        /// SprawdzWskazanePolaczenieAsync, it does not refresh the offline list.
        /// </summary>
        public async Task<bool?> SprawdzWybranaKaseAsync()
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new ReadEcrInfoExecute(Progress,
                        WybranaKasaPoWyszukaniu.Adres,
                        PortKasyPoWyszukaniu);
                    currentExecute = execute;
                    if (await execute.Run())
                    {
                        OdczytaneDaneKasy = execute.Result;
                        WybierzKase(execute.Result);
                    }
                    return execute.Success;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }
        #endregion

        #region odczytane dane kasy
        [XmlIgnore]
        public DaneKasy OdczytaneDaneKasy
        {
            get => (DaneKasy)GetValue(OdczytaneDaneKasyProperty);
            set => SetValue(OdczytaneDaneKasyProperty, value);
        }

        [XmlIgnore]
        public string NumerUnikatowy
        {
            get => (string)GetValue(NumerUnikatowyProperty);
            set => SetValue(NumerUnikatowyProperty, value);
        }

        [XmlIgnore]
        public string NumerEwidencyjny
        {
            get => (string)GetValue(NumerEwidencyjnyProperty);
            set => SetValue(NumerEwidencyjnyProperty, value);
        }

        [XmlIgnore]
        public string WersjaProgramu
        {
            get => (string)GetValue(WersjaProgramuProperty);
            set => SetValue(WersjaProgramuProperty, value);
        }

        [XmlIgnore]
        public IPEndPoint AdresPortKasy
        {
            get => (IPEndPoint)GetValue(AdresPortKasyProperty);
            set => SetValue(AdresPortKasyProperty, value);
        }

        /// <summary>
        /// Copies all four values from the device reply, so AdresPortKasy comes from the reply's
        /// AdresPort.
        /// </summary>
        private void WybierzKase(DaneKasy daneKasy)
        {
            WybierzKase(daneKasy.NumerUnikatowy,
                daneKasy.NumerEwidencyjny,
                daneKasy.WersjaProgramu,
                daneKasy.AdresPort);
        }

        /// <summary>
        /// Makes a device active. Only a change of NumerUnikatowy discards the cached documents,
        /// the selection and the preview; reselecting the same device keeps them. The other three
        /// values are always overwritten, so omitted arguments become null.
        /// </summary>
        private void WybierzKase(string numerUnikatowy,
            string numerEwidencyjny = null,
            string wersjaProgramu = null,
            IPEndPoint adresPort = null)
        {
            if (NumerUnikatowy != numerUnikatowy)
            {
                //zmieniono kasę
                NumerUnikatowy = numerUnikatowy;
                dokumenty.Clear();
                DostepneDokumentyKasy.Clear();
                WybranyDokumentKasy = null;
                PodgladDokumentuKasy = null;
            }
            NumerEwidencyjny = numerEwidencyjny;
            WersjaProgramu = wersjaProgramu;
            AdresPortKasy = adresPort;
            // Ensures a per-device folder exists under Config.Instance.DataDir.
            // Directory.CreateDirectory does nothing when the folder is already there, so repeated
            // selection is harmless.
            Directory.CreateDirectory(Path.Combine(Config.Instance.DataDir,
                NumerUnikatowy));
        }
        #endregion

        #region dane logowania
        /// <summary>
        /// The login pair is passed to every operation that talks to a device. Neither property
        /// carries XmlIgnore, so both are included when this object goes through XmlSerializer.
        /// </summary>
        public string NazwaUzytkownika
        {
            get => (string)GetValue(NazwaUzytkownikaProperty);
            set => SetValue(NazwaUzytkownikaProperty, value);
        }

        public string HasloDostepu
        {
            get => (string)GetValue(HasloDostepuProperty);
            set => SetValue(HasloDostepuProperty, value);
        }
        #endregion

        #region baza towarowa
        public BazaTowarowa BazaTowarowa
        {
            get => (BazaTowarowa)GetValue(BazaTowarowaProperty);
            set => SetValue(BazaTowarowaProperty, value);
        }

        /// <summary>
        /// Builds a new BazaTowarowa from the downloaded groups and items only on success. A failed
        /// run keeps the current database. The returned Message describes the outcome either way.
        /// </summary>
        public async Task<string> PobierzBazeTowarowaAsync()
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new ReadEcrDatabaseExecute(Progress,
                        AdresPortKasy, NazwaUzytkownika, HasloDostepu);
                    currentExecute = execute;
                    if (await execute.Run())
                    {
                        this.BazaTowarowa = new BazaTowarowa(
                            execute.Groups, execute.Items);
                    }
                    return execute.Message;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the current BazaTowarowa. The bool from Run is ignored, and the caller learns the
        /// outcome only from Message.
        /// </summary>
        public async Task<string> WyslijBazeTowarowaAsync()
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new WriteEcrDatabaseExecute(Progress,
                        AdresPortKasy, NazwaUzytkownika, HasloDostepu,
                        this.BazaTowarowa);
                    currentExecute = execute;
                    await execute.Run();
                    return execute.Message;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }
        #endregion

        #region pomocnicze
        [XmlIgnore]
        public Kategoria WybranaKategoria
        {
            get => (Kategoria)GetValue(WybranaKategoriaProperty);
            set => SetValue(WybranaKategoriaProperty, value);
        }

        [XmlIgnore]
        public Grupa WybranaGrupaKategorii
        {
            get => (Grupa)GetValue(WybranaGrupaKategoriiProperty);
            set => SetValue(WybranaGrupaKategoriiProperty, value);
        }

        [XmlIgnore]
        public Towar WybranyTowarGrupy
        {
            get => (Towar)GetValue(WybranyTowarGrupyProperty);
            set => SetValue(WybranyTowarGrupyProperty, value);
        }

        /// <summary>
        /// The removal helpers below are no-ops when the relevant selection or list is null. The
        /// selections themselves are left as they are after removal.
        /// </summary>
        public void UsunKategorie()
		{
			if (WybranaKategoria != null)
			{
                this.BazaTowarowa.UsunKategorie(WybranaKategoria);
			}
		}

		public void UsunGrupe()
		{
			if (WybranaGrupaKategorii != null)
			{
                this.BazaTowarowa.UsunGrupe(WybranaGrupaKategorii);
			}
		}

		/// <summary>
		/// Removes only the link between the selected group and product, through the group.
		/// UsunGrupeTowaru further down removes a link from the product side.
		/// </summary>
		public void UsunTowarGrupy()
		{
			if ((WybranaGrupaKategorii != null) &&
                (WybranyTowarGrupy != null))
			{
                WybranaGrupaKategorii.UsunPowiazanie(WybranyTowarGrupy);
			}
		}

        public void UsunTowaryGrupy(List<Towar> towary)
        {
            if ((WybranaGrupaKategorii != null) && (towary != null))
            {
                foreach (Towar towar in towary)
                {
                    WybranaGrupaKategorii.UsunPowiazanie(towar);
                }
            }
        }

        [XmlIgnore]
        public Towar WybranyTowar
        {
            get => (Towar)GetValue(WybranyTowarProperty);
            set => SetValue(WybranyTowarProperty, value);
        }

        [XmlIgnore]
        public KodDodatkowy WybranyKodDodatkowyTowaru
        {
            get => (KodDodatkowy)GetValue(WybranyKodDodatkowyTowaruProperty);
            set => SetValue(WybranyKodDodatkowyTowaruProperty, value);
        }

        [XmlIgnore]
        public Grupa WybranaGrupaTowaru
        {
            get => (Grupa)GetValue(WybranaGrupaTowaruProperty);
            set => SetValue(WybranaGrupaTowaruProperty, value);
        }

        public void UsunTowar()
        {
            if (WybranyTowar != null)
            {
                this.BazaTowarowa.UsunTowar(WybranyTowar);
            }
        }

        /// <summary>
        /// Each entry is removed through BazaTowarowa one at a time. An entry the database does not
        /// contain is handled by UsunTowar itself.
        /// </summary>
        public void UsunTowary(List<Towar> towary)
        {
            if (towary != null)
            {
                foreach (Towar towar in towary)
                {
                    this.BazaTowarowa.UsunTowar(towar);
                }
            }
        }

        public void UsunKodDodatkowy()
        {
            if (WybranyKodDodatkowyTowaru != null)
            {
                this.BazaTowarowa.UsunKodDodatkowy(WybranyKodDodatkowyTowaru);
            }
        }

        public void UsunKodyDodatkowe(List<KodDodatkowy> kody)
        {
            if (kody != null)
            {
                foreach (KodDodatkowy kod in kody)
                {
                    this.BazaTowarowa.UsunKodDodatkowy(kod);
                }
            }
        }

        /// <summary>
        /// Mirror of UsunTowarGrupy: the link is removed through the selected product's
        /// UsunPowiazanie.
        /// </summary>
        public void UsunGrupeTowaru()
        {
            if ((WybranyTowar != null) &&
                (WybranaGrupaTowaru != null))
            {
                WybranyTowar.UsunPowiazanie(WybranaGrupaTowaru);
            }
        }

        public void UsunGrupyTowaru(List<Grupa> grupy)
        {
            if ((WybranyTowar != null) && (grupy != null))
            {
                foreach (Grupa grupa in grupy)
                {
                    WybranyTowar.UsunPowiazanie(grupa);
                }
            }
        }
        #endregion

        #region obraz nagłówka
        [XmlIgnore]
        public BitmapSource ObrazOryginalny
        {
            get => (BitmapSource)GetValue(ObrazOryginalnyProperty);
            set => SetValue(ObrazOryginalnyProperty, value);
        }

        [XmlIgnore]
        public BitmapSource ObrazNaglowka
        {
            get => (BitmapSource)GetValue(ObrazNaglowkaProperty);
            set => SetValue(ObrazNaglowkaProperty, value);
        }

        [XmlIgnore]
        public double SzerokoscObrazu
        {
            get => (double)GetValue(SzerokoscObrazuProperty);
            set => SetValue(SzerokoscObrazuProperty, value);
        }

        [XmlIgnore]
        public double WysokoscObrazu
        {
            get => (double)GetValue(WysokoscObrazuProperty);
            set => SetValue(WysokoscObrazuProperty, value);
        }

        public bool ZmniejszObraz
        {
            get => (bool)GetValue(ZmniejszObrazProperty);
            set => SetValue(ZmniejszObrazProperty, value);
        }

        public bool PowiekszObraz
        {
            get => (bool)GetValue(PowiekszObrazProperty);
            set => SetValue(PowiekszObrazProperty, value);
        }

        public double SkalujObraz
        {
            get => (double)GetValue(SkalujObrazProperty);
            set => SetValue(SkalujObrazProperty, value);
        }

        public bool AktywnaGrafika
        {
            get => (bool)GetValue(AktywnaGrafikaProperty);
            set => SetValue(AktywnaGrafikaProperty, value);
        }

        public string NazwaGrafiki
        {
            get => (string)GetValue(NazwaGrafikiProperty);
            set => SetValue(NazwaGrafikiProperty, value);
        }

        /// <summary>
        /// new Uri(file) needs an absolute path or URI; a relative path makes the Uri constructor
        /// throw UriFormatException. The resulting BitmapImage goes to the BitmapSource overload,
        /// because BitmapSource is the more specific match.
        /// </summary>
        public void UstawObrazOryginalny(string file)
        {
            BitmapSource obraz = new BitmapImage(new Uri(file));
            UstawObrazOryginalny(obraz);
        }

        /// <summary>
        /// Sizes the target from Width and Height, which are device-independent units. For an image
        /// whose DPI is not 96, the rendered bitmap therefore differs in pixel count from the
        /// source. The white rectangle drawn first turns transparent areas white before the later
        /// black-and-white conversion. A null image leaves everything unchanged.
        /// </summary>
        public void UstawObrazOryginalny(ImageSource obraz)
        {
            if (obraz != null)
            {
                var visual = new DrawingVisual();
                var context = visual.RenderOpen();
                var rect = new Rect(0, 0, obraz.Width, obraz.Height);
                context.DrawRectangle(Brushes.White, null, rect);
                context.DrawImage(obraz, rect);
                context.Close();
                var bitmap = new RenderTargetBitmap(
                    (int)obraz.Width, (int)obraz.Height,
                    96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                ObrazOryginalny = bitmap;
                GenerujObrazNaglowka();
            }
        }

        /// <summary>
        /// Same flattening as the ImageSource overload, but sized from PixelWidth and PixelHeight.
        /// At 96 DPI the output has exactly the source's pixel count, and DrawImage stretches the
        /// source to fill that rectangle.
        /// </summary>
        public void UstawObrazOryginalny(BitmapSource obraz)
        {
            if (obraz != null)
            {
                var visual = new DrawingVisual();
                var context = visual.RenderOpen();
                var rect = new Rect(0, 0, obraz.PixelWidth, obraz.PixelHeight);
                context.DrawRectangle(Brushes.White, null, rect);
                context.DrawImage(obraz, rect);
                context.Close();
                var bitmap = new RenderTargetBitmap(
                    obraz.PixelWidth, obraz.PixelHeight,
                    96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                ObrazOryginalny = bitmap;
                GenerujObrazNaglowka();
            }
        }

        /// <summary>
        /// Fits the longer side toward 384 pixels, then applies SkalujObraz as a percentage.
        /// Example: a 768x300 image with ZmniejszObraz set and SkalujObraz 100 gives scale = 100 *
        /// 384 / 768 = 50, so the result is 384x150. With SkalujObraz 150 the scale is 75, giving
        /// 576x225, which the crop then cuts to 384x225 from the top-left corner. When the flag
        /// matching the size does not apply, SkalujObraz is used unchanged.
        /// </summary>
        public void GenerujObrazNaglowka()
        {
            int originalWidth, originalHeight;
            double scale = SkalujObraz;

            if (ObrazOryginalny != null)
            {
                originalWidth = ObrazOryginalny.PixelWidth;
                originalHeight = ObrazOryginalny.PixelHeight;

                // A square image takes this branch, so it is fitted by width. With both
                // ZmniejszObraz and PowiekszObraz set, any long side other than 384 is rescaled. A
                // portrait 200x500 with ZmniejszObraz gives scale 76.8, or about 154x384.
                if (originalWidth >= originalHeight)
                {
                    if ((ZmniejszObraz && originalWidth > 384) ||
                        (PowiekszObraz && originalWidth < 384))
                    {
                        scale = scale * 384 / originalWidth;
                    }
                }
                else
                {
                    if ((ZmniejszObraz && originalHeight > 384) ||
                        (PowiekszObraz && originalHeight < 384))
                    {
                        scale = scale * 384 / originalHeight;
                    }
                }

                Transform transform = new ScaleTransform(
                    scale / 100.0, scale / 100.0);
                BitmapSource scaledImage = new TransformedBitmap(
                    ObrazOryginalny, transform);

                // The crop keeps at most 384 pixels in each direction, measured from the top-left.
                // This holds even when SkalujObraz pushes the scaled image past 384.
                Int32Rect rect = new Int32Rect(0, 0,
                    Math.Min(scaledImage.PixelWidth, 384),
                    Math.Min(scaledImage.PixelHeight, 384));

                BitmapSource croppedImage = new CroppedBitmap(scaledImage, rect);
                // The final bitmap uses the BlackWhite pixel format with a 0.5 alpha threshold.
                // The stored width and height are read back from it, so they match what is sent.
                // When ObrazOryginalny is null, the previous ObrazNaglowka and its sizes are kept.
                ObrazNaglowka = new FormatConvertedBitmap(
                    croppedImage, PixelFormats.BlackWhite, null, 0.5);
                SzerokoscObrazu = ObrazNaglowka.PixelWidth;
                WysokoscObrazu = ObrazNaglowka.PixelHeight;
            }
        }

        /// <summary>
        /// Expects ObrazNaglowka to have been generated, since its bytes come from GetBytes. That
        /// call runs inside the try after Busy is set, so an exception there still resets Busy
        /// through the finally block. As with the database upload, only Message reports the
        /// outcome.
        /// </summary>
        public async Task<string> WyslijGrafikeAsync()
        {
            if (!Busy)
            {
                try
                {
                    Busy = true;
                    var execute = new WriteEcrGraphExecute(Progress,
                        AdresPortKasy, NazwaUzytkownika, HasloDostepu,
                        NazwaGrafiki, ObrazNaglowka.GetBytes(), AktywnaGrafika);
                    currentExecute = execute;
                    await execute.Run();
                    return execute.Message;
                }
                finally
                {
                    currentExecute = null;
                    Busy = false;
                }
            }
            return null;
        }
        #endregion
        #endregion

        #region ISerializable implementation
        /// <summary>
        /// Each hook forwards to the current BazaTowarowa, so the database must be non-null. It is
        /// created in the constructor and replaced only with new instances.
        /// </summary>
        public void BeforeSerialization()
        {
            this.BazaTowarowa.BeforeSerialization();
        }

        public void AfterSerialization()
        {
            this.BazaTowarowa.AfterSerialization();
        }

        public void AfterDeserialization()
        {
            this.BazaTowarowa.AfterDeserialization();
        }
        #endregion
    }
}

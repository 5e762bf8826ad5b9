/*
 * Acts as the code-behind of the main WPF window and sends each menu, button, double-click and
 * drag event to the AppData instance held in the data field, which is also the window's
 * DataContext. That AppData is read from a fixed relative XML file when the window loads, replaced
 * on New or Open, and written back on Save and on close. Asynchronous operations go through the
 * ExecuteAsync overloads, which turn exceptions and returned error strings into message boxes.
 * File dialogs share one remembered folder, and list selections are cached in fields so that the
 * delete buttons and drag-and-drop can act on them later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;

namespace ObveNor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Current application state. It is replaced wholesale on load, New and Open, and each
        /// replacement is also assigned to DataContext so that bindings follow the new instance.
        /// </summary>
        private AppData data;
        /// <summary>
        /// Path of the file that Save writes to. It is null after New or after a failed startup
        /// load, so that the next Save asks for a path the way Save As does.
        /// </summary>
        private string dataFile;
        /// <summary>
        /// Relative name, so it resolves against the process's current directory both at load and
        /// at close.
        /// </summary>
        private const string AppDataFileName = "ObveNor.data";

        /// <summary>
        /// The open and save dialogs are created lazily and then reused, so their options are set
        /// once and only filter, title, file name and folder change per call.
        /// </summary>
        private Microsoft.Win32.OpenFileDialog openFileDialog;
        private Microsoft.Win32.SaveFileDialog saveFileDialog;
        /// <summary>
        /// Last folder chosen in any open or save dialog. Because it is shared, picking an image
        /// file also moves the starting folder of the next database or data-file dialog.
        /// </summary>
        private string fileDialogPath;
        private const string databaseExtension = "xml";
        private const string databaseFilters = "Plik bazy towarowej (*.xml)|*.xml|Wszystkie pliki (*.*)|*.*";
        private const string openDatabaseTitle = "Otwórz plik bazy towarowej";
        private const string saveDatabaseTitle = "Zapisz plik bazy towarowej";
        private const string graphicsFilters = "Pliki obrazów (bmp,gif,jpg,png)|*.bmp;*.gif;*.jpg;*.png|Wszystkie pliki (*.*)|*.*";
        private const string openGraphicsTitle = "Otwórz plik obrazu";
        private const string appdataExtension = "xml";
        private const string appdataFilters = "Plik danych programu (*.xml)|*.xml|Wszystkie pliki (*.*)|*.*";
        private const string openAppdataTitle = "Otwórz plik danych programu";
        private const string saveAppdataTitle = "Zapisz plik danych programu";
        private const string documentExtension = "txt";
        private const string documentFilters = "Plik tekstowy (*.txt)|*.txt|Wszystkie pliki (*.*)|*.*";
        private const string saveDocumentTitle = "Zapisz podgląd dokumentu";

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the shared open dialog and returns the chosen full path, or null on cancel. On
        /// success it stores the file's folder so the next dialog starts there. Setting FileName to
        /// an empty string keeps the previous pick from being prefilled.
        /// </summary>
        private string OpenFile(string filter, string title)
        {
            if (fileDialogPath == null)
            {
                fileDialogPath = Environment.CurrentDirectory;
            }
            if (openFileDialog == null)
            {
                openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    AddExtension = false,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = false,
                    ShowReadOnly = true,
                };
            }
            openFileDialog.Filter = filter;
            openFileDialog.Title = title;
            openFileDialog.FileName = "";
            openFileDialog.InitialDirectory = fileDialogPath;
            if (openFileDialog.ShowDialog() == true)
            {
                fileDialogPath = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                return openFileDialog.FileName;
            }
            return null;
        }
        /// <summary>
        /// Save counterpart of OpenFile. With AddExtension and DefaultExt, a typed name like "baza"
        /// comes back as "baza.xml" for the database filter. OverwritePrompt makes the dialog
        /// itself confirm replacing an existing file, and the result is null on cancel.
        /// </summary>
        private string SaveFile(string defExt, string filter, string title)
        {
            if (fileDialogPath == null)
            {
                fileDialogPath = Environment.CurrentDirectory;
            }
            if (saveFileDialog == null)
            {
                saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    AddExtension = true,
                    CheckFileExists = false,
                    CheckPathExists = true,
                    CreatePrompt = false,
                    OverwritePrompt = true,
                };
            }
            saveFileDialog.DefaultExt = defExt;
            saveFileDialog.Filter = filter;
            saveFileDialog.Title = title;
            saveFileDialog.FileName = "";
            saveFileDialog.InitialDirectory = fileDialogPath;
            if (saveFileDialog.ShowDialog() == true)
            {
                fileDialogPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                return saveFileDialog.FileName;
            }
            return null;
        }
        private string OpenDatabaseFile()
        {
            return OpenFile(databaseFilters, openDatabaseTitle);
        }
        private string SaveDatabaseFile()
        {
            return SaveFile(databaseExtension, databaseFilters, saveDatabaseTitle);
        }
        private string OpenGraphicsFile()
        {
            return OpenFile(graphicsFilters, openGraphicsTitle);
        }
        private string OpenAppdataFile()
        {
            return OpenFile(appdataFilters, openAppdataTitle);
        }
        private string SaveAppdataFile()
        {
            return SaveFile(appdataExtension, appdataFilters, saveAppdataTitle);
        }
        private string SaveDocumentFile()
        {
            return SaveFile(documentExtension, documentFilters, saveDocumentTitle);
        }

        /// <summary>
        /// Startup load. Any failure to read the default file, including a missing file, falls back
        /// to an empty AppData. DataContext is set in finally so the window is bound in both cases,
        /// and Init is awaited only after binding.
        /// </summary>
        private async void MainLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                data = XmlHelper.Deserialize<AppData>(AppDataFileName);
            }
            catch
            {
                data = new AppData();
            }
            finally
            {
                this.DataContext = data;
            }
            await data.Init();
        }
        /// <summary>
        /// Blocks closing while AppData reports Busy, so the state saved in MainClosed is never
        /// written in the middle of a running operation.
        /// </summary>
        private void MainClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = data.Busy;
        }
        /// <summary>
        /// Writes the current state to the fixed default file on close, whichever file it was
        /// opened from. Write errors are ignored here because the window is already closed.
        /// </summary>
        private void MainClosed(object sender, EventArgs e)
        {
            try
            {
                XmlHelper.Serialize(data, AppDataFileName);
            }
            catch
            {
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            data.Cancel();
        }
        private async void PlikNowyMenuClick(object sender, RoutedEventArgs e)
        {
            // Unlike Open, this path does not catch exceptions, so an exception from Init is not
            // turned into a message box here.
            data = new AppData();
            dataFile = null;
            this.DataContext = data;
            await data.Init();
        }
        /// <summary>
        /// Only a chosen path is loaded. If deserialization throws, the message is shown and data,
        /// dataFile and DataContext stay as they were, because they are assigned only after a
        /// successful read.
        /// </summary>
        private async void PlikOtworzMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = OpenAppdataFile();
                if (path != null)
                {
                    data = XmlHelper.Deserialize<AppData>(path);
                    dataFile = path;
                    this.DataContext = data;
                    // As at startup and after New, the opened state runs its Init once bound.
                    await data.Init();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Save writes straight to the remembered file. Without one it asks for a path and
        /// remembers it only after the write has succeeded, so a failed write leaves the next Save
        /// still prompting.
        /// </summary>
        private void PlikZapiszMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataFile != null)
                {
                    XmlHelper.Serialize(data, dataFile);
                }
                else
                {
                    var path = SaveAppdataFile();
                    if (path != null)
                    {
                        XmlHelper.Serialize(data, path);
                        dataFile = path;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Always prompts. A successful write makes the new path the target for later Saves.
        /// </summary>
        private void PlikZapiszJakoMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = SaveAppdataFile();
                if (path != null)
                {
                    XmlHelper.Serialize(data, path);
                    dataFile = path;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void PlikWyjdzMenuClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The menu handlers from here on and the button handlers further down call the same
        /// AppData members, so a change to one entry point usually needs the same change in its
        /// twin.
        /// </summary>
        private async void PolaczenieOdswiezMenuClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.OdswiezDostepneDaneKasAsync);
        }
        private async void PolaczenieWybierzMenuClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.WybierzKaseBezPolaczenia);
        }
        private async void PolaczeniePolaczWskazanaMenuClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.SprawdzWskazanePolaczenieAsync);
        }
        private async void PolaczenieWyszukajMenuClick(object sender, RoutedEventArgs e)
        {
            // The fixed argument 5000 is passed through the int overload of ExecuteAsync
            // unchanged.
            await ExecuteAsync(data.WyszukajDostepneKasyAsync, 5000);
        }
        private async void PolaczeniePolaczWybranaMenuClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.SprawdzWybranaKaseAsync);
        }
        private void BazaNowaMenuClick(object sender, RoutedEventArgs e)
        {
            data.NowaBazaTowarowa();
        }
        private void BazaOtworzMenuClick(object sender, RoutedEventArgs e)
        {
            OtworzBazeTowarowa();
        }
        private void BazaZapiszMenuClick(object sender, RoutedEventArgs e)
        {
            ZapiszBazeTowarowa();
        }
        private async void BazaPobierzMenuClick(object sender, RoutedEventArgs e)
        {
            await PobierzBazeTowarowa();
        }
        private async void BazaWyslijMenuClick(object sender, RoutedEventArgs e)
        {
            await WyslijBazeTowarowa();
        }
        private void GrafikaWybierzMenuClick(object sender, RoutedEventArgs e)
        {
            ObrazOryginalnyWybierz();
        }
        private void GrafikaZastosujMenuClick(object sender, RoutedEventArgs e)
        {
            data.GenerujObrazNaglowka();
        }
        private async void GrafikaWyslijMenuClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.WyslijGrafikeAsync);
        }
        private async void DokumentyOdczytajMenuClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.OdczytajDokumentyKasyAsync);
        }
        private async void DokumentyPobierzMenuClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.PobierzDokumentyKasyAsync);
        }

        /// <summary>
        /// Wrapper for operations that return bool?. It passes the operation's own result through.
        /// On an exception it shows the message as an error and returns null, so callers can tell a
        /// crash (null) apart from an explicit false.
        /// </summary>
        private async Task<bool?> ExecuteAsync(Func<Task<bool?>> action)
        {
            try
            {
                return await action.Invoke();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
        /// <summary>
        /// Same as the overload above, but it forwards a single int argument to the operation.
        /// </summary>
        private async Task<bool?> ExecuteAsync(Func<int, Task<bool?>> action, int param)
        {
            try
            {
                return await action.Invoke(param);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
        /// <summary>
        /// Wrapper for operations that report problems as text. A null or empty string counts as
        /// success and gives true. A string such as "brak połączenia" is shown as a warning and
        /// gives false. A thrown exception is shown as an error and gives null.
        /// </summary>
        private async Task<bool?> ExecuteAsync(Func<Task<string>> action)
        {
            try
            {
                var error = await action.Invoke();
                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
        /// <summary>
        /// Shared by the menu item and the button. The dialog is shown first, and AppData is asked
        /// to read only when a path was picked.
        /// </summary>
        private void OtworzBazeTowarowa()
        {
            try
            {
                var path = OpenDatabaseFile();
                if (path != null)
                {
                    data.OtworzBazeTowarowa(path);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Always prompts for a path. The database keeps no remembered file the way dataFile does
        /// for application data.
        /// </summary>
        private void ZapiszBazeTowarowa()
        {
            try
            {
                var path = SaveDatabaseFile();
                if (path != null)
                {
                    data.ZapiszBazeTowarowa(path);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private async Task PobierzBazeTowarowa()
        {
            await ExecuteAsync(data.PobierzBazeTowarowaAsync);
        }
        private async Task WyslijBazeTowarowa()
        {
            await ExecuteAsync(data.WyslijBazeTowarowaAsync);
        }
        private void OtworzBazeTowarowaButtonClick(object sender, RoutedEventArgs e)
        {
            OtworzBazeTowarowa();
        }
        private void ZapiszBazeTowarowaButtonClick(object sender, RoutedEventArgs e)
        {
            ZapiszBazeTowarowa();
        }
        private async void PobierzBazeTowarowaButtonClick(object sender, RoutedEventArgs e)
        {
            await PobierzBazeTowarowa();
        }
        private async void WyslijBazeTowarowaButtonClick(object sender, RoutedEventArgs e)
        {
            await WyslijBazeTowarowa();
        }
        private async void OdswiezDostepneDaneKasButtonClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.OdswiezDostepneDaneKasAsync);
        }
        private async void WybierzKaseBezPolaczeniaButtonClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.WybierzKaseBezPolaczenia);
        }
        private async void SprawdzWskazanePolaczenieButtonClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.SprawdzWskazanePolaczenieAsync);
        }
        private async void WyszukajDostepneKasyButtonClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.WyszukajDostepneKasyAsync, 5000);
        }
        private async void SprawdzWybranaKaseButtonClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.SprawdzWybranaKaseAsync);
        }
        private async void WyszukanaKasaDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await ExecuteAsync(data.SprawdzWybranaKaseAsync);
        }
        /// <summary>
        /// Add and edit both use KategoriaWindow and both store the result through
        /// ZapiszDaneKategorii. Only the constructor argument differs: the whole database for a new
        /// entry, the selected entry for an edit. Nothing is stored unless the dialog returns true.
        /// </summary>
        private void DodajKategorie()
        {
            var window = new KategoriaWindow(data.BazaTowarowa)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneKategorii(window.Dane);
            }
        }
        private void DodajKategorieButtonClick(object sender, RoutedEventArgs e)
        {
            DodajKategorie();
        }
        private void ZmienKategorie()
        {
            var window = new KategoriaWindow(data.WybranaKategoria)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneKategorii(window.Dane);
            }
        }
        private void ZmienKategorieButtonClick(object sender, RoutedEventArgs e)
        {
            ZmienKategorie();
        }
        private void WybranaKategoriaDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ZmienKategorie();
        }
        /// <summary>
        /// Removal runs only after an explicit Yes. Any other answer leaves the data untouched.
        /// </summary>
        private void UsunKategorie()
        {
            if (MessageBox.Show("Czy na pewno chcesz usunąć wybraną kategorię, jej grupy i powiązania?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                data.UsunKategorie();
            }
        }
        private void UsunKategorieButtonClick(object sender, RoutedEventArgs e)
        {
            UsunKategorie();
        }
        /// <summary>
        /// The new group's dialog is given the selected category. Editing passes the selected group
        /// instead, and both save through ZapiszDaneGrupy.
        /// </summary>
        private void DodajGrupeKategorii()
        {
            var window = new GrupaWindow(data.WybranaKategoria)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneGrupy(window.Dane);
            }
        }
        private void DodajGrupeKategoriiButtonClick(object sender, RoutedEventArgs e)
        {
            DodajGrupeKategorii();
        }
        private void ZmienGrupeKategorii()
        {
            var window = new GrupaWindow(data.WybranaGrupaKategorii)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneGrupy(window.Dane);
            }
        }
        private void ZmienGrupeKategoriiButtonClick(object sender, RoutedEventArgs e)
        {
            ZmienGrupeKategorii();
        }
        private void WybranaGrupaKategoriiDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ZmienGrupeKategorii();
        }
        private void UsunGrupeKategorii()
        {
            if (MessageBox.Show("Czy na pewno chcesz usunąć wybraną grupę i jej powiązania?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                data.UsunGrupe();
            }
        }
        private void UsunGrupeKategoriiButtonClick(object sender, RoutedEventArgs e)
        {
            UsunGrupeKategorii();
        }
        /// <summary>
        /// Offers a Move effect only for the payload type that TowaryGrupyMouseMove puts on the
        /// drag. Any other data leaves the effect unchanged.
        /// </summary>
        private void GrupyKategoriiDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(List<Towar>)))
            {
                e.Effects = DragDropEffects.Move;
            }
        }
        /// <summary>
        /// Moves dragged items from the selected group to the group under the drop point.
        /// ItemIndexFromPosition gives the hit row, and a negative index means the drop landed
        /// outside any row. The index is used directly in WybranaKategoria.Grupy, so the list
        /// view's row order must match that collection. Dropping on the source group does nothing.
        /// </summary>
        private void GrupyKategoriiDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(List<Towar>)))
            {
                var listView = (ListView)sender;
                var p = e.GetPosition(listView);
                var index = listView.ItemIndexFromPosition(p);
                if (index >= 0)
                {
                    var grupa = data.WybranaKategoria.Grupy[index];
                    if (grupa != data.WybranaGrupaKategorii)
                    {
                        var towary = (e.Data.GetData(typeof(List<Towar>)) as List<Towar>);
                        // Each item is unlinked from the source and linked to the target, and the
                        // target is sorted once after the whole batch rather than per item.
                        foreach (var towar in towary)
                        {
                            data.WybranaGrupaKategorii.UsunPowiazanie(towar);
                            grupa.DodajPowiazanie(towar);
                        }
                        grupa.SortujTowary();
                    }
                }
            }
        }
        /// <summary>
        /// Adds the items picked in the selection dialog to the selected group. Items already
        /// linked are skipped through Contains to avoid duplicate links, and sorting happens once
        /// at the end.
        /// </summary>
        private void DodajTowarGrupy()
        {
            var window = new WyborTowaruWindow(data.BazaTowarowa, data.WybranaGrupaKategorii)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                foreach (Towar towar in window.WybraneTowary)
                {
                    if (!data.WybranaGrupaKategorii.PowiazaneTowary.Contains(towar))
                    {
                        data.WybranaGrupaKategorii.DodajPowiazanie(towar);
                    }
                }
                data.WybranaGrupaKategorii.SortujTowary();
            }
        }
        private void DodajTowarGrupyButtonClick(object sender, RoutedEventArgs e)
        {
            DodajTowarGrupy();
        }
        /// <summary>
        /// Keeps a snapshot of the selection for the delete button. The field stays null until the
        /// list raises its first SelectionChanged.
        /// </summary>
        private void WybraneTowaryGrupyChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;
            wybraneTowaryGrupy = listView.SelectedItems.Cast<Towar>().ToList();
        }
        private void UsunTowaryGrupy(List<Towar> towary)
        {
            if (MessageBox.Show("Czy na pewno chcesz usunąć powiązanie wybranych towarów z grupą?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                data.UsunTowaryGrupy(towary);
            }
        }
        private void UsunTowarGrupyButtonClick(object sender, RoutedEventArgs e)
        {
            UsunTowaryGrupy(wybraneTowaryGrupy);
        }
        /// <summary>
        /// Selection snapshots and drag state for the group's item list. The start point is in
        /// window coordinates because GetPosition(null) is used both here and in MouseMove.
        /// </summary>
        private List<Towar> wybraneTowaryGrupy;
        private Point towaryGrupyDragStart;
        private List<Towar> towaryGrupyDragItems;
        /// <summary>
        /// Records the press position and the selection at press time. The preview event runs
        /// before the list view handles the click, so a press on a selected row can still drag the
        /// whole multi-selection even if the click would reduce it to one row.
        /// </summary>
        private void TowaryGrupyPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listView = (ListView)sender;
            towaryGrupyDragStart = e.GetPosition(null);
            towaryGrupyDragItems = listView.SelectedItems.Count > 0 ? listView.SelectedItems.Cast<Towar>().ToList() : null;
        }
        /// <summary>
        /// Starts a drag once the pointer has moved past the system drag threshold with the left
        /// button held. For example, with a press at (100, 50), a move to (103, 50) and a minimum
        /// distance of 4, |−3| is not greater than 4, so no drag begins. The comparison is strict,
        /// so reaching the threshold exactly is not enough.
        /// </summary>
        private void TowaryGrupyMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(null);
            var diff = towaryGrupyDragStart - position;
            try
            {
                if (towaryGrupyDragItems != null && e.LeftButton == MouseButtonState.Pressed)
                {
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        var listView = (ListView)sender;
                        // Restores the selection captured at press time, so the items being
                        // dragged stay highlighted.
                        listView.SelectedItems.Clear();
                        foreach (var item in this.towaryGrupyDragItems)
                        {
                            listView.SelectedItems.Add(item);
                        }
                        // This local named data is the drag payload and hides the AppData field
                        // inside this block. It is keyed by the same List<Towar> type that
                        // GrupyKategoriiDragOver and GrupyKategoriiDrop check for.
                        var data = new DataObject(typeof(List<Towar>), this.towaryGrupyDragItems);
                        DragDrop.DoDragDrop(listView, data, DragDropEffects.Move);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Follows the same add and edit pattern as categories. A new item gets the database and an
        /// edit gets the selected item, and both save through ZapiszDaneTowaru only on a true
        /// dialog result.
        /// </summary>
        private void DodajTowar()
        {
            var window = new TowarWindow(data.BazaTowarowa)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneTowaru(window.Dane);
            }
        }
        private void DodajTowarButtonClick(object sender, RoutedEventArgs e)
        {
            DodajTowar();
        }
        private void ZmienTowar()
        {
            var window = new TowarWindow(data.WybranyTowar)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneTowaru(window.Dane);
            }
        }
        private void ZmienTowarButtonClick(object sender, RoutedEventArgs e)
        {
            ZmienTowar();
        }
        private void WybranyTowarDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ZmienTowar();
        }
        /// <summary>
        /// Cached selection for UsunTowarButtonClick. It is null until the list raises its first
        /// SelectionChanged.
        /// </summary>
        private void WybraneTowaryChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;
            wybraneTowary = listView.SelectedItems.Cast<Towar>().ToList();
        }
        private void UsunTowary(List<Towar> towary)
        {
            if (MessageBox.Show("Czy na pewno chcesz usunąć wybrane towary i wszystkie powiązania?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                data.UsunTowary(towary);
            }
        }
        private void UsunTowarButtonClick(object sender, RoutedEventArgs e)
        {
            UsunTowary(wybraneTowary);
        }
        private List<Towar> wybraneTowary;
        /// <summary>
        /// An extra code is created against the selected item and edited through the selected code.
        /// Both paths store through ZapiszDaneKoduDodatkowego.
        /// </summary>
        private void DodajKodDodatkowyTowaru()
        {
            var window = new KodDodatkowyWindow(data.WybranyTowar)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneKoduDodatkowego(window.Dane);
            }
        }
        private void DodajKodDodatkowyTowaruButtonClick(object sender, RoutedEventArgs e)
        {
            DodajKodDodatkowyTowaru();
        }
        private void ZmienKodDodatkowyTowaru()
        {
            var window = new KodDodatkowyWindow(data.WybranyKodDodatkowyTowaru)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.BazaTowarowa.ZapiszDaneKoduDodatkowego(window.Dane);
            }
        }
        private void ZmienKodDodatkowyTowaruButtonClick(object sender, RoutedEventArgs e)
        {
            ZmienKodDodatkowyTowaru();
        }
        private void WybranyKodDodatkowyTowaruDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ZmienKodDodatkowyTowaru();
        }
        private void WybraneKodyDodatkoweTowaruChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;
            wybraneKodyDodatkoweTowaru = listView.SelectedItems.Cast<KodDodatkowy>().ToList();
        }
        private void UsunKodyDodatkoweTowaru(List<KodDodatkowy> kody)
        {
            if (MessageBox.Show("Czy na pewno chcesz usunąć wybrane kody dodatkowe towaru?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                data.UsunKodyDodatkowe(kody);
            }
        }
        private void UsunKodDodatkowyTowaruButtonClick(object sender, RoutedEventArgs e)
        {
            UsunKodyDodatkoweTowaru(wybraneKodyDodatkoweTowaru);
        }
        private List<KodDodatkowy> wybraneKodyDodatkoweTowaru;
        /// <summary>
        /// Links the selected item to the group picked in the dialog, then re-sorts the item's
        /// groups so the list keeps its order.
        /// </summary>
        private void DodajGrupeTowaru()
        {
            var window = new WyborGrupyWindow(data.BazaTowarowa, data.WybranyTowar)
            {
                Owner = this
            };
            if (window.ShowDialog() == true)
            {
                data.WybranyTowar.DodajPowiazanie(window.WybranaGrupa);
                data.WybranyTowar.SortujGrupy();
            }
        }
        private void DodajGrupeTowaruButtonClick(object sender, RoutedEventArgs e)
        {
            DodajGrupeTowaru();
        }
        private void WybraneGrupyTowaruChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;
            wybraneGrupyTowaru = listView.SelectedItems.Cast<Grupa>().ToList();
        }
        private void UsunGrupyTowaru(List<Grupa> grupy)
        {
            if (MessageBox.Show("Czy na pewno chcesz usunąć powiązanie towaru z wybranymi grupami?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                data.UsunGrupyTowaru(grupy);
            }
        }
        private void UsunGrupeTowaruButtonClick(object sender, RoutedEventArgs e)
        {
            UsunGrupyTowaru(wybraneGrupyTowaru);
        }
        private List<Grupa> wybraneGrupyTowaru;
        /// <summary>
        /// Accepts an image drop in order of preference: an ImageSource object, then bitmap data
        /// with conversion allowed, then a file list with exactly one entry. A drop of two files is
        /// ignored. Every failure is swallowed, and Handled is set in finally so the event stops
        /// here whatever the outcome.
        /// </summary>
        private void ObrazOryginalnyDrop(object sender, DragEventArgs e)
        {
            try
            {
                var item = e.Data.GetData(typeof(System.Windows.Media.ImageSource)) as System.Windows.Media.ImageSource;
                if (item != null)
                {
                    data.UstawObrazOryginalny(item);
                    return;
                }
                else
                {
                    if (e.Data.GetDataPresent(DataFormats.Bitmap, true))
                    {
                        item = e.Data.GetData(DataFormats.Bitmap) as System.Windows.Media.ImageSource;
                        if (item != null)
                        {
                            data.UstawObrazOryginalny(item);
                            return;
                        }
                    }
                    if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
                    {
                        var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                        if (files != null && files.Length == 1)
                        {
                            data.UstawObrazOryginalny(files[0]);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// The file-based path shares UstawObrazOryginalny with the drop path, but unlike the drop
        /// handler it shows errors to the user.
        /// </summary>
        private void ObrazOryginalnyWybierz()
        {
            try
            {
                var path = OpenGraphicsFile();
                if (path != null)
                {
                    data.UstawObrazOryginalny(path);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ObrazOryginalnyWybierzClick(object sender, RoutedEventArgs e)
        {
            ObrazOryginalnyWybierz();
        }
        private void ObrazNaglowkaZastosujClick(object sender, RoutedEventArgs e)
        {
            data.GenerujObrazNaglowka();
        }
        private async void ObrazNaglowkaWyslijClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.WyslijGrafikeAsync);
        }
        private async void OdczytajDokumentyKasyButtonClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.OdczytajDokumentyKasyAsync);
        }
        private async void PobierzDokumentyKasyButtonClick(object sender, RoutedEventArgs e)
        {
            await ExecuteAsync(data.PobierzDokumentyKasyAsync);
        }
        /// <summary>
        /// Asks AppData to build the preview of the selected document. The print and save buttons
        /// below read its result from PodgladDokumentuKasy.
        /// </summary>
        private void WybranyDokumentDoubleClick(object sender, MouseButtonEventArgs e)
        {
            data.PodgladWybranegoDokumentuKasy();
        }
        /// <summary>
        /// Prints the preview text as one run in a font taken from application resources, at size
        /// 22 in device-independent units of 1/96 inch. FindResource throws when the key is
        /// missing, and that exception ends up in the message box. The FlowDocument paginates the
        /// text for the printer chosen in the dialog.
        /// </summary>
        private void DrukujDokumentButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var font = System.Windows.Application.Current.FindResource("QUANOTRAPrinter");
                var flowDocument = new FlowDocument();
                var paragraph = new Paragraph();
                Run run = new Run()
                {
                    Text = data.PodgladDokumentuKasy.Tresc,
                    FontFamily = font as System.Windows.Media.FontFamily,
                    FontSize = 22
                };
                paragraph.Inlines.Add(run);
                flowDocument.Blocks.Add(paragraph);
                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    printDialog.PrintDocument(((IDocumentPaginatorSource)flowDocument).DocumentPaginator, "dupa");
                }
            }
            catch(Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Saves only when a preview exists, so the dialog is not shown at all without one.
        /// File.WriteAllText creates or overwrites the file with the preview text in UTF-8.
        /// </summary>
        private void ZapiszDokumentButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (data.PodgladDokumentuKasy != null)
                {
                    var path = SaveDocumentFile();
                    if (path != null)
                    {
                        System.IO.File.WriteAllText(path, data.PodgladDokumentuKasy.Tresc);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

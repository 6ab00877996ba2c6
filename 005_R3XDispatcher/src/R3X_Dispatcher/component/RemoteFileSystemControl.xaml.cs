using Plugin.communication;
using R3X_Dispatcher.communication;
using R3X_Dispatcher.communication.messages;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace R3X_Dispatcher.component
{
    /// <summary>
    /// Dateibrowser fuer die SD-Karte des Geraets (FileSystem-Messages): Verzeichnislisting,
    /// Download, Upload, Ordner anlegen, Umbenennen, Loeschen.
    /// Alle Geraetekommandos laufen in einem Hintergrund-Thread, weil sendMessageAndReceive
    /// die GUI sonst blockieren wuerde.
    /// </summary>
    public partial class RemoteFileSystemControl : UserControl
    {
        /// <summary>
        /// Row of the list. IsParent marks the ".." row, and Size is set only for files.
        /// </summary>
        public class RemoteFileEntry
        {
            public string Icon { get; set; }
            public string Name { get; set; }
            public string TypeText { get; set; }
            public string SizeText { get; set; }
            public bool IsDirectory { get; set; }
            public bool IsParent { get; set; }
            public long Size { get; set; }
        }

        private string currentPath = ""; // leer = Wurzelverzeichnis der SD-Karte
        /// <summary>
        /// volatile because worker threads and drag callbacks write it while the UI thread reads
        /// it.
        /// </summary>
        private volatile bool busy;
        private Point dragStartPoint; // Mausdruck-Position fuer Drag & Drop zum Explorer
        private bool dragArmed;      // Linksklick liegt auf einer Zeile und wartet auf Mausbewegung
        private bool draggingOut;    // ein Zieh-Vorgang zum Explorer ist aktiv

        public RemoteFileSystemControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is shown again. Removing the handler keeps
            // the automatic refresh to the first load.
            Loaded -= OnLoaded;
            refresh();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            refresh();
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            navigateUp();
        }

        /// <summary>
        /// passt die Spaltenbreiten an: Icon, Typ und Größe feste Breite, Name fuellt den Rest
        /// </summary>
        private void fileList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (colName == null) return; // waehrend InitializeComponent
            double fixedWidth = colIcon.ActualWidth + colType.ActualWidth + colSize.ActualWidth;
            double available = fileList.ActualWidth - fixedWidth - 26;
            // The name column never gets narrower than 140, even if the list is narrower than the
            // fixed columns.
            if (available < 140) available = 140;
            colName.Width = available;
        }

        private void fileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RemoteFileEntry entry = fileList.SelectedItem as RemoteFileEntry;
            if (entry == null) return;

            if (entry.IsParent)
            {
                navigateUp();
            }
            else if (entry.IsDirectory)
            {
                // Enters the folder. The path grows by one segment and the list is reloaded.
                currentPath = combine(currentPath, entry.Name);
                refresh();
            }
        }

        /// <summary>
        /// merkt sich den Mausdruck-Punkt; der Drag-out-Vorgang startet erst, wenn die Maus
        /// danach ueber die Systemschwelle hinaus gezogen wird
        /// </summary>
        private void fileList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(null);
            dragArmed = true;
        }

        /// <summary>
        /// startet den Datei-Abzug (Drag-out zum Explorer): ausgewaehlte(r) Datei oder Ordner soll
        /// per Drag & Drop auf ein Windows-Verzeichnis gezogen werden
        /// </summary>
        private void fileList_MouseMove(object sender, MouseEventArgs e)
        {
            // No drag starts while an operation holds the device or another drag is still running.
            if (!dragArmed || e.LeftButton != MouseButtonState.Pressed || busy || draggingOut) return;

            Point mousePos = e.GetPosition(null);
            bool reachedThreshold =
                Math.Abs(mousePos.X - dragStartPoint.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(mousePos.Y - dragStartPoint.Y) >= SystemParameters.MinimumVerticalDragDistance;
            if (!reachedThreshold) return;

            RemoteFileEntry entry = fileList.SelectedItem as RemoteFileEntry;
            if (entry == null || entry.IsParent)
            {
                return;
            }

            // Disarmed before the modal drag starts, so one left click can start at most one drag.
            dragArmed = false; // ein Drag-Vorgang pro Linksklick
            startDragOut(entry);
        }

        /// <summary>
        /// startet den modalen Datei-Abzug: fuer den Explorer wird ein VirtualFileDataObject
        /// gebaut und mit VirtualFileDataObject.DoDragDrop losgefahren.
        /// 
        /// Eine Datei wird lazy per Download uebertragen (der Explorer liest die Daten erst
        /// beim Absetzen aus dem Stream),
        /// Ordner werden vorab komplett ueber ListMessage ermittelt und die Dateiliste als
        /// Descriptors uebergeben.
        /// </summary>
        private void startDragOut(RemoteFileEntry entry)
        {
            VirtualFileDataObject dataObject = new VirtualFileDataObject();
            dataObject.AsyncOperationStarted += beginDragOutTransfer;
            dataObject.AsyncOperationEnded += endDragOutTransfer;
            // While this is set, DragOver and Drop on the own list refuse the data, so an entry
            // dragged out of the list cannot be dropped back onto the card.
            draggingOut = true;

            // Mauscapture der Liste freigeben, bevor die modale Drag-Schleife startet
            Mouse.Capture(null);
            try
            {
                buildDragDescriptors(entry, dataObject);
                // DoDragDrop blocks the UI thread until the drop is done or cancelled. File
                // contents are fetched only when the target reads them, through the callbacks
                // registered in buildDragDescriptors.
                DragDropEffects result = VirtualFileDataObject.DoDragDrop(dataObject, DragDropEffects.Copy);

                // lief keine asynchrone Operation mehr, obwohl die Uebertragung begonnen hat,
                // wird das Ende hier nachgemeldet
                bool operationInProgress;
                dataObject.InOperation(out operationInProgress);
                // endDragOutTransfer also clears busy, which beginDragOutTransfer set, so this
                // call is what unlocks the control in that case.
                if (!operationInProgress && dataObject.ContentTransferStarted)
                    endDragOutTransfer(dataObject.ContentTransferSucceeded);

                // The window is brought back to the front only when something was copied or a
                // transfer began. A plain cancel leaves the focus where it is.
                if ((result & DragDropEffects.Copy) != 0 || dataObject.ContentTransferStarted)
                    activateOwnerWindow();
            }
            catch (Exception)
            {
                // noop
            }
            finally
            {
                // Reset in finally, so a failed drag still lets the list accept Explorer drops
                // again.
                draggingOut = false;
            }
        }

        /// <summary>
        /// legt die FileDescriptors fuer das Datenobjekt an; bei Ordnern werden sie vorab
        /// rekursiv ueber ListMessage ermittelt (Streams lazy beim eigentlichen Ziehvorgang)
        /// </summary>
        private void buildDragDescriptors(RemoteFileEntry entry, VirtualFileDataObject dataObject)
        {
            // Built now and captured by the lambda, so the download uses the folder shown when the
            // drag started.
            string remotePath = combine(currentPath, entry.Name);

            if (!entry.IsDirectory)
            {
                dataObject.AddFile(entry.Name, false, entry.Size,
                    stream => downloadDragFile(remotePath, entry.Name, stream));
                return;
            }

            // The recursive listing runs on the UI thread and calls transceive directly, outside
            // runOperation and busy. The wait cursor is the only feedback until it ends.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                enumerateForDrag(dataObject, remotePath, entry.Name);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// liest ein Geraeteverzeichnis rekursiv aus und registriert alle Eintraege als Descriptors
        /// (blockierende Geraeteanfragen laufen im WPF-UI-Thread)
        /// </summary>
        private void enumerateForDrag(VirtualFileDataObject dataObject, string remoteDir, string relativeDir)
        {
            // auch leere Ordner mit Ordnereintrag mitgeben: sonst entstehen sie am Ziel nicht
            dataObject.AddFile(relativeDir, true, 0L, null);

            List<FileSystemListEntry> entries;
            // If the listing fails, the folder is still registered but stays empty, and no error
            // is shown.
            if (!list(remoteDir, out entries)) return;

            foreach (FileSystemListEntry remoteEntry in entries)
            {
                bool isDirectory = remoteEntry.type == (int)FileSystemListEntry.FILESYSTEM_ENTRY.DIRECTORY;
                string childRemote = combine(remoteDir, remoteEntry.name);
                // Relative names for the Explorer use '\\', while card paths built with combine
                // use '/'.
                string childRelative = relativeDir + "\\" + remoteEntry.name;

                if (isDirectory)
                {
                    enumerateForDrag(dataObject, childRemote, childRelative);
                }
                else
                {
                    // Copied into a local variable, so each lambda keeps the size of its own
                    // entry.
                    long size = remoteEntry.size;
                    dataObject.AddFile(childRelative, false, size,
                        stream => downloadDragFile(childRemote, childRelative, stream));
                }
            }
        }

        /// <summary>
        /// laedt eine Datei direkt in den vom Explorer mitgegebenen Stream (kein lokaler Umweg),
        /// mit Fortschrittsanzeige
        /// </summary>
        private bool downloadDragFile(string remotePath, string displayName, Stream stream)
        {
            setStatus("Kopiere \"" + displayName + "\"...");
            // The return value tells the data object whether the file arrived completely.
            return downloadToStream(remotePath, stream, setProgress);
        }

        /// <summary>
        /// Drag-out-Transfer gestartet: alle anderen Operationen sind zum Schutz blockiert
        /// </summary>
        private void beginDragOutTransfer()
        {
            // busy is set right away and not through the dispatcher, so runOperation and a new
            // drag are refused from this moment on.
            busy = true; // sperrt parallele Operationen
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The posted update checks busy again: if endDragOutTransfer has already run
                // before this callback, the buttons stay enabled and the progress bar stays
                // hidden.
                if (!busy) return;
                setButtonsEnabled(false);
                progress.Value = 0;
                progress.Visibility = Visibility.Visible;
                statusLabel.Content = "Kopiere nach Explorer...";
            }));
        }

        /// <summary>
        /// Drag-out-Transfer beendet (erfolgreich oder fehlgeschlagen)
        /// </summary>
        private void endDragOutTransfer(bool succeeded)
        {
            busy = false;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                setButtonsEnabled(true);
                progress.Visibility = Visibility.Hidden;
                statusLabel.Content = succeeded ? "Kopieren abgeschlossen" : "Kopieren fehlgeschlagen";
            }));
        }

        /// <summary>
        /// holt die ueber die modale DoDragDrop-Schleife verlorengegangene Fokussierung
        /// des eigenen Fensters zurueck
        /// </summary>
        private void activateOwnerWindow()
        {
            Window ownerWindow = Window.GetWindow(this);
            if (ownerWindow != null)
            {
                ownerWindow.Activate();
                ownerWindow.Focus();
            }
        }

        /// <summary>
        /// quittiert die Abgabe in der Listenansicht mit Kopiereffekt (Datei oder Ordner
        /// aus dem Windows-Explorer auf die Karte)
        /// </summary>
        private void fileList_DragOver(object sender, DragEventArgs e)
        {
            if (!draggingOut && !busy && e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// nimmt abgegebene Dateien/Ordner aus dem Windows-Explorer entgegen und kopiert sie auf die Karte
        /// </summary>
        private void fileList_Drop(object sender, DragEventArgs e)
        {
            // busy is not checked here. runOperation ignores the drop while another operation is
            // running.
            if (draggingOut || !e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null || paths.Length == 0) return;

            string targetDir = currentPath; // Zielverzeichnis ist das zum Abwurfzeitpunkt angezeigte
            runOperation("Kopiere auf die Karte...", () =>
            {
                bool ok = true;
                foreach (string path in paths)
                {
                    // Stops at the first failed item. Items uploaded before it stay on the card.
                    if (!uploadPath(path, targetDir)) { ok = false; break; }
                }
                finishAndRefresh(ok, "Kopiert", "Kopieren fehlgeschlagen");
            });
        }

        private void btnMkDir_Click(object sender, RoutedEventArgs e)
        {
            string name = prompt("Neuer Ordner", "Name des neuen Ordners:", "");
            if (string.IsNullOrEmpty(name)) return;
            string path = combine(currentPath, name);
            if (!checkPathLength(path)) return;

            runOperation("Erstelle Ordner...", () =>
            {
                FileSystemCreateDirMessage message = new FileSystemCreateDirMessage();
                message.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.CREATE_DIR;
                message.path = path;
                bool ok = simpleRequest(message.getBuffer());
                finishAndRefresh(ok, "Ordner erstellt", "Ordner erstellen fehlgeschlagen");
            });
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            RemoteFileEntry entry = selectedEntry();
            if (entry == null) return;

            string name = prompt("Umbenennen", "Neuer Name:", entry.Name);
            // Cancel gives null, and null, an empty name or an unchanged name all end the action
            // without a request.
            if (string.IsNullOrEmpty(name) || name == entry.Name) return;
            string path = combine(currentPath, entry.Name);
            string pathNew = combine(currentPath, name);
            if (!checkPathLength(pathNew)) return;

            runOperation("Benenne um...", () =>
            {
                FileSystemRenameMessage message = new FileSystemRenameMessage();
                message.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.RENAME;
                message.path = path;
                message.path_new = pathNew;
                bool ok = simpleRequest(message.getBuffer());
                finishAndRefresh(ok, "Umbenannt", "Umbenennen fehlgeschlagen");
            });
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            RemoteFileEntry entry = selectedEntry();
            if (entry == null) return;

            string type = entry.IsDirectory ? "Ordner \"" + entry.Name + "\" wirklich löschen?\n(nur leere Ordner können gelöscht werden)" : "Datei \"" + entry.Name + "\" wirklich löschen?";
            if (!confirm("Löschen", type)) return;
            string path = combine(currentPath, entry.Name);
            // Copied into a local variable, so the worker thread does not read the list row.
            bool directory = entry.IsDirectory;

            runOperation("Lösche...", () =>
            {
                byte[] buffer;
                if (directory)
                {
                    FileSystemDeleteDirMessage message = new FileSystemDeleteDirMessage();
                    message.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.DELETE_DIR;
                    message.path = path;
                    buffer = message.getBuffer();
                }
                else
                {
                    FileSystemDeleteMessage message = new FileSystemDeleteMessage();
                    message.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.DELETE;
                    message.path = path;
                    buffer = message.getBuffer();
                }
                bool ok = simpleRequest(buffer);
                finishAndRefresh(ok, "Gelöscht", "Löschen fehlgeschlagen");
            });
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            RemoteFileEntry entry = selectedEntry();
            if (entry == null || entry.IsDirectory)
            {
                setStatus("Bitte eine Datei auswählen");
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = entry.Name;
            // ShowDialog returns bool?. Only an explicit true continues, and cancel or close
            // returns.
            if (dialog.ShowDialog() != true) return;

            string path = combine(currentPath, entry.Name);
            string target = dialog.FileName;

            runOperation("Download...", () =>
            {
                bool ok = download(path, target);
                finish(ok, "Download abgeschlossen", "Download fehlgeschlagen");
            });
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() != true) return;

            string source = dialog.FileName;
            // The file keeps its local name and goes into the folder shown now.
            string path = combine(currentPath, Path.GetFileName(source));
            if (!checkPathLength(path)) return;

            runOperation("Upload...", () =>
            {
                bool ok = upload(source, path);
                finishAndRefresh(ok, "Upload abgeschlossen", "Upload fehlgeschlagen");
            });
        }

        /// <summary>
        /// liest Karteninfo und aktuelles Verzeichnis vom Geraet (FileSystemMountMessage + FileSystemListMessage)
        /// </summary>
        private void refresh()
        {
            runOperation("Lese Verzeichnis...", () =>
            {
                // Kartenstatus (FileSystemMountMessage)
                FileSystemMountMessage mountMessage = new FileSystemMountMessage();
                mountMessage.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.MOUNT;
                Message mountReceived = transceive(mountMessage.getBuffer());

                // Any missing or wrongly sized answer is reported as no connection, because
                // transceive returns null when no device is connected.
                if (mountReceived == null || mountReceived.data == null || mountReceived.data.Length != FileSystemMountResponse.SIZE)
                {
                    finish(false, "", "Keine Verbindung zum Gerät");
                    return;
                }
                FileSystemMountResponse mount = new FileSystemMountResponse(mountReceived.data);
                // A nonzero mount result means no card. The label and the list are cleared, so
                // stale entries from an earlier card are not shown.
                if (mount.result != 0)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        cardLabel.Content = "";
                        fileList.ItemsSource = null;
                    }));
                    finish(false, "", "Keine SD-Karte gefunden");
                    return;
                }
                string label = mount.label;

                // Verzeichnislisting (ggf. in mehreren Seiten abholen)
                List<FileSystemListEntry> entries;
                bool ok = list(currentPath, out entries);
                // If a subfolder cannot be listed, the view falls back to the root. This path is
                // set on the worker thread.
                if (!ok && currentPath != "")
                {
                    currentPath = ""; // z. B. nach Kartenwechsel
                    ok = list(currentPath, out entries);
                }

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    cardLabel.Content = string.IsNullOrEmpty(label) ? "" : "Label: " + label;
                    pathLabel.Content = "/" + currentPath;
                    fillList(ok ? entries : new List<FileSystemListEntry>());
                }));

                // The count comes from the last list call, including the root fallback.
                finish(ok, entries != null ? entries.Count + " Einträge" : "", "Verzeichnis lesen fehlgeschlagen");
            });
        }

        /// <summary>
        /// liest ein Geraeteverzeichnis komplett (mehrere Seiten bis total_count erreicht ist)
        /// </summary>
        private bool list(string path, out List<FileSystemListEntry> entries)
        {
            entries = new List<FileSystemListEntry>();
            while (true)
            {
                FileSystemListMessage request = new FileSystemListMessage();
                request.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.LIST;
                request.path = path;
                // Each page asks for the entries after those already collected. Example:
                // total_count 25 and pages of 10 give requests at start_index 0, 10 and 20, and
                // the loop stops at 25.
                request.start_index = entries.Count;

                Message received = transceive(request.getBuffer());
                if (received == null || received.data == null || received.data.Length != FileSystemListResponse.SIZE) return false;
                FileSystemListResponse response = new FileSystemListResponse(received.data);
                if (response.result != 0) return false;

                // Bounded by both the reported count and the array length, so a count larger than
                // the array cannot index past it.
                for (int i = 0; i < response.count && i < response.entries.Length; i++)
                {
                    entries.Add(new FileSystemListEntry(response.entries[i]));
                }

                // Abbruch, wenn alle Eintraege vorliegen oder keine weiteren Daten kommen
                if (response.count == 0 || entries.Count >= response.total_count) break;
            }
            return true;
        }

        /// <summary>
        /// laedt eine Datei vom Geraet in eine lokale Zieldatei
        /// </summary>
        private bool download(string path, string target)
        {
            try
            {
                using (FileStream stream = new FileStream(target, FileMode.Create, FileAccess.Write))
                {
                    // The using block closes the file even when the download fails. A failed
                    // download returns false.
                    return downloadToStream(path, stream, setProgress);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// laedt eine Geraetedatei in einen Stream (Zieldatei oder Stream des Explorers beim Drag-out):
        /// FileSystemDownloadMessage-Seiten ab dem bisherigen Offset, bis total_size Bytes angekommen sind
        /// </summary>
        /// <param name="path">Pfad auf der SD-Karte</param>
        /// <param name="output">Ziel der Daten (Zieldatei oder Stream des Explorers)</param>
        private bool downloadToStream(string path, Stream output, Action<int> progress = null)
        {
            try
            {
                long offset = 0;
                while (true)
                {
                    FileSystemDownloadMessage request = new FileSystemDownloadMessage();
                    request.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.DOWNLOAD;
                    request.path = path;
                    // The offset is absolute. Each page continues where the previous one ended.
                    request.offset = offset;

                    Message received = transceive(request.getBuffer());
                    if (received == null || received.data == null || received.data.Length != FileSystemDownloadResponse.SIZE) return false;
                    FileSystemDownloadResponse response = new FileSystemDownloadResponse(received.data);
                    if (response.result != 0) return false;

                    output.Write(response.data, 0, response.count);
                    offset += response.count;

                    if (progress != null)
                    {
                        // Percent from the absolute offset, computed in long. Example: offset 3000
                        // of total_size 12000 gives 25. A total_size of 0 gives 100 and avoids a
                        // division by zero.
                        int percent = response.total_size == 0 ? 100 : (int)((offset * 100) / response.total_size);
                        progress(percent);
                    }

                    // Abbruch, wenn alle Bytes geliefert oder keine weiteren Daten kommen
                    if (offset >= response.total_size || response.count == 0) break;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// laedt eine lokale Datei auf die Karte: FileSystemUploadMessage-Seiten je Block
        /// (mit absolutem Offset)
        /// </summary>
        private bool upload(string source, string path)
        {
            try
            {
                // The whole local file is read into memory before the first block is sent.
                byte[] all = File.ReadAllBytes(source);
                long offset = 0;
                // do-while runs at least once, so an empty file still sends one request with count
                // 0 and total_size 0.
                do
                {
                    int count = all.Length - (int) offset;
                    // Each request carries at most FILESYSTEM_TRANSFER_SIZE bytes. A file of 2.5
                    // times that size needs three requests, and the last carries half a block.
                    if (count > FileSystemMessage.FILESYSTEM_TRANSFER_SIZE) count = FileSystemMessage.FILESYSTEM_TRANSFER_SIZE;

                    FileSystemUploadMessage request = new FileSystemUploadMessage();
                    request.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.UPLOAD;
                    request.path = path;
                    request.offset = offset;
                    request.total_size = all.Length;
                    // count can be 0 only for an empty file, in its single request.
                    request.count = count;
                    Array.Copy(all, offset, request.data, 0, count);

                    Message received = transceive(request.getBuffer());
                    if (received == null || received.data == null || received.data.Length != FileSystemUploadResponse.SIZE) return false;
                    FileSystemUploadResponse response = new FileSystemUploadResponse(received.data);
                    if (response.result != 0) return false;

                    offset += count;
                    setProgress(all.Length == 0 ? 100 : (int)((offset * 100) / all.Length));
                } while (offset < all.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// laedt eine lokale Datei oder (rekursiv) einen kompletten Ordner auf die Karte
        /// (Ordner werden angelegt, Dateien uebertragen)
        /// </summary>
        /// <param name="localPath">lokales Quellverzeichnis oder die lokale Datei</param>
        /// <param name="remoteParent">Zielverzeichnis auf der Karte</param>
        private bool uploadPath(string localPath, string remoteParent)
        {
            if (Directory.Exists(localPath))
            {
                string name = new DirectoryInfo(localPath).Name;
                string remotePath = combine(remoteParent, name);
                if (!checkPathLength(remotePath)) return false;
                // Files inside the folder are still uploaded when this request fails.
                createDirRemote(remotePath); // Ergebnis wird ignoriert (Ordner kann bereits existieren)

                foreach (string child in Directory.GetFileSystemEntries(localPath))
                {
                    if (!uploadPath(child, remotePath)) return false;
                }
                return true;
            }

            if (File.Exists(localPath))
            {
                string name = Path.GetFileName(localPath);
                string remotePath = combine(remoteParent, name);
                if (!checkPathLength(remotePath)) return false;
                return upload(localPath, remotePath);
            }

            // A path that is neither a file nor a folder is skipped and counts as success.
            return true;
        }

        /// <summary>
        /// legt ein Verzeichnis auf der Karte an (FileSystemCreateDirMessage)
        /// </summary>
        /// <param name="path">Pfad auf der SD-Karte</param>
        private bool createDirRemote(string path)
        {
            FileSystemCreateDirMessage request = new FileSystemCreateDirMessage();
            request.command = (int)FileSystemMessage.FILESYSTEM_COMMAND.CREATE_DIR;
            request.path = path;
            return simpleRequest(request.getBuffer());
        }

        /// <summary>
        /// schickt eine Anfrage, deren Antwort nur aus dem Ergebnis besteht
        /// (Loeschen, Ordner anlegen, Umbenennen)
        /// </summary>
        /// <param name="buffer">Puffer des passenden FileSystem-Kommandos</param>
        private bool simpleRequest(byte[] buffer)
        {
            Message received = transceive(buffer);
            // Create, rename and delete all answer with a result-only frame, and all three are
            // parsed with the FileSystemDeleteResponse layout. The length must match exactly,
            // otherwise the request counts as failed.
            if (received == null || received.data == null || received.data.Length != FileSystemDeleteResponse.SIZE) return false;
            return new FileSystemDeleteResponse(received.data).result == 0;
        }

        /// <summary>
        /// Wrapper: Verbindungspruefung + Senden/Empfangen des FileSystem-Kommandos
        /// </summary>
        /// <param name="data">Rohdaten fuer R3XDevice.sendMessageAndReceive</param>
        /// <returns>empfangene Antwort oder null</returns>
        private Message transceive(byte[] data)
        {
            if (R3XDevice.getInstance() == null || !R3XDevice.getInstance().connected()) return null;
            return R3XDevice.getInstance().sendMessageAndReceive(FileSystemMessage.FILESYSTEM, data);
        }

        /// <summary>
        /// Operation im Hintergrund ausfuehren (Busy-Flag blockiert parallele Aufrufe)
        /// </summary>
        /// <param name="busyText">Statustext waehrend der Ausfuehrung</param>
        /// <param name="work">Auszufuehrende Aktion</param>
        private void runOperation(string busyText, Action work)
        {
            // This check and set run on the UI thread. A click or drop during a running operation
            // is dropped without a message.
            if (busy) return;
            busy = true;
            setButtonsEnabled(false);
            setStatus(busyText);

            new Thread(() =>
            {
                try
                {
                    work();
                }
                finally
                {
                    // Cleared in finally, so an exception in work still unlocks the buttons and
                    // hides the progress bar.
                    busy = false;
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        setButtonsEnabled(true);
                        progress.Visibility = Visibility.Hidden;
                    }));
                }
            })
            { IsBackground = true }.Start();
        }

        private void finish(bool ok, string successText, string errorText)
        {
            setStatus(ok ? successText : errorText);
        }

        /// <summary>
        /// Statustext setzen und das Dateilisting neu holen (fuer Aenderungen am Verzeichnisinhalt)
        /// </summary>
        private void finishAndRefresh(bool ok, string successText, string errorText)
        {
            finish(ok, successText, errorText);
            List<FileSystemListEntry> entries;
            // The list is reloaded only after success, on the worker thread, and is then shown
            // through the dispatcher.
            if (ok && list(currentPath, out entries))
            {
                Dispatcher.BeginInvoke((Action)(() => fillList(entries)));
            }
        }

        private void fillList(List<FileSystemListEntry> entries)
        {
            List<RemoteFileEntry> rows = new List<RemoteFileEntry>();
            // The ".." row appears only below the root. It is always first, ahead of the sorted
            // entries.
            if (currentPath != "")
            {
                rows.Add(new RemoteFileEntry { Icon = "📁", Name = "..", TypeText = "", SizeText = "", IsDirectory = true, IsParent = true });
            }

            // Ordner zuerst, dann nach Name
            entries.Sort((lhs, rhs) =>
            {
                bool lhsDir = lhs.type == (int)FileSystemListEntry.FILESYSTEM_ENTRY.DIRECTORY;
                bool rhsDir = rhs.type == (int)FileSystemListEntry.FILESYSTEM_ENTRY.DIRECTORY;
                // Folders come before files, and names are then compared by ordinal value,
                // ignoring case.
                if (lhsDir != rhsDir) return lhsDir ? -1 : 1; // Ordner zuerst
                return string.Compare(lhs.name, rhs.name, StringComparison.OrdinalIgnoreCase);
            });

            foreach (FileSystemListEntry entry in entries)
            {
                bool isDir = entry.type == (int)FileSystemListEntry.FILESYSTEM_ENTRY.DIRECTORY;
                // Windows-Systemverzeichnis der Kartenformatierung nicht anzeigen
                if (isDir && string.Equals(entry.name, "System Volume Information", StringComparison.OrdinalIgnoreCase)) continue;
                rows.Add(new RemoteFileEntry
                {
                    Icon = isDir ? "📁" : "📄",
                    Name = entry.name,
                    TypeText = isDir ? "Ordner" : "Datei",
                    SizeText = isDir ? "" : formatSize(entry.size),
                    IsDirectory = isDir,
                    IsParent = false,
                    Size = entry.size
                });
            }

            fileList.ItemsSource = rows;
        }

        private void navigateUp()
        {
            if (currentPath == "") return;
            // Cuts off the last segment. Example: "a/b" becomes "a", and "a" becomes "" (the
            // root).
            int slash = currentPath.LastIndexOf('/');
            currentPath = slash < 0 ? "" : currentPath.Substring(0, slash);
            refresh();
        }

        /// <summary>
        /// aktuell ausgewaehlter Eintrag oder null (auch fuer Elternverzeichnis)
        /// </summary>
        private RemoteFileEntry selectedEntry()
        {
            RemoteFileEntry entry = fileList.SelectedItem as RemoteFileEntry;
            if (entry == null || entry.IsParent)
            {
                setStatus("Bitte einen Eintrag auswählen");
                return null;
            }
            return entry;
        }

        /// <summary>
        /// verknuepft Verzeichnis und Name zu einem Pfad der SD-Karte
        /// </summary>
        /// <param name="dir">aktuelles Verzeichnis (leer = Wurzelverzeichnis)</param>
        /// <param name="name">Dateiname</param>
        private static string combine(string dir, string name)
        {
            // The root is "", so names there get no leading slash. Example: ("", "x") gives "x",
            // and ("a", "x") gives "a/x". pathLabel adds the leading "/" only for display.
            return dir == "" ? name : dir + "/" + name;
        }

        private bool checkPathLength(string path)
        {
            // The limit is compared in characters against the full card path, before any request
            // is sent.
            if (path.Length > FileSystemMessage.FILESYSTEM_MAX_STRING_LENGTH)
            {
                setStatus("Pfad zu lang (maximal " + FileSystemMessage.FILESYSTEM_MAX_STRING_LENGTH + " Zeichen)");
                return false;
            }
            return true;
        }

        private static string formatSize(long size)
        {
            // Example: 1023 gives "1023 B", 1536 gives "1.5 KB" and 1048576 gives "1.0 MB". The
            // decimal separator follows the current culture.
            if (size >= 1024L * 1024) return (size / 1024.0 / 1024.0).ToString("0.0") + " MB";
            if (size >= 1024) return (size / 1024.0).ToString("0.0") + " KB";
            return size + " B";
        }

        private void setStatus(string text)
        {
            // Goes through the dispatcher, so it can be called from worker threads and drag
            // callbacks.
            Dispatcher.BeginInvoke((Action)(() => statusLabel.Content = text));
        }

        private void setProgress(int percent)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                progress.Visibility = Visibility.Visible;
                progress.Value = percent;
            }));
        }

        private void setButtonsEnabled(bool enabled)
        {
            fileList.IsEnabled = enabled;
            btnRefresh.IsEnabled = enabled;
            btnUp.IsEnabled = enabled;
            btnMkDir.IsEnabled = enabled;
            btnRename.IsEnabled = enabled;
            btnDelete.IsEnabled = enabled;
            btnDownload.IsEnabled = enabled;
            btnUpload.IsEnabled = enabled;
        }

        /// <summary>
        /// Texteingabe ueber das Fenster RemoteFileSystemInputWindow
        /// </summary>
        /// <param name="title">Fenstertitel</param>
        /// <param name="text">Anzeigetext</param>
        /// <param name="value">Vorbelegung (leer wenn Standard)</param>
        /// <returns>eingegebener Text oder null bei Abbruch</returns>
        private string prompt(string title, string text, string value)
        {
            RemoteFileSystemInputWindow dialog = new RemoteFileSystemInputWindow(title, text, value);
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
            // Null on cancel. Callers treat null like an empty input.
            return dialog.Confirmed ? dialog.Value : null;
        }

        private bool confirm(string title, string text)
        {
            // null as value shows the window as a plain yes/no confirmation.
            RemoteFileSystemInputWindow dialog = new RemoteFileSystemInputWindow(title, text, null);
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
            return dialog.Confirmed;
        }
    }
}

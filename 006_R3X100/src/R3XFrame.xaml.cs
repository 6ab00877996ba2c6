/*
 * Hosts the user interface for one connected device and drives its background data exchange. The
 * constructor applies shared control settings and shows an initial information page while the
 * control stays hidden. connect() runs init() to build the toolbar pages and main menu items. It
 * then starts a worker thread that reads version, configuration, status and device information,
 * publishes progress through the device manager's data store, and makes the control visible. After
 * that the thread polls status every 200 ms. Device events are marshalled to the UI thread with
 * Dispatcher.BeginInvoke. Setting CloseRequested, which Close() and several menu actions do, ends
 * the polling loop and closes the device.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using STHControls;
using Plugin.communication;

using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Windows.Media;
using STHControls.component;
using STHControls.component.data.provider;
using R3X_1_0_0.communication.messages;
using STHControls.dialog;
using Microsoft.Win32;
using R3X_1_0_0.pages.debug;
using STHControls.component.helper;
using R3X_1_0_0.pages;
using R3X_1_0_0.util;
using Plugin;
using Plugin.component;
using R3X_1_0_0.pages.information;
using Point = System.Windows.Point;

namespace R3X_1_0_0
{
    public partial class R3XFrame : UserControl, IPageSwitch
    {
        /// <summary>
        /// Created on the first Ctrl+right-click of the information tile and reused for every later
        /// switch to the debug page.
        /// </summary>
        private DebugInformation debugInfo = null;
        private Dictionary<string, IPageProvider> pages = new Dictionary<string, IPageProvider>();

        /// <summary>
        /// Set to true on the UI thread when the first status update is processed.
        /// </summary>
        private bool firstStatusInfoReceived;

        //----------------------------------------------------
        // construction / initializing / closing
        //----------------------------------------------------

        /// <summary>
        /// Construktor
        /// </summary>
        public R3XFrame()
        {
            // Must run first, because the following lines use named XAML elements such as
            // modePopup, toolbar and splitGrid.
            InitializeComponent();

            // OverrideMetadata throws if metadata for the same type is already overridden, for
            // example when a second frame is constructed; the empty catch lets construction
            // continue in that case.
            try
            {
                // Makes tooltips on every DependencyObject stay visible for 30000 ms, which is 30
                // seconds, instead of the default duration.
                ToolTipService.ShowDurationProperty.OverrideMetadata(
                    typeof(DependencyObject), new FrameworkPropertyMetadata(30000));
            }
            catch
            {
                /* do nothing */
            }

            // Registers the device's system configuration as a data source, so data-bound controls
            // can resolve configuration values.
            DataProvider.addProvider(DeviceInterface.Device.SystemConfigProvider);

            // A locale value of exactly "deutsch" selects German for the control library; any
            // other value selects English.
            STHControlManager.init(DeviceInterface.DeviceManager.getData()["locale"] == "deutsch" ? "de" : "en");
            STHControlManager.SCALE = DeviceInterface.Scale;
            STHControlManager.DATACOMPONENT_AUTOUPDATE = AutoUpdate.ENABLED;
            STHControlManager.DATACOMPONENT_COMBOBOX_AUTOFILL = true;
            // The language and toolbar image dictionaries are merged here, before any FindResource
            // call in this class, because every resource key used later is looked up in them.
            Resources.MergedDictionaries.Add(DeviceInterface.LanguageDict);
            Resources.MergedDictionaries.Add(DeviceInterface.ToolbarImages);

            // Binds the mode popup to its root element; its selections go to OnModeMenuSelection.
            modePopup.setPopup(this.modePopupRoot);
            modePopup.Clicked += OnModeMenuSelection;
            // Stays hidden until the worker thread has finished reading data and confirms the
            // device is still connected.
            Visibility = Visibility.Hidden;

            // Drag-and-drop accepts exactly one .r3econf file, which is then imported as
            // configuration.
            DragOver += OnDragOver;
            Drop += OnDrop;
            AllowDrop = true;

            // Shows a plain information page before any toolbar page handler exists.
            switchTo(new InformationEasy(this));

            // Highlights mode 2 until the first status message reports the real mode.
            showMode(2);
        }

        /// <summary>
        /// Builds the toolbar and menu on the calling thread, since it touches UI elements;
        /// connect() calls it before starting the worker thread.
        /// </summary>
        void init()
        {
            // Collapses the sidebar column to zero width until a page supplies a sidebar through
            // showSidebar.
            splitGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);

            // init toolbar
            toolbar.Tiles.Clear();

            // The handler creates the toolbar tiles, and its PageChange event routes tile
            // selection to switchTo(IPageProvider).
            pageHandler = new ToolbarPageHandler(toolbar);
            pageHandler.PageChange += OnToolbarPageChange;
            // Pages appear in the order they are added, with addSeparator(null) putting dividers
            // between groups.
            pageHandler.addPage(new pages.information.InformationPageProvider(this));
            pageHandler.addSeparator(null);

            pageHandler.addPage(new pages.receiver.ReceiverPageProvider(this));
            pageHandler.addPage(new pages.telemetry.TelemetryPageProvider(this));
            pageHandler.addPage(new pages.servo.ServoPageProvider(this));
            pageHandler.addPage(new pages.sensor.SensorPageProvider(this));
            pageHandler.addPage(new pages.settings.SettingsPageProvider(this));

            pageHandler.addSeparator(null);
            // Two mode providers are created, for mode 1 and mode 2.
            pageHandler.addPage(new pages.mode.ModePageProvider(this, 1));
            pageHandler.addPage(new pages.mode.ModePageProvider(this, 2));

            pageHandler.addSeparator(null);
            pageHandler.addPage(new pages.rescue.RescuePageProvider(this));

            pageHandler.addSeparator(null);
            pageHandler.addPage(new pages.firmwareupdate.FirmwareUpdatePageProvider());

            // Starts on the tile with ID "PAGE_INFO", the same ID used by the debug shortcut and
            // the reset-to-default action.
            toolbar.SelectedTileId = "PAGE_INFO";

            disconnect.ToolTip = STHControls.util.UITool.createTooltip((string)FindResource("TOOLTIP_DISCONNECT"), "", "", 220);

            // init main menu
            string grpcolor = "";
            // Entries with an empty key act as group headings. Entries whose key begins with
            // "device_" are handled in OnMainMenuSelection. The colour prefixes are empty strings,
            // so the labels are the plain resources.
            string itmcolor = "";
            DeviceInterface.DeviceManager.addMainMenuItem("", grpcolor + FindResource("MENU_DEVICE"));
            DeviceInterface.DeviceManager.addMainMenuItem("device_restart", itmcolor + FindResource("MENU_RESTART"));
            DeviceInterface.DeviceManager.addMainMenuItem("device_restart_bootloader", itmcolor + FindResource("MENU_RESTART_BOOTLOADER"));
            DeviceInterface.DeviceManager.addMainMenuItem("device_reset_config", itmcolor + FindResource("MENU_RESET_DEFAULT"));
            DeviceInterface.DeviceManager.addMainMenuItem("device_info", itmcolor + FindResource("MENU_DEVICE_INFO"));
            DeviceInterface.DeviceManager.addMainMenuItem("device_disconnect", itmcolor + FindResource("MENU_DISCONNECT"));

            DeviceInterface.DeviceManager.addMainMenuItem("", grpcolor + FindResource("MENU_DATABACKUP"));
            DeviceInterface.DeviceManager.addMainMenuItem("device_import", itmcolor + FindResource("MENU_IMPORT"));
            DeviceInterface.DeviceManager.addMainMenuItem("device_export", itmcolor + FindResource("MENU_EXPORT"));
            // Menu selections from the device manager are delivered to OnMainMenuSelection.
            DeviceInterface.DeviceManager.MainMenuSelection += OnMainMenuSelection;

            // init control tips
            save.ToolTip = (string)FindResource("TOOLTIP_SAVESETTINGS");
            // Replaces the formatted disconnect tooltip created above with the plain resource
            // string.
            disconnect.ToolTip = (string)FindResource("TOOLTIP_DISCONNECT");
        }

        /// <summary>
        /// Assigned in init(), so it is null until connect() has run.
        /// </summary>
        private ToolbarPageHandler pageHandler;

        /// <summary>
        /// Builds the UI first, then does all device I/O on a separate thread so the UI stays
        /// responsive.
        /// </summary>
        public void connect()
        {
            init();

            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // the polling loop ends.
            Thread t = new Thread(connectThread);
            t.Start();
        }

        /// <summary>
        /// Runs the connection sequence and then the polling loop. Progress is written as step and
        /// text values under the "connectwindow_" keys, using steps 1, 2, 5, 6 and 7 in that order.
        /// </summary>
        public void connectThread()
        {
            Thread.CurrentThread.Name = "R3X update thread";
            try
            {
                // Handlers are attached before the first read, so events raised by the reads below
                // reach this control. The handlers may run on a non-UI thread, which is why each
                // one dispatches its UI work.
                DeviceInterface.Device.ConnectionStateChanged += OnConnectionStateChanged;
                DeviceInterface.Device.VersionInfoAvailable += OnSystemInformationAvailable;
                DeviceInterface.Device.SystemConfigChanged += OnSystemConfigurationChanged;
                DeviceInterface.Device.StatusDataAvailable += OnStatusDataAvailable;

                DeviceInterface.DeviceManager.setData("connectwindow_step", "1");
                DeviceInterface.DeviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_GETVERSIONINFO"));
                DeviceInterface.Device.readVersion();

                DeviceInterface.DeviceManager.setData("connectwindow_step", "2");
                DeviceInterface.DeviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_GETCONFIGURATION"));
                DeviceInterface.Device.readConfiguration();

                DeviceInterface.DeviceManager.setData("connectwindow_step", "5");
                DeviceInterface.DeviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_GETSTATUS"));
                DeviceInterface.Device.readStatusData();

                // A failure to read device information is ignored, so the connection still
                // completes without it.
                try
                {
                    DeviceInterface.DeviceManager.setData("connectwindow_step", "6");
                    DeviceInterface.DeviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_GETDEVICEINFO"));
                    DeviceInterface.Device.readDeviceInfo();
                }
                catch
                {
                    //do nothing
                }

                DeviceInterface.DeviceManager.setData("connectwindow_step", "7");
                DeviceInterface.DeviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_READY"));

                // Connection is checked again when the dispatched action runs, because the device
                // may have disconnected in the meantime.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (DeviceInterface.Device.connected())
                        Visibility = Visibility.Visible;
                }));

                // package exchange loop ==============================
                while ((DeviceInterface.Device != null) && (!DeviceInterface.Device.CloseRequested) && (DeviceInterface.Device.connected()))
                {
                    // The loop ends when Device becomes null, when CloseRequested is set or when
                    // the device disconnects. Each pass reads status, fetches debug text if any is
                    // flagged, then sleeps 200 ms, which gives at most five polls per second.
                    try
                    {
                        // Another thread can clear Device at any time, hence the null-conditional
                        // call and the re-check before using it again.
                        DeviceInterface.Device?.readStatusData();
                        if (DeviceInterface.Device == null)
                            break;

                        EasyStatusMessage statusdata = DeviceInterface.Device.statusData;
                        if (statusdata != null)
                        {
                            // read debug information
                            if (statusdata.debug_available > 0)
                            {
                                // Debug text is requested only when the last status message
                                // reports debug_available greater than zero.
                                Message debugData = DeviceInterface.Device.sendMessageAndReceive(DebugMessage.DEBUGMESSAGE);
                                // The reply is used only if it arrived, carries the debug message
                                // ID and has a payload.
                                if ((debugData != null) && (debugData.messageID == DebugMessage.DEBUGMESSAGE) && (debugData.data != null))
                                {
                                    // Payload layout: a 16-bit count at offset 0, then ASCII text
                                    // in the remaining bytes. For example, a 10-byte payload
                                    // yields the count from bytes 0–1 and 8 characters of text.
                                    int debugOverflow = NumberConvert.getUInt16(debugData.data, 0);
                                    string debugMsg = NumberConvert.getStringASCII(debugData.data, 2, debugData.data.Length - 2);

                                    // Both the count and the text are appended to running totals
                                    // kept on DeviceInterface, not replaced on each poll.
                                    DeviceInterface.DebugOutputBufferUnderrun += debugOverflow;
                                    DeviceInterface.DebugOutput += debugMsg;
                                }
                            }
                        }
                    }
                    catch (Exception )
                    {
                        // Any error during polling closes the device and ends the thread quietly;
                        // the return skips the error dialog in the outer catch.
                        DeviceInterface.Device?.close();
                        return;
                    }

                    // limit update frequency
                    Thread.Sleep(200);
                }

                // Normal loop exit, for example after CloseRequested was set, also closes the
                // device.
                DeviceInterface.Device?.close();
            }
            catch (Exception e)
            {
                // Reached for failures in the connect sequence before polling starts. The error is
                // logged, then a question dialog is shown on the UI thread.
                ErrorLogger.write(e, "Error while connecting to R3X");


                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    QuestionWindow w = new QuestionWindow();
                    // The dialog is placed 160 pixels right of and below the top-left corner of
                    // the main window on screen.
                    Point windowPos = Window.GetWindow(DeviceInterface.DeviceManager.getMainWindow()).PointToScreen(new Point(0, 0));
                    w.Left = windowPos.X + 160;
                    w.Top = windowPos.Y + 160;
                    w.Title = (string)FindResource("TRANSFER_ERROR_TITLE");
                    w.Text = (string)FindResource("TRANSFER_ERROR_TEXT");
                    // Owned by this control's window; falls back to the main window when the
                    // control is not inside a window.
                    w.Owner = Window.GetWindow(this);

                    if (w.Owner == null)
                        w.Owner = Window.GetWindow(DeviceInterface.DeviceManager.getMainWindow());

                    // Confirming the dialog sends the bootloader start command. The device is
                    // closed afterwards whatever the answer.
                    if (w.ShowDialog() == true)
                    {
                        DeviceInterface.Device.sendMessage(DeviceModeMessage.START_BOOTLOADER);
                    }

                    DeviceInterface.Device?.close();
                }));
            }
        }

        /// <summary>
        /// Any state change that leaves the device null or disconnected closes the frame. Close()
        /// dispatches its UI work, so this can run on the device's thread.
        /// </summary>
        private void OnConnectionStateChanged(object sender, EventArgs e)
        {
            if (DeviceInterface.Device == null || !DeviceInterface.Device.connected())
            {
                Close();
            }
        }

        /// <summary>
        /// Shows the Copy effect only for exactly one file with the extension ".r3econf", compared
        /// case-insensitively; anything else shows None. Marking the event handled stops default
        /// drag handling.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if ((files.Length == 1) && (System.IO.Path.GetExtension(files[0]).ToLower() == ".r3econf"))
                {
                    e.Effects = DragDropEffects.Copy;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Repeats the drag-over check before importing, so drops of several files or other
        /// extensions do nothing.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if ((files.Length == 1) && (System.IO.Path.GetExtension(files[0]).ToLower() == ".r3econf"))
                {
                    importConfig(files[0]);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Loads the configuration file into the device object and reports the result with a toast.
        /// On failure the exception is also logged, and the method does not rethrow.
        /// </summary>
        private void importConfig(string filename)
        {
            try
            {
                DeviceInterface.Device.loadSystemConfigFromFile(filename);

                MessageToast w = new MessageToast((string)FindResource("IMPORT_CONFIG_SUCCESSFUL"), Window.GetWindow(this), MessageToastType.Success);
                w.Show();
            }
            catch (Exception e)
            {
                MessageToast w = new MessageToast((string)FindResource("IMPORT_CONFIG_FAILED"), Window.GetWindow(this), MessageToastType.Error);
                w.Show();

                ErrorLogger.write(e, "Error importing configuration");
            }
        }

        //-------------------------------------------------------
        // event handling
        //-------------------------------------------------------
        private void OnMainMenuSelection(object sender, PluginMenuEventArgs e)
        {
            // Only keys starting with "device_" are handled here; all other menu keys are ignored
            // by this handler.
            if (e.selectedKey.StartsWith("device_"))
            {
                if (e.selectedKey == "device_disconnect")
                {
                    // Disconnect only sets the flag; the polling loop notices it and closes the
                    // device.
                    DeviceInterface.Device.CloseRequested = true;
                }
                else if (e.selectedKey == "device_restart_bootloader")
                {
                    // The command is sent before the flag is set and Close() is called, so it
                    // still goes out while the connection is open.
                    DeviceInterface.Device.sendMessage(DeviceModeMessage.START_BOOTLOADER);
                    DeviceInterface.Device.CloseRequested = true;
                    Close();
                }
                else if (e.selectedKey == "device_restart")
                {
                    DeviceInterface.Device.sendMessage(DeviceModeMessage.RESTART_APPLICATION);
                    DeviceInterface.Device.CloseRequested = true;
                    Close();
                }
                else if (e.selectedKey == "device_reset_config")
                {
                    var w = new QuestionWindow();
                    w.Title = (string)FindResource("RESETDEFAULT_TITLE");
                    w.Text = (string)FindResource("RESETDEFAULT_TEXT");
                    // Translating (0,0) to this same element leaves it at (0,0), so the dialog
                    // ends up 160 pixels right of and below the control's top-left corner on
                    // screen.
                    Point windowPos = this.TranslatePoint(new Point(0, 0), this);
                    windowPos = this.PointToScreen(windowPos);
                    w.Left = windowPos.X + 160;
                    w.Top = windowPos.Y + 160;
                    w.Owner = Window.GetWindow(this);

                    if (w.ShowDialog() == true)
                    {
                        // Selects the information page before the reset, so no configuration page
                        // is left showing while the values change.
                        toolbar.SelectedTileId = "PAGE_INFO";

                        // Queued with BeginInvoke, so the reset and send run after this handler
                        // returns. The configuration is reset to defaults, then written to the
                        // device.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            DeviceInterface.Device.resetConfiguration(true);
                            DeviceInterface.Device.sendConfiguration();
                        }));
                    }
                }
                else if (e.selectedKey == "device_import")
                {
                    ConfigDatabaseImportWindow w = new ConfigDatabaseImportWindow(FindResource("IMPORT_CONFIG").ToString(), FindResource("DEVICE_MODECONFIGFILE").ToString(), "*.r3econf");
                    w.Owner = Window.GetWindow(this);

                    // An empty file name means the dialog was cancelled, and nothing is imported.
                    string filename = w.getFileName();
                    if (filename != "")
                    {
                        importConfig(filename);
                    }
                }
                else if (e.selectedKey == "device_export")
                {
                    ConfigDatabaseExportWindow w = new ConfigDatabaseExportWindow(FindResource("EXPORT_CONFIG").ToString(), FindResource("DEVICE_CONFIGFILE").ToString(), "*.r3econf", "");
                    w.Owner = Window.GetWindow(this);

                    string filename = w.getFileName();
                    string comment = w.getComment();
                    if (filename != "")
                    {
                        try
                        {
                            // A ".pdf" extension, in any letter case, writes a PDF report. Any
                            // other name saves the configuration file with the registry user name
                            // and the entered comment.
                            if (filename.ToLower().EndsWith(".pdf"))
                            {
                                PDFWriter writer = new PDFWriter();
                                writer.write(filename);
                            }
                            else
                            {
                                // GetValue returns the given default "" when the "Username" value
                                // is missing.
                                DeviceInterface.Device.saveSystemConfigToFile(filename, DeviceInterface.Regkey.GetValue("Username", "").ToString(), comment);
                            }

                            MessageToast popup = new MessageToast((string)FindResource("EXPORT_CONFIG_SUCCESSFUL"), Window.GetWindow(this), MessageToastType.Success);
                            popup.Show();
                        }
                        catch (Exception ex)
                        {
                            MessageToast popup = new MessageToast((string)FindResource("EXPORT_CONFIG_FAILED"), Window.GetWindow(this), MessageToastType.Error);
                            popup.Show();

                            ErrorLogger.write(ex, "Error exporting configuration");
                        }
                    }
                }
                else if (e.selectedKey == "device_info")
                {
                    DeviceInfoWindow w = new DeviceInfoWindow();
                    w.Owner = Window.GetWindow(this);
                    w.ShowDialog();
                }
                else 
                {
                    // A "device_" key not handled above shows a "not supported" toast.
                    MessageToast popup = new MessageToast((string)FindResource("FUNCTION_NOT_SUPPORTED"), Window.GetWindow(this), MessageToastType.Error);
                    popup.Show();
                }
            }
        }

        /// <summary>
        /// Captures the status object on the raising thread; the dispatched UI update then uses
        /// that captured object.
        /// </summary>
        private void OnStatusDataAvailable(object sender, EventArgs e)
        {
            var status = DeviceInterface.Device.statusData;
            if (status != null)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (!firstStatusInfoReceived)
                    {
                        firstStatusInfoReceived = true;
                    }

                    showMode(status.mode);
                }));
            }
        }

        /// <summary>
        /// Lets pages place overlay elements on the frame's root grid.
        /// </summary>
        public void addToRootGrid(UIElement element)
        {
            rootgrid.Children.Add(element);
        }


        /// <summary>
        /// Allows the device manager to close again; does nothing when there is no manager.
        /// </summary>
        void OnStartupAssistantClosing(object sender, EventArgs e)
        {
            if (DeviceInterface.DeviceManager != null)
                DeviceInterface.DeviceManager.allowClose();
        }

        /// <summary>
        /// Lists the subdirectories of the "r3x" folder under the application directory, sorts them
        /// with DirectorySort and compares the first one's folder name with the device's software
        /// version. Directory.EnumerateDirectories throws if that folder does not exist.
        /// </summary>
        private void OnSystemInformationAvailable(object sender, EventArgs e)
        {
            var info = DeviceInterface.Device.versionInfo;
            if (info != null)
            {
                List<string> dirs = new List<string>(System.IO.Directory.EnumerateDirectories(System.IO.Path.Combine(DeviceInterface.DeviceManager.getData()["app_dir"], "r3x")));

                dirs.Sort(new util.VersionHelper.DirectorySort());

                if (dirs.Count > 0)
                {
                    // The first entry after sorting is taken; its position depends only on
                    // DirectorySort.
                    string last = dirs[0];
                    string software_version = VersionHelper.getSoftwareVersionString(info);
                    // The folder name is the text after the last backslash, so "...\r3x\1.2.0"
                    // gives "1.2.0". A warning toast appears only when compareVersion returns
                    // exactly 1.
                    if (util.VersionHelper.compareVersion(last.Substring(last.LastIndexOf("\\") + 1), software_version) == 1)
                    {

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            MessageToast popup = new MessageToast((string)FindResource("NEW_FIRMWARE_AVAILABLE"), Window.GetWindow(this), MessageToastType.Warning);
                            popup.Show();
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and switches the save button between its "changed" and normal icon
        /// and tooltip, based on whether the configuration has unsaved changes.
        /// </summary>
        private void OnSystemConfigurationChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (DeviceInterface.Device.isSystemConfigChanged())
                {
                    save.Icon = (ImageSource)FindResource("toolbar_save_changed");
                    save.ToolTip = (string)FindResource("TOOLTIP_SAVESETTINGS_CHANGED");
                }
                else
                {
                    save.Icon = (ImageSource)FindResource("toolbar_save");
                    save.ToolTip = (string)FindResource("TOOLTIP_SAVESETTINGS");
                }
            }));
        }

        public void setupAssistandEnded()
        {
        }

        private void OnModeMenuSelection(object sender, PopupMenu.MainMenuEventArgs e)
        {
            int mode_too_change_to = (int)((FrameworkElement)sender).Tag;
        }

        //-------------------------------------------------------
        // interfaces and properties
        //-------------------------------------------------------
        public void showMode(int mode)
        {
            // Mode 1, 2 and 110 highlight the mode 1, mode 2 and rescue icons respectively. For
            // example, mode 110 highlights only rescue, and any other value leaves all three
            // unhighlighted.
            toolbar.setTileIcon("PAGE_MODE1", (ImageSource)FindResource(mode == 1? "toolbar_mode1_selected" : "toolbar_mode1"));
            toolbar.setTileIcon("PAGE_MODE2", (ImageSource)FindResource(mode == 2? "toolbar_mode2_selected" : "toolbar_mode2"));
            toolbar.setTileIcon("PAGE_RESCUE", (ImageSource)FindResource(mode == 110 ? "toolbar_rescue_selected" : "toolbar_rescue"));
        }

        public void showSidebar(System.Windows.Controls.UserControl sidebar)
        {
            // The column width follows the sidebar's ActualWidth. A newly added sidebar has
            // usually not been laid out yet and reports 0, so the width is applied again at
            // ApplicationIdle priority, after layout has run.
            switchScrollPanel.Children.Clear();
            if (sidebar != null)
            {
                switchScrollPanel.Children.Add(sidebar);

                splitGrid.ColumnDefinitions[0].Width = new GridLength(sidebar.ActualWidth, GridUnitType.Pixel);
                if (sidebar.ActualWidth == 0)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        splitGrid.ColumnDefinitions[0].Width = new GridLength(sidebar.ActualWidth, GridUnitType.Pixel);

                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }
            else
            {
                splitGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            }
        }

        public System.Windows.Controls.UserControl getContent()
        {
            // Returns the first child of the content panel, or null if the panel is empty or that
            // child is not a UserControl.
            if (contentPanel.Children.Count == 0)
                return null;
            else
                return contentPanel.Children[0] as System.Windows.Controls.UserControl;
        }


        //-------------------------------------------------------
        // EVENTS
        //-------------------------------------------------------
        private void OnToolbarPageChange(object sender, ToolbarPageChangeEventArgs e)
        {
            // Toolbar selections go through the provider overload, so the sidebar and the page
            // change together.
            switchTo(e.Page.Page);
        }

        private void toolbar_TileRightClick(object sender, ToolbarTilePressedEventArgs e)
        {
            // Hidden shortcut: right-clicking the information tile while holding the left Ctrl key
            // opens the debug page.
            if ((e.Id == "PAGE_INFO") && Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
            {
                if (debugInfo == null)
                    debugInfo = new DebugInformation(this);

                switchTo(debugInfo);
            }
        }

        private void toolbar_CenterButtonPressed(object sender, ToolbarButtonPressedEventArgs e)
        {
            // Moving focus to the toolbar first makes any focused input lose focus before the
            // configuration is sent.
            toolbar.Focus();
            try
            {
                // Clears the "is default" marker before sending. Both calls are inside the try, so
                // a failure in either one shows the failure toast.
                DeviceInterface.Device.setConfigValue("easy.system.is_default", 0);
                DeviceInterface.Device.sendConfiguration();

                MessageToast w = new MessageToast((string)FindResource("SEND_CONFIG_SUCCESSFUL"), Window.GetWindow(this), MessageToastType.Success);
                w.Show();
            }
            catch
            {
                MessageToast w = new MessageToast((string)FindResource("SEND_CONFIG_FAILED"), Window.GetWindow(this), MessageToastType.Error);
                w.Show();
            }
        }

        private void toolbar_RightButtonPressed(object sender, ToolbarButtonPressedEventArgs e)
        {
            // When the daisy-chain key is present, it is cleared and a reconnect is requested;
            // otherwise the reconnect flag is cleared. Either way, the flag below ends the polling
            // loop.
            if (DeviceInterface.DeviceManager.getData().ContainsKey("connect_daisychain"))
            {
                DeviceInterface.DeviceManager.setData("connect_daisychain", "");
                DeviceInterface.DeviceManager.setData("reconnect", "true");
            }
            else
            {
                DeviceInterface.DeviceManager.setData("reconnect", "");
            }
            DeviceInterface.Device.CloseRequested = true;
        }

        //-------------------------------------------------------
        // public interfaces
        //-------------------------------------------------------
        public void switchTo(System.Windows.Controls.UserControl page)
        {
            // A null page is ignored. Otherwise the content is replaced, and PageChanged is raised
            // with the new page.
            if (page != null)
            {
                contentPanel.Children.Clear();
                contentPanel.Children.Add(page);

                if (PageChanged != null)
                {
                    PageSwitchEventArgs e = new PageSwitchEventArgs();
                    e.page = page;
                    PageChanged.Invoke(this, e);
                }
            }
        }

        public void switchTo(IPageProvider page)
        {
            string name = getContent()?.GetType().FullName;
            if (page != null)
            {
                // The provider's sidebar is shown before its page is placed in the content panel.
                showSidebar(page.getSidebar());
            }
            else
            {
                showSidebar(null);
            }
            switchTo(page.getPage());
        }

        /// <summary>
        /// Raised by switchTo(UserControl) after the content panel has been updated.
        /// </summary>
        public event EventHandler<PageSwitchEventArgs> PageChanged;

        public void Close()
        {
            // Setting the flag stops the polling loop. The UI removal and device close are
            // dispatched, so Close() can be called from any thread; the control is removed only
            // when its parent is a Grid.
            if (DeviceInterface.Device != null)
                DeviceInterface.Device.CloseRequested = true;

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.Parent is Grid)
                {
                    ((Grid)this.Parent).Children.Remove(this);
                }

                DeviceInterface.Device?.close();
            }));
        }
    }
}

/*
 * A WPF user control that acts as the shell of the device manager. It finds a device over USB
 * serial through a background finder, or over Bluetooth serial, Bluetooth LE, TCP or a transport
 * server when the user picks one from the device list window. It runs device detection on the link
 * and hands the link to the first device plugin that accepts it, then shows that plugin's page.
 * When the page finishes, or the attempt fails, it brings back the idle UI. A shared string
 * dictionary and the flags connecting, app_running and plugin_running tie the steps together: they
 * decide whether the device list may show, which menu entries appear and whether a finished page
 * leads to a reconnect. init must run once after construction, and each connect path stops the
 * serial search while each end path restarts it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Plugin;
using Plugin.device;
using STHControls;
using STHControls.component;
using STHControls.dialog;
using STHControls.util;
using DeviceManager.devicelist;
using DeviceManager.communication.btle;
using DeviceManager.communication.connection;
using DeviceManager.communication;
using DeviceManager.util;
using DeviceManager.settings;
using UITool = DeviceManager.util.UITool;
using OnlineUpdate;
using static DeviceManager.devicelist.DeviceListWindow;

namespace DeviceManager.gui.content
{
    public partial class DeviceContentControl : UserControl, IPluginDeviceManager, Plugin.tool.IPluginToolManager
    {
        /// <summary>
        /// Milliseconds that connectTransportserverChannel waits for the channel to open or fail
        /// before it throws a TimeoutException.
        /// </summary>
        private const int TRANSPORTSERVER_CHANNEL_CONNECT_TIMEOUT = 15000;
        /// <summary>
        /// Transport server entry of the last successful connection. When the shared data holds a
        /// reconnect key, OnPluginHandlerFinished connects to it again and then clears it.
        /// </summary>
        private TransportserverDeviceWindowEventArgs currentTransportserverConnection = null;


        /// <summary>
        /// Milliseconds the UI thread sleeps in OnPluginHandlerFinished before it starts a
        /// reconnect.
        /// </summary>
        private const int RECONNECT_DELAY = 100;

        /// <summary>
        /// Outgoing Bluetooth serial ports, collected once by initBT and copied into the device
        /// list window when that window is first created.
        /// </summary>
        private List<BTDeviceWindowEventArgs> btList = new List<BTDeviceWindowEventArgs>();
        /// <summary>
        /// Version info of the device last passed to startDeviceConfig. A stopconnect request
        /// copies it into lastErrorDeviceInfo.
        /// </summary>
        private DeviceManager.communication.VersionMessage lastDeviceInfo = null;
        /// <summary>
        /// Version info of the device whose last hand-over failed, was cancelled or was stopped.
        /// While it is set, OnSerialSearchEvent ignores that same device on USB, and
        /// showDeviceConfigError does not report it twice over a serial link.
        /// </summary>
        private DeviceManager.communication.VersionMessage lastErrorDeviceInfo = null;
        /// <summary>
        /// Serial connection from the latest finder event that carried one. It supplies the COM
        /// port for the no-device tooltip and for remote share.
        /// </summary>
        private DeviceManager.communication.connection.SerialConnection currentSerialPort = null;
        /// <summary>
        /// Counts NO_DEVICE events while lastErrorDeviceInfo is set, and is reset when a USB
        /// connection starts. Ten or more events clear the blocked device.
        /// </summary>
        private int serialNoDeviceCount = 0;

        public event EventHandler<PluginMenuEventArgs> MainMenuSelection;
        public event EventHandler DeviceManagerDataChanged;

        /// <summary>
        /// Number of detection tries for a first connect over TCP or transport server, and for
        /// every BT and BTLE attempt. The try index shown in the connect window runs from 0 to 2.
        /// </summary>
        private const int INITIAL_SEARCH_ATTEMPTS = 3; //initial search

        /// <summary>
        /// Total milliseconds a reconnect in OnTCPConnect or OnTransportserverConnect keeps
        /// retrying detection.
        /// </summary>
        private const int RECONNECT_SEARCH_TIMEOUT = 20000;
        /// <summary>
        /// Pause in milliseconds between reconnect detection tries.
        /// </summary>
        private const int RECONNECT_SEARCH_DELAY = 500;

        /// <summary>
        /// TCP entry of the last successful connection. It is used for a reconnect in the same way
        /// as currentTransportserverConnection.
        /// </summary>
        private TCPDeviceWindowEventArgs currentTCPConnection = null;
        /// <summary>
        /// Entries read from wifi.enable. It stays null when that file is absent or cannot be read,
        /// and the device list then gets no TCP entries.
        /// </summary>
        private List<TCPDeviceWindowEventArgs> tcpList = null;

        /// <summary>
        /// Null when initBTLE found no Bluetooth LE support. The device list learns this through
        /// setBTLEAvailable.
        /// </summary>
        private DeviceManager.communication.btle.IBTLEManager btleManager;
        /// <summary>
        /// BTLE entry of the last successful connection, kept for a reconnect.
        /// </summary>
        private BTLEDeviceWindowEventArgs currentBTLEConnection = null;

        /// <summary>
        /// Created on the first toggle, then reused. The main window's Closed event disposes it.
        /// </summary>
        private DeviceManager.remotedesktop.RemoteDesktop remoteDesktop = null;

        private SoftKeyboard softKeyboard = new SoftKeyboard();

        /// <summary>
        /// Created by the first showDeviceWindow call that shows it. After that only its visibility
        /// changes, and its connect events lead to the OnBTLEConnect, OnBTConnect, OnTCPConnect and
        /// OnTransportserverConnect handlers.
        /// </summary>
        private DeviceListWindow deviceListWindow = null;

        /// <summary>
        /// Loaded from transportserver.ini in init and handed to the device list window.
        /// </summary>
        private TransportServerConfig transportServerConfig;

        /// <summary>
        /// Progress dialog of the running connection attempt. Every failure path closes it and sets
        /// this field to null. On success startDeviceConfig closes it too, unless the data holds
        /// connectwindow_stepcount; then OnPluginHandlerFinished closes it.
        /// </summary>
        private ConnectWindow connectWindow = null;
        /// <summary>
        /// Detector shared by every connect path. After a successful search, getDeviceTypeInfo and
        /// deviceInfo describe the device found, so callers read them right after the search.
        /// </summary>
        private DeviceDetection deviceDetection;

        /// <summary>
        /// Device interface handed to the plugin. Exit paths ask its connection to signal a close
        /// request, and OnMainWindowClosed closes it.
        /// </summary>
        private DeviceInterfaceImpl currentConnection = null;

        /// <summary>
        /// Device list state last applied by showDeviceWindow. It is also STATE_HIDDEN when the
        /// list was hidden because a page is running.
        /// </summary>
        private DeviceWindowState comportState = DeviceWindowState.STATE_HIDDEN;

        /// <summary>
        /// Set by preventClose. While it is not null, OnClosing cancels every close and shows this
        /// text.
        /// </summary>
        private string noCloseHint = null;
        /// <summary>
        /// Set by queryClose. While it is not null, OnClosing asks this question and cancels the
        /// close on a No answer.
        /// </summary>
        private string noCloseQuestion = null;

        /// <summary>
        /// Per-user settings key. CreateSubKey opens it if it exists and creates it if not.
        /// </summary>
        private Microsoft.Win32.RegistryKey regkey;
        /// <summary>
        /// Entries added by plugins. A key with text becomes a clickable item, an empty key with
        /// text becomes a titled separator, and anything else becomes a plain separator. The list
        /// is cleared when a page finishes.
        /// </summary>
        private List<KeyValuePair<string, string>> mainMenuItems = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Entries added by tool plugins through addToolMenuItem, in the same format as
        /// mainMenuItems.
        /// </summary>
        private List<KeyValuePair<string, string>> toolMenuItems = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Key/value store shared with plugins through getData and setData. It holds paths, locale,
        /// scale, registry settings, touch_input, com_port and the flags that steer connections:
        /// reconnect, connect_daisychain, stopconnect, onlineupdate and the connectwindow_* keys.
        /// </summary>
        private Dictionary<string, string> deviceManagerData = new Dictionary<string, string>();

        /// <summary>
        /// Page currently placed in windowGrid.
        /// </summary>
        private UserControl currentWSF = null;

        private Window parentWindow = null;

        /// <summary>
        /// Only set while, or after, the settings dialog is open. OnMainWindowClosed closes it if
        /// it is still set.
        /// </summary>
        private SettingsWindow settingsWindow = null;

        /// <summary>
        /// Serial (USB) device search. It is created in init's deferred step and set to null when
        /// settings force a restart, so every use checks it for null.
        /// </summary>
        private DeviceManager.communication.SerialDeviceFinder finder = null;

        private bool fullscreen = false;

        /// <summary>
        /// Result of the plugin that accepted the current device, or null when there is none.
        /// showMenu asks it whether to list the plugin's main menu items.
        /// </summary>
        private IPluginDeviceHandlerResult deviceHandler = null;

        /// <summary>
        /// True while any page fills the window, whether it is a device page or one from
        /// prepareShowPage. While true, showMenu leaves out the application section and
        /// showDeviceWindow keeps the list hidden.
        /// </summary>
        private bool app_running = false;
        /// <summary>
        /// True only for pages opened through prepareShowPage. On its own it lets showMenu list the
        /// plugin main menu items.
        /// </summary>
        private bool plugin_running = false;

        /// <summary>
        /// True from the start of a connection attempt until startDeviceConfig or a failure path
        /// clears it. While it is set, showDeviceWindow accepts only hiding, and showMenu leaves
        /// out remote share.
        /// </summary>
        private volatile bool connecting = false;

        /// <summary>
        /// Device plugins loaded from app_dir in init. startDeviceConfig asks them in this order.
        /// </summary>
        private ICollection<Plugin.device.IPluginDeviceHandler> plugins = null;
        /// <summary>
        /// Tool plugins loaded from app_dir. The first one returning a result for a menu key owns
        /// that key.
        /// </summary>
        private ICollection<Plugin.tool.IPluginTool> toolplugins = null;

        /// <summary>
        /// Language dictionary for the chosen locale. It is merged into this control, UITool and
        /// the controls library.
        /// </summary>
        private ResourceDictionary dict = null;

        /// <summary>
        /// Only opens the registry key and hides the connection indicator. The rest of the setup
        /// waits for init, which needs the parent window.
        /// </summary>
        public DeviceContentControl()
        {
            this.InitializeComponent();

            regkey = Registry.CurrentUser.CreateSubKey(ApplicationData.RegistryPath);

            connectionGrid.Visibility = System.Windows.Visibility.Collapsed;

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Sets up screenshot capture for the window holding this control. Images are saved at
        /// double scale, including sub-windows, into a Screenshots folder under the user's
        /// documents, and the saver keeps its own settings under the application registry path.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ScreenShotSaver screenshotSaver = new ScreenShotSaver(Window.GetWindow(this));
            screenshotSaver.BasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Device Manager\Screenshots");
            screenshotSaver.FileBehavior = ScreenShotSaverFileBehavior.CreateDir;
            screenshotSaver.Filename = "Device Manager.png";
            screenshotSaver.Scale = 2.0d;
            screenshotSaver.ImageBehavior = ScreenShotSaverImageBehavior.IncludeSubWindows;
            screenshotSaver.SettingsRegistryPath = ApplicationData.RegistryPath;

            screenshotSaver.HotkeyPressed += ((object sdr, ScreenShotSaverEventArgs args) =>
            {
                e.Handled = false;
            });
        }

        /// <summary>
        /// Sets up the control once for its hosting window. It builds the shared data, language and
        /// scale, and loads plugins and manuals. It starts the BLE scan, the update check, the news
        /// check and the config-file check, and last, deferred through the dispatcher, the serial
        /// device search. The shared data is filled with Add, so a second call would throw on the
        /// first key that already exists.
        /// </summary>
        public void init(Window parent, bool fullscreen)
        {
            this.fullscreen = fullscreen;
            this.parentWindow = parent;
            // Activation is hooked so a fullscreen window applies the scale layout again. Closing
            // the window releases the finder, the settings window and the device connection.
            parent.Activated += OnMainWindowActivated;

            parent.Closed += OnMainWindowClosed;

            Environment.SpecialFolder folder = System.Environment.SpecialFolder.Personal;
            // User data folder under the documents folder. CreateDirectory does nothing when the
            // folder already exists.
            string filepath = System.IO.Path.Combine(Environment.GetFolderPath(folder), @"Device Manager\");
            System.IO.Directory.CreateDirectory(filepath);
            // Application path is the folder of the running assembly. devices.ini,
            // transportserver.ini, wifi.enable, manuals and plugins are all looked up relative to
            // it.
            ApplicationData.ApplicationPath = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

            transportServerConfig = TransportServerConfig.load(System.IO.Path.Combine(ApplicationData.ApplicationPath, "transportserver.ini"));

            deviceManagerData.Add("user_data_dir", filepath);
            deviceManagerData.Add("app_dir", ApplicationData.ApplicationPath);
            deviceManagerData.Add("registry_path", ApplicationData.RegistryPath);
            // Registry values default to getDefaultLanguage's choice, a scale of 100 percent and
            // no auto-open.
            deviceManagerData.Add("locale", regkey.GetValue("Locale", getDefaultLanguage()).ToString());
            deviceManagerData.Add("scale", regkey.GetValue("DisplayScale", "100").ToString());
            deviceManagerData.Add("autoopen_expert", regkey.GetValue("AutoOpenExpert", "false").ToString());
            // Every value under the Settings subkey is copied as a string. A value named like a
            // key added above, for example locale, makes Add throw.
            RegistryKey settingsRegkey = Registry.CurrentUser.CreateSubKey(ApplicationData.RegistryPath + @"\Settings");
            foreach (string key in settingsRegkey.GetValueNames())
            {
                deviceManagerData.Add(key, settingsRegkey.GetValue(key, "").ToString());
            }

            // The controls library only gets de or en: any locale other than deutsch maps to en.
            STHControlManager.init((deviceManagerData["locale"] == "deutsch") ? "de" : "en", null);

            // Scale is stored as a percent string, so "125" gives 1.25. Convert.ToInt16 throws on
            // text that is not a number.
            double scaleValue = Convert.ToInt16(deviceManagerData["scale"]) / 100.0d;
            STHControlManager.SCALE = scaleValue;

            // Tag carries the factor only when it is not 100 percent. OnMainWindowSizeChanged does
            // nothing while Tag is null.
            if (deviceManagerData["scale"] != "100")
            {
                this.Tag = scaleValue;
            }

            // These handlers go on getMainWindow, which returns the parent stored above, so
            // parentWindow must be set before this point.
            getMainWindow().SizeChanged += OnMainWindowSizeChanged;
            getMainWindow().Closing += OnClosing;
            getMainWindow().Closed += OnClosed;

            // The touch keyboard is wired up only in fullscreen on touch hardware. The handler is
            // added with handledEventsToo true, so focus events that others already handled still
            // reach it. touch_input records the outcome in the shared data.
            if (fullscreen && SoftKeyboard.HasTouchInput())
            {
                getMainWindow().AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(OnElementGotKeyboardFocus), true);
                deviceManagerData["touch_input"] = "true";
            }
            else
            {
                deviceManagerData["touch_input"] = "false";
            }

            //init dictionary
            dict = new ResourceDictionary();
            // The language file path is built from the locale name, for example
            // res\lang\english.xaml, so each locale value needs a matching file.
            dict.Source = UITool.getResourceURI(@"res\lang\" + deviceManagerData["locale"] + ".xaml");
            this.Resources.MergedDictionaries.Add(dict);

            UITool.dict = dict;

            STHControlManager.RESOURCES.MergedDictionaries.Add(dict);

            // Detection rules come from devices.ini next to the application.
            deviceDetection = new DeviceManager.communication.DeviceDetection(System.IO.Path.Combine(ApplicationData.ApplicationPath, "devices.ini"));

            // BTLE comes first so that btleManager, or null, is known before the device list is
            // built. initBT and initTCP only fill lists that showDeviceWindow reads later.
            initBTLE();
            initBT();
            initTCP();

            // The soft keyboard button shows only when the SoftKeyboard setting is "true".
            // showSettings updates it live.
            bool softkeyboard = (regkey.GetValue("SoftKeyboard", "false").ToString() == "true");
            btnSoftkeyBoard.Visibility = softkeyboard ? Visibility.Visible : Visibility.Collapsed;

            // Device plugins are kept for startDeviceConfig. Tool plugins get this control through
            // registerTool at once, and through it they can add tool menu items.
            plugins = PluginManager.loadPlugins(deviceManagerData["app_dir"]);
            toolplugins = ToolPluginManager.loadPlugins(deviceManagerData["app_dir"]);
            foreach (var p in toolplugins)
            {
                p.registerTool(this);
            }

            // Manual entries for the locale are read from manual\manual.ini. The manual button
            // appears only if at least one was loaded.
            ManualManager.load(System.IO.Path.Combine(deviceManagerData["app_dir"], @"manual\manual.ini"), deviceManagerData["locale"]);
            showManualsButton(true);

            // UpdateInterval 0 turns the check off; 1, 2 and 3 need at least 1, 7 or 30 whole days
            // since the last check. Example: interval 2 with 8 days gives 8 >= 7, so a silent
            // check thread starts. Days are truncated, so 6.9 days counts as 6.
            int updateInterval = Convert.ToInt16(regkey.GetValue("UpdateInterval", "1"));
            if (updateInterval > 0)
            {
                DateTime lastDate = ApplicationData.getLastUpdated();
                DateTime now = DateTime.Now;

                int days = (int)(now - lastDate).TotalDays;
                if (((days >= 1) && (updateInterval == 1)) || ((days >= 7) && (updateInterval == 2)) || ((days >= 30) && (updateInterval == 3)))
                {
                    // The argument true makes updateCheckThread say nothing when no update exists
                    // or the check fails.
                    System.Threading.Thread updateThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(updateCheckThread));
                    updateThread.Start(true);
                }
            }

            // Tells the deferred step below not to start the serial search while the news page is
            // open.
            bool startedwithNews = false;
            try
            {
                NewsManager newsManager = new OnlineUpdate.NewsManager(ApplicationData.ApplicationPath, ApplicationData.RegistryPath);
                long latestInstalled = newsManager.getLatestInstalled();
                long lastRead = newsManager.getLastRead();
                // News is unread when the newest installed entry is newer than the last read one.
                // The page is queued at Background priority. Its Finished event goes to
                // OnPluginHandlerFinished like any page's, and that handler starts the serial
                // search. Any exception in this check is ignored.
                if (latestInstalled > lastRead)
                {
                    startedwithNews = true;
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        DeviceManager.news.NewsPage n = new DeviceManager.news.NewsPage(dict, deviceManagerData["locale"]);
                        n.Finished += OnPluginHandlerFinished;
                        prepareShowPage(n);
                    }));
                }

            }
            catch (Exception) { }

            //check for updated config file
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // Runs on its own thread. When the configuration file has changed, the question is
                // asked on the UI thread, and a Yes launches the updater and closes the main
                // window.
                OnlineUpdate.UpdateManager updateManager = new OnlineUpdate.UpdateManager(ApplicationData.ApplicationPath, deviceManagerData["locale"]);
                if (updateManager.checkIniFileChanged()) //config file changed...
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (new QuestionWindow() { Owner = getMainWindow(), Text = (string)FindResource("UPDATE_CONFIG_CHANGED"), Title = getMainWindow().Title }.ShowDialog() == true)
                        {
                            try
                            {
                                string instanceParam = "";
                                // The -instance argument is added only when an instance name is
                                // set. The same pattern is used wherever the updater starts.
                                if (ApplicationData.InstanceName != "")
                                    instanceParam = " -instance=" + ApplicationData.InstanceName;
                                updateManager.startUpdater("-startupdate" + instanceParam);
                            }
                            catch (Exception) { }

                            // The window closes after a Yes even if launching the updater threw,
                            // because that exception is ignored.
                            getMainWindow().Close();
                        }
                    }));
                }
            })).Start();

            // The window lock setting applies only when the host is a MainWindow.
            if (getMainWindow() is MainWindow)
            {
                ((MainWindow)getMainWindow()).windowHandler.LockWindow = (regkey.GetValue("LockWindow", "false").ToString() == "true");
            }

            // Deferred until the current dispatcher work is done. The finder uses the Comport
            // setting, which defaults to AUTO.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                finder = new SerialDeviceFinder(regkey.GetValue("Comport", "AUTO").ToString());
                finder.searchEvent += OnSerialSearchEvent;
                if (!startedwithNews) // else the search starts when the news page has finished (OnPluginHandlerFinished)
                {
                    this.showDeviceWindow(DeviceWindowState.STATE_NOINTERFACE);
                    finder.startSearch();
                }
            }));

        }

        /// <summary>
        /// Thread body for update checks. paramObj is a boxed bool; true suppresses both the "no
        /// update" message and the error message. All UI work is posted to the dispatcher because
        /// this code runs off the UI thread.
        /// </summary>
        private void updateCheckThread(object paramObj)
        {
            System.Threading.Thread.CurrentThread.Name = "UpdateCheckThread";
            bool silent = (bool)paramObj;
            try
            {
                OnlineUpdate.UpdateManager updateManager = new OnlineUpdate.UpdateManager(deviceManagerData["app_dir"], deviceManagerData["locale"]);

                bool res = updateManager.checkUpdatesAvailable();
                // The last-check time is stored as soon as the check returns, whether or not an
                // update exists, and init uses it for the interval test. A check that throws
                // leaves the time unchanged.
                ApplicationData.setLastUpdated();
                if (res)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // On Yes the updater starts and the main window closes, even if the launch
                        // failed.
                        if (new QuestionWindow() { Owner = getMainWindow(), Text = (string)FindResource("UPDATE_AVAILABLE"), Title = getMainWindow().Title }.ShowDialog() == true)
                        {
                            try
                            {
                                string instanceParam = "";
                                if (ApplicationData.InstanceName != "")
                                    instanceParam = " -instance=" + ApplicationData.InstanceName;
                                updateManager.startUpdater("-startupdate" + instanceParam);
                            }
                            catch (Exception) { }

                            getMainWindow().Close();
                        }
                    }));
                }
                else
                {
                    if (silent) return;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        new MessageWindow { IconType = MessageWindow.Icon.INFO, Owner = getMainWindow(), Text = (string)FindResource("UPDATE_NOT_AVAILABLE"), Title = getMainWindow().Title }.Show();
                    }));
                }
            }
            catch (Exception)
            {
                if (silent) return;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    new MessageWindow { IconType = MessageWindow.Icon.ERROR, Owner = getMainWindow(), Text = (string)FindResource("UPDATE_ERROR"), Title = getMainWindow().Title }.Show();
                }));
            }
        }

        /// <summary>
        /// Shows or hides the device list window. A visible state is applied only when no attempt
        /// is running and no page is shown; a visible request while a page runs falls into the
        /// hiding branch. Nothing happens when the state equals comportState, so a repeated call
        /// does not refresh the tooltip. Any exception is swallowed.
        /// </summary>
        private void showDeviceWindow(DeviceWindowState state)
        {
            // While connecting, only hiding gets through, so a finder event that arrives during an
            // attempt cannot bring the list back.
            if (connecting && (state != DeviceWindowState.STATE_HIDDEN))
            {
                return;
            }

            if (comportState != state)
            {
                try
                {
                    if ((state != DeviceWindowState.STATE_HIDDEN) && ((plugin_running == false) && (app_running == false)))
                    {
                        // Created on first need. The connect events are wired and the preset TCP
                        // and BT entries are copied in only this once.
                        if (deviceListWindow == null)
                        {
                            deviceListWindow = new DeviceListWindow(transportServerConfig, dict, getMainWindow());

                            deviceListWindow.connectBTLE += OnBTLEConnect;
                            deviceListWindow.connectBT += OnBTConnect;
                            deviceListWindow.connectTCP += OnTCPConnect;
                            deviceListWindow.connectTransportserver += OnTransportserverConnect;
                            // BTLE is offered only if initBTLE found an adapter.
                            deviceListWindow.setBTLEAvailable(btleManager != null);
                            deviceListWindow.Show();

                            if (tcpList != null)
                            {
                                foreach (TCPDeviceWindowEventArgs t in tcpList)
                                {
                                    deviceListWindow.addTCP(t.tcpName, t.tcpAddress, t.tcpPort);
                                }
                            }

                            foreach (BTDeviceWindowEventArgs e in btList)
                            {
                                deviceListWindow.addBT(e.btName, e.btAddress, e.comPort);
                            }
                        }

                        if (deviceListWindow != null)
                        {
                            // NOINTERFACE and INTERFACEBUSY disable the USB entry and give a hint;
                            // NO_DEVICE enables it.
                            if (state == DeviceWindowState.STATE_NOINTERFACE)
                            {
                                deviceListWindow.setUSBAvailable(false);
                                deviceListWindow.setUSBTooltip((string)FindResource("CONNECTION_HINT_NOINTERFACE"));
                            }
                            if (state == DeviceWindowState.STATE_INTERFACEBUSY)
                            {
                                deviceListWindow.setUSBAvailable(false);
                                deviceListWindow.setUSBTooltip((string)FindResource("CONNECTION_HINT_DEVICEBUSY"));
                            }
                            if (state == DeviceWindowState.STATE_NO_DEVICE)
                            {
                                deviceListWindow.setUSBAvailable(true);

                                string s = "";
                                if (currentSerialPort != null)
                                {
                                    // $COMPORT$ in the resource text is replaced by the port from
                                    // the last finder event, for example COM3. Before any such
                                    // event the tooltip stays empty.
                                    s = ((string)FindResource("CONNECTION_HINT_NODEVICE")).Replace("$COMPORT$", currentSerialPort.Info["DEVICE_PORT"]);
                                }
                                deviceListWindow.setUSBTooltip(s);
                            }

                            // During a reconnect the list is updated but kept out of sight.
                            if (!deviceManagerData.ContainsKey("reconnect"))
                            {
                                deviceListWindow.Visibility = Visibility.Visible;
                            }
                        }

                        // The connection indicator is hidden whenever the list is shown.
                        connectionGrid.Visibility = Visibility.Collapsed;
                        comportState = state;
                    }
                    else
                    {
                        if (deviceListWindow != null)
                        {
                            deviceListWindow.Visibility = Visibility.Hidden;
                        }

                        this.comportState = DeviceWindowState.STATE_HIDDEN;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns deutsch for any installed UI culture whose name starts with de, such as de-DE or
        /// de-AT, and english otherwise. These names are also the language file names.
        /// </summary>
        private string getDefaultLanguage()
        {
            string retval = "english";

            if (System.Globalization.CultureInfo.InstalledUICulture.Name.StartsWith("de"))
            {
                retval = "deutsch";
            }

            return retval;
        }

        /// <summary>
        /// Runs on every keyboard focus change in the main window. A focused TextBox opens the
        /// touch keyboard; any other focused element closes it.
        /// </summary>
        private void OnElementGotKeyboardFocus(object sender, RoutedEventArgs args)
        {
            object elem = FocusManager.GetFocusedElement(getMainWindow());
            if (elem is TextBox)
            {
                object parent = ((TextBox)elem).Parent;
                // A TextBox inside a Grid whose parent type is named NumberBox first gets the
                // Number input scope. The type is matched by name only, whatever its namespace.
                if ((parent is Grid) && (((Grid)parent).Parent.GetType().Name == "NumberBox"))
                {
                    InputScope numberScope = new InputScope();
                    numberScope.Names.Add(new InputScopeName(InputScopeNameValue.Number));
                    ((TextBox)elem).InputScope = numberScope;
                }

                softKeyboard.ShowTouchKeyboard(false);
            }
            else
            {
                softKeyboard.HideTouchKeyboard();
            }
        }

        /// <summary>
        /// Asks the device connection, if there is one, to signal a close request, then closes the
        /// main window. OnClosing can still cancel the close.
        /// </summary>
        private void OnCloseButtonPressed(object sender, EventArgs e)
        {
            DeviceManager.communication.connection.IConnection con = currentConnection?.Connection as DeviceManager.communication.connection.IConnection;
            if (con != null)
                con.fireRequestClose();
            getMainWindow().Close();
        }

        /// <summary>
        /// Opens a page that is not tied to a connected device, such as news, remote share or a
        /// tool page. The finder is stopped and its port closed first. Both running flags are set
        /// before the list is hidden, so no later event can show the list while the page is up. A
        /// null window does nothing.
        /// </summary>
        public void prepareShowPage(UserControl window, string name = "")
        {
            currentWSF = window;
            if (currentWSF != null)
            {
                if (finder != null)
                {
                    finder.stopSearch();
                    finder.closePort();
                }

                app_running = true;
                plugin_running = true;
                lblPluginRunning.Visibility = System.Windows.Visibility.Visible;
                lblPluginRunning.Content = name;

                showManualsButton(false);
                showDeviceWindow(DeviceWindowState.STATE_HIDDEN);

                showPage(currentWSF, name);
            }
        }

        /// <summary>
        /// Builds a fresh context menu under btnMenu each time it opens. Plugin main items come
        /// first when the handler allows them or a prepareShowPage page runs. The application
        /// section appears only while no page is shown. Info and exit are always present.
        /// </summary>
        private void showMenu()
        {
            ContextMenu menu = new ContextMenu();

            Style style = this.TryFindResource("window_context_menu") as Style;
            if (style != null)
            {
                menu.Style = style;
            }

            if ((deviceHandler != null && deviceHandler.showMainMenuItems()) || plugin_running)
            {
                foreach (KeyValuePair<string, string> item in mainMenuItems)
                {
                    // A key with text is a clickable item, an empty key with text is a titled
                    // separator, and any other pair is a plain separator.
                    if (item.Key != "" && item.Value != "")
                    {
                        MenuItem i = new MenuItem();
                        i.Tag = item.Key;
                        i.Header = item.Value;
                        // The click reads the key back from Tag and raises MainMenuSelection with
                        // it. With no subscriber nothing happens.
                        i.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                        {
                            string key = (s as MenuItem).Tag as string;
                            if (MainMenuSelection != null)
                            {
                                PluginMenuEventArgs parg = new PluginMenuEventArgs();
                                parg.selectedKey = key;
                                MainMenuSelection(this, parg);
                            }
                        });
                        menu.Items.Add(i);
                    }
                    else if (item.Key == "" && item.Value != "")
                    {
                        Separator s = new Separator();
                        s.Tag = item.Value;
                        s.Style = (Style)FindResource("window_menu_text_separator");
                        menu.Items.Add(s);
                    }
                    else
                    { //sep
                        menu.Items.Add(new Separator());
                    }
                }
            }

            if (app_running == false)
            {
                // A separator is added only when plugin items exist, but even when they were not
                // shown.
                if (mainMenuItems.Count != 0)
                    menu.Items.Add(new Separator());

                MenuItem news = new MenuItem();
                news.Header = FindResource("MENU_NEWS");
                news.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                {
                    DeviceManager.news.NewsPage w = new DeviceManager.news.NewsPage(dict, deviceManagerData["locale"]);
                    w.Finished += OnPluginHandlerFinished;
                    prepareShowPage(w);
                });
                menu.Items.Add(news);


                bool rsdevice = (regkey.GetValue("RemoteShareDevice", "false").ToString() == "true");
                bool rsdevicemanager = (regkey.GetValue("RemoteShareDeviceManager", "false").ToString() == "true");

                // Remote share entries appear only when idle: no attempt running, the connection
                // indicator hidden, and at least one of the two settings on.
                if ((connecting == false) && (connectionGrid.Visibility != Visibility.Visible) && (rsdevice || rsdevicemanager))
                {
                    Separator sremoteshare = new Separator() { Tag = FindResource("MENU_REMOTE_SHARE_SEPARATOR").ToString(), Style = (Style)FindResource("window_menu_text_separator") };
                    menu.Items.Add(sremoteshare);

                    if (rsdevice)
                    {
                        MenuItem itemRemoteShare = new MenuItem()
                        {
                            Header = FindResource("MENU_REMOTE_SHARE")
                        };
                        itemRemoteShare.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                        {
                            string comPort = null;

                            string p;
                            // Remote share gets the COM port from the last finder event, or null
                            // when none is known.
                            if (currentSerialPort != null && currentSerialPort.Info.TryGetValue("DEVICE_PORT", out p))
                                comPort = p;

                            DeviceManager.remoteshare.RemoteShare remoteshare = new DeviceManager.remoteshare.RemoteShare(dict, comPort);
                            remoteshare.Finished += OnPluginHandlerFinished;
                            prepareShowPage(remoteshare, FindResource("REMOTE_SHARE_TITLE").ToString());
                        });
                        menu.Items.Add(itemRemoteShare);
                    }
                    if (rsdevicemanager)
                    {
                        // The label reflects whether remote desktop was running when the menu was
                        // built.
                        MenuItem itemRemoteDesktop = new MenuItem() { Header = FindResource(remoteDesktop != null && remoteDesktop.IsRunning ? "MENU_REMOTE_DESKTOP_STOP" : "MENU_REMOTE_DESKTOP_START") };
                        itemRemoteDesktop.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                        {
                            this.toggleRemoteDesktop();
                        });
                        menu.Items.Add(itemRemoteDesktop);
                    }
                }
                

                if (this.toolMenuItems.Count != 0)
                {
                    Separator stool = new Separator() { Tag = FindResource("MENU_TOOLS_SEPARATOR").ToString(), Style = (Style)FindResource("window_menu_text_separator") };
                    menu.Items.Add(stool);
                }
                foreach (KeyValuePair<string, string> item in this.toolMenuItems)
                {
                    if (item.Key != "" && item.Value != "")
                    {
                        MenuItem i = new MenuItem();
                        i.Tag = item.Key;
                        i.Header = item.Value;
                        i.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                        {
                            string key = (s as MenuItem).Tag as string;

                            // Tool plugins are asked in load order, and the first non-null result
                            // owns the key. A result without a window ends the search and shows
                            // nothing.
                            foreach (var p in toolplugins)
                            {
                                Plugin.tool.IPluginToolResult result = p.handle(key);
                                if (result != null)
                                {
                                    UserControl w = result.getWindow();
                                    string name = result.getName();
                                    if (w == null) break;
                                    contentGrid.Visibility = Visibility.Collapsed;

                                    result.Finished += OnPluginHandlerFinished;
                                    prepareShowPage(w, name);
                                    break;
                                }
                            }

                        });
                        menu.Items.Add(i);
                    }
                    else if (item.Key == "" && item.Value != "")
                    {
                        Separator s = new Separator();
                        s.Tag = item.Value;
                        s.Style = (Style)FindResource("window_menu_text_separator");
                        menu.Items.Add(s);
                    }
                    else
                    { //sep
                        menu.Items.Add(new Separator());
                    }
                }

                Separator sUpdate = new Separator() { Tag = FindResource("MENU_ONLINEUPDATE_SEPARATOR").ToString(), Style = (Style)FindResource("window_menu_text_separator") };
                menu.Items.Add(sUpdate);

                MenuItem itemUpdate = new MenuItem();
                itemUpdate.Header = FindResource("MENU_ONLINEUPDATE");
                itemUpdate.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                {
                    System.Threading.Thread updateThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(updateCheckThread));
                    // false makes this check report both "no update" and errors to the user.
                    updateThread.Start(false);
                });
                menu.Items.Add(itemUpdate);


                MenuItem packUpdate = new MenuItem();
                packUpdate.Header = FindResource("MENU_PACKAGEMANAGER");
                packUpdate.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                {
                    // Starts the package manager through the updater. Then it asks the device
                    // connection to signal a close request and closes the main window, even when
                    // the launch failed.
                    try
                    {
                        string instanceParam = "";
                        if (ApplicationData.InstanceName != "")
                            instanceParam = " -instance=" + ApplicationData.InstanceName;
                        new OnlineUpdate.UpdateManager(deviceManagerData["app_dir"], deviceManagerData["locale"]).startUpdater("-packagemanager" + instanceParam);
                    }
                    catch (Exception) { }

                    IConnection con = currentConnection?.Connection as IConnection;
                    if (con != null)
                        con.fireRequestClose();
                    getMainWindow().Close();
                });
                menu.Items.Add(packUpdate);

                menu.Items.Add(new Separator());

                MenuItem settingsItem = new MenuItem();
                settingsItem.Header = FindResource("MENU_SETTINGS");
                settingsItem.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                {
                    showSettings();
                });
                menu.Items.Add(settingsItem);
            }

            Separator sInfo = new Separator();
            sInfo.Style = (Style)FindResource("window_menu_separator_big");
            menu.Items.Add(sInfo);

            MenuItem infoItem = new MenuItem();
            infoItem.Header = FindResource("MENU_DEVICEMANAGER_INFO");
            infoItem.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
            {
                // The build time shown in the about window is read from the assembly file by
                // getBuildDate.
                DateTime buildDate = getBuildDate(System.Reflection.Assembly.GetExecutingAssembly());
                new AboutWindow(getData(), dict, buildDate.ToString("dd.MM.yyyy, HH:mm"), STHControls.STHControlManager.SCALE) { Owner = getMainWindow() }.ShowDialog();
            });
            menu.Items.Add(infoItem);


            MenuItem exitItem = new MenuItem();
            exitItem.Header = FindResource("MENU_DEVICEMANAGER_EXIT");
            exitItem.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
            {
                DeviceManager.communication.connection.IConnection con = currentConnection?.Connection as DeviceManager.communication.connection.IConnection;
                if (con != null)
                    con.fireRequestClose();
                getMainWindow().Close();
            });
            menu.Items.Add(exitItem);

            menu.PlacementTarget = btnMenu;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.HorizontalOffset = 0d;
            menu.VerticalOffset = 4.0d;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Creates the remote desktop object on first use and has the main window's Closed event
        /// dispose it. Later calls reuse the object and switch between connect and disconnect
        /// according to IsRunning.
        /// </summary>
        private void toggleRemoteDesktop()
        {
            if (this.remoteDesktop == null)
            {
                this.remoteDesktop = new DeviceManager.remotedesktop.RemoteDesktop();
                System.Windows.Window mainWin = getMainWindow();
                if (mainWin != null)
                {
                    mainWin.Closed += (object s, EventArgs e) =>
                    {
                        remoteDesktop?.dispose();
                    };
                }
            }
            if (this.remoteDesktop.IsRunning)
            {
                this.remoteDesktop.disconnect();
            }
            else
            {
                this.remoteDesktop.connect();
            }
        }

        /// <summary>
        /// Posts showMenu to the dispatcher so the menu opens after the current input event is
        /// done.
        /// </summary>
        private void OnMenuUp(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                showMenu();
            }));
        }

        /// <summary>
        /// Opens the modal settings window filled with registry values. After it closes, every
        /// value is written back, whichever way it was closed. A change of language, fullscreen or
        /// scale is applied by closing this window and opening a new one. Otherwise only the lock
        /// and soft keyboard settings take effect live.
        /// </summary>
        private void showSettings()
        {
            settingsWindow = new SettingsWindow(this.dict, STHControls.STHControlManager.SCALE);

            settingsWindow.Language = deviceManagerData["locale"];
            settingsWindow.Update = Convert.ToInt16(regkey.GetValue("UpdateInterval", "1"));
            settingsWindow.Scaling = Convert.ToInt16(regkey.GetValue("DisplayScale", "100"));
            settingsWindow.Fullscreen = (regkey.GetValue("Fullscreen", "false").ToString() == "true");
            settingsWindow.LockWindow = (regkey.GetValue("LockWindow", "false").ToString() == "true");
            settingsWindow.SoftKeyboard = (regkey.GetValue("SoftKeyboard", "false").ToString() == "true");
            settingsWindow.AutoOpenExpert = (regkey.GetValue("AutoOpenExpert", "false").ToString() == "true");
            settingsWindow.RemoteShareDevice = (regkey.GetValue("RemoteShareDevice", "false").ToString() == "true");
            settingsWindow.RemoteShareDeviceManager = (regkey.GetValue("RemoteShareDeviceManager", "false").ToString() == "true");
            settingsWindow.COMPort = regkey.GetValue("Comport", "AUTO").ToString();

            settingsWindow.Owner = getMainWindow();

            // Old values are taken before ShowDialog. The locale is compared with
            // deviceManagerData, which still holds the old value at that point.
            bool oldFullscreen = settingsWindow.Fullscreen;
            int oldScale = settingsWindow.Scaling;
            settingsWindow.ShowDialog();
            regkey.SetValue("Fullscreen", settingsWindow.Fullscreen ? "true" : "false");
            regkey.SetValue("LockWindow", settingsWindow.LockWindow ? "true" : "false");
            regkey.SetValue("AutoOpenExpert", settingsWindow.AutoOpenExpert ? "true" : "false");
            regkey.SetValue("Locale", settingsWindow.Language);
            regkey.SetValue("SoftKeyboard", settingsWindow.SoftKeyboard ? "true" : "false");
            regkey.SetValue("RemoteShareDevice", settingsWindow.RemoteShareDevice ? "true" : "false");
            regkey.SetValue("RemoteShareDeviceManager", settingsWindow.RemoteShareDeviceManager ? "true" : "false");
            regkey.SetValue("DisplayScale", settingsWindow.Scaling.ToString());
            regkey.SetValue("UpdateInterval", settingsWindow.Update.ToString());
            regkey.SetValue("Comport", settingsWindow.COMPort.ToString());
            // autoopen_expert in the shared data follows the new setting at once.
            deviceManagerData["autoopen_expert"] = regkey.GetValue("AutoOpenExpert", "false").ToString();
            if (getMainWindow() is MainWindow)
            {
                ((MainWindow)getMainWindow()).windowHandler.LockWindow = settingsWindow.LockWindow;
            }

            // For example, a scaling change from 100 to 125 alone triggers the rebuild. The data
            // keys are updated before the new window starts.
            if ((deviceManagerData["locale"] != settingsWindow.Language) || (oldFullscreen != settingsWindow.Fullscreen) || (oldScale != settingsWindow.Scaling))
            {
                deviceManagerData["scale"] = settingsWindow.Scaling.ToString();
                deviceManagerData["locale"] = settingsWindow.Language;

                // The finder is stopped and set to null so the closing window leaves no search
                // running.
                if (finder != null)
                {
                    finder.stopSearch();
                    finder = null;
                }

                getMainWindow().Close();
                // The new window runs its own modal loop, so this call returns only once that
                // window is closed.
                if (regkey.GetValue("Fullscreen", "false").ToString() == "true")
                {
                    FullscreenWindow w = new FullscreenWindow();
                    w.Title = ApplicationData.WindowName;
                    w.ShowDialog();
                }
                else
                {
                    MainWindow w = new MainWindow();
                    w.Title = ApplicationData.WindowName;
                    w.ShowDialog();
                }
            }
            else
            {
                btnSoftkeyBoard.Visibility = settingsWindow.SoftKeyboard ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the manual menu from ManualManager's list in its order. Separator items carry
        /// their text as a title; manual items keep their file path, relative to app_dir, in Tag.
        /// </summary>
        private void showManualMenu()
        {
            ContextMenu menu = new ContextMenu();

            Style style = this.TryFindResource("window_context_menu") as Style;
            if (style != null)
            {
                menu.Style = style;
            }

            foreach (var item in ManualManager.getList())
            {
                if (item is ManualManager.SeparatorItem)
                {
                    Separator s = new Separator();
                    s.Tag = item.text;
                    s.Style = (Style)FindResource("window_menu_text_separator");
                    menu.Items.Add(s);
                }
                else if (item is ManualManager.ManualItem)
                {
                    MenuItem i = new MenuItem();
                    i.Tag = ((ManualManager.ManualItem)item).manualFile;
                    i.Header = item.text;
                    i.Click += new RoutedEventHandler((object s, RoutedEventArgs a) =>
                    {
                        try
                        {
                            string f = (s as MenuItem).Tag as string;
                            string path = System.IO.Path.Combine(deviceManagerData["app_dir"], f);
                            // The quoted path goes to the shell, which opens it with the program
                            // tied to the file type. Any failure shows a modal error window.
                            Process.Start("\"" + path + "\"");
                        }
                        catch (Exception)
                        {
                            new MessageWindow { IconType = MessageWindow.Icon.ERROR, Title = (string)FindResource("MANUAL_OPEN_FAILED_TITLE"), Text = (string)FindResource("MANUAL_OPEN_FAILED_TEXT"), Owner = Window.GetWindow(this) }.ShowDialog();
                        }
                    });
                    menu.Items.Add(i);
                }
            }

            menu.PlacementTarget = btnManuals;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.HorizontalOffset = 0d;
            menu.VerticalOffset = 4.0d;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Reacts to the left button only and marks the event handled. Invoke runs showManualMenu
        /// synchronously on the UI thread.
        /// </summary>
        private void OnManualsUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                e.Handled = true;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    showManualMenu();
                }));
            }
        }

        /// <summary>
        /// Shows the manual button and its label only when asked and when at least one manual entry
        /// was loaded. While a page runs they are hidden.
        /// </summary>
        private void showManualsButton(bool visible)
        {
            if (visible && (ManualManager.isEmpty() == false))
            {
                manualGrid.Visibility = Visibility.Visible;
                btnManuals.Visibility = Visibility.Visible;
                lblManuals.Visibility = Visibility.Visible;
            }
            else
            {
                manualGrid.Visibility = Visibility.Collapsed;
                btnManuals.Visibility = Visibility.Collapsed;
                lblManuals.Visibility = Visibility.Collapsed;
            }
        }

        private void OnSoftKeyboardButtonPressed(object sender, EventArgs e)
        {
            softKeyboard.ShowTouchKeyboard(true);
        }

        /// <summary>
        /// On main window close it stops the serial search, closes an open settings window and
        /// closes the device connection. Errors while closing the connection are ignored.
        /// </summary>
        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            if (finder != null)
            {
                finder.stopSearch();
            }

            if (settingsWindow != null)
            {
                settingsWindow.Close();
                settingsWindow = null;
            }

            if (currentConnection != null)
            {
                try
                {
                    currentConnection.Connection.close();
                }
                catch { }
            }
        }

        /// <summary>
        /// In fullscreen the scale layout is applied again on each activation.
        /// </summary>
        private void OnMainWindowActivated(object sender, EventArgs e)
        {
            if (fullscreen)
            {
                this.OnMainWindowSizeChanged(sender, e);
            }
        }

        /// <summary>
        /// When Tag holds a scale factor, the grid is reset to its natural size and measured, then
        /// given a top-left ScaleTransform and a size divided by the factor. Example: factor 1.25
        /// and a measured 1000 by 800 give Width 800 and Height 640, rendered as 1000 by 800.
        /// </summary>
        private void OnMainWindowSizeChanged(object sender, EventArgs e)
        {
            if (this.Tag != null)
            {
                this.windowGrid.RenderTransform = null;
                this.windowGrid.Width = Double.NaN;
                this.windowGrid.Height = Double.NaN;
                this.windowGrid.Margin = new Thickness(0, 0, 0, 0);

                this.windowGrid.UpdateLayout();
                double scale = (double)this.Tag;
                ScaleTransform st = new ScaleTransform(scale, scale, 0, 0);
                this.windowGrid.RenderTransform = st;

                this.windowGrid.Width = windowGrid.ActualWidth / scale;
                this.windowGrid.Height = windowGrid.ActualHeight / scale;
                // ActualWidth and ActualHeight still hold the measured size here because no layout
                // pass has run since Width and Height were set. In the example the margins are
                // -(1000-800) = -200 and -(800-640) = -160.
                this.windowGrid.Margin = new Thickness(-(windowGrid.ActualWidth - windowGrid.Width), -(windowGrid.ActualHeight - windowGrid.Height), 0, 0);
            }
        }

        /// <summary>
        /// Places the page in windowGrid, stretched, with its top 39 units left free, and hides
        /// contentGrid. A non-empty title is written into the header and tints the background; the
        /// end paths reset both. A null page does nothing.
        /// </summary>
        public void showPage(UserControl page, string title)
        {
            if (page != null)
            {
                currentWSF = page;
                currentWSF.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                currentWSF.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                currentWSF.Margin = new Thickness(0, 39, 0, 0);
                currentWSF.Height = Double.NaN;
                currentWSF.Width = Double.NaN;

                contentGrid.Visibility = Visibility.Collapsed;

                windowGrid.Children.Add(currentWSF);

                if (title != null && title != "")
                {
                    lblConnectedDevice.Text = title;
                    windowGrid.Background = new SolidColorBrush(Color.FromArgb(255, 130, 187, 236));
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Changes made through it are shared at once but
        /// raise no DeviceManagerDataChanged.
        /// </summary>
        public Dictionary<string, string> getData()
        {
            return deviceManagerData;
        }

        /// <summary>
        /// An empty value deletes the key; any other value replaces or adds it.
        /// DeviceManagerDataChanged fires on every call, on the calling thread, even when nothing
        /// changed.
        /// </summary>
        public void setData(string key, string value)
        {
            if (value == "")
            {
                deviceManagerData.Remove(key);
            }
            else
            {
                deviceManagerData.Remove(key);
                deviceManagerData.Add(key, value);
            }

            if (DeviceManagerDataChanged != null)
                DeviceManagerDataChanged(this, EventArgs.Empty);
        }

        public void addMainMenuItem(string key, string text)
        {
            mainMenuItems.Add(new KeyValuePair<string, string>(key, text));
        }

        /// <summary>
        /// Removes only the first entry with this key. The loop stops right after Remove, before
        /// the enumerator reaches the changed list. An unknown key does nothing.
        /// </summary>
        public void removeMainMenuItem(string key)
        {
            try
            {
                foreach (KeyValuePair<string, string> item in mainMenuItems)
                {
                    if (item.Key == key)
                    {
                        mainMenuItems.Remove(item);
                        break;
                    }
                }
            }
            catch { }
        }

        public void addToolMenuItem(string key, string text)
        {
            this.toolMenuItems.Add(new KeyValuePair<string, string>(key, text));
        }

        /// <summary>
        /// Removes only the first tool entry with this key, and stops the loop right after Remove
        /// in the same way as removeMainMenuItem.
        /// </summary>
        public void removeToolMenuItem(string key)
        {
            try
            {
                foreach (KeyValuePair<string, string> item in this.toolMenuItems)
                {
                    if (item.Key == key)
                    {
                        this.toolMenuItems.Remove(item);
                        break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the window passed to init, or null before init.
        /// </summary>
        public Window getMainWindow()
        {
            return parentWindow;
        }

        /// <summary>
        /// The hint is kept until allowClose. The end paths of a page call allowClose.
        /// </summary>
        public void preventClose(string hint)
        {
            noCloseHint = hint;
        }

        public void queryClose(string question)
        {
            noCloseQuestion = question;
        }

        public void allowClose()
        {
            noCloseHint = null;
            noCloseQuestion = null;
        }

        /// <summary>
        /// Rebuilds the connection tooltip each time it opens, from the connection's Info entries
        /// and byte counters. With no connection, any earlier tooltip stays. The type text comes
        /// from resource CONNECTION_STATISTICS_ plus DEVICE_TYPE, for example
        /// CONNECTION_STATISTICS_TCP.
        /// </summary>
        private void OnBtnConnectionTooltipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            string title = FindResource("CONNECTION_STATISTICS_TITLE").ToString();
            if (currentConnection != null && (currentConnection.Connection as IConnection) != null)
            {
                IConnection con = (IConnection)currentConnection.Connection;
                string text = FindResource("CONNECTION_STATISTICS_TEXT_TYPE").ToString() + " " + FindResource("CONNECTION_STATISTICS_" + con.Info["DEVICE_TYPE"]).ToString();
                if (con.Info["DEVICE_TYPE"] == "SERIAL")
                {
                    text += "\n" + FindResource("CONNECTION_STATISTICS_TEXT_USBPORT").ToString() + " " + con.Info["DEVICE_PORT"];
                }
                // For BTSERIAL the USB-port label is shown with DEVICE_ADDRESS, which for initBT
                // entries holds port name and Bluetooth address.
                if (con.Info["DEVICE_TYPE"] == "BTSERIAL")
                {
                    text += "\n" + FindResource("CONNECTION_STATISTICS_TEXT_USBPORT").ToString() + " " + con.Info["DEVICE_ADDRESS"];
                }
                if (con.Info["DEVICE_TYPE"] == "BTLE")
                {
                    text += "\n" + FindResource("CONNECTION_STATISTICS_TEXT_ADDRESS").ToString() + " " + con.Info["DEVICE_ADDRESS"];
                }
                if (con.Info["DEVICE_TYPE"] == "TCP")
                {
                    text += "\n" + FindResource("CONNECTION_STATISTICS_TEXT_ADDRESS").ToString() + " " + con.Info["DEVICE_ADDRESS"] + ":" + con.Info["DEVICE_PORT"];
                }
                text += "\n" + FindResource("CONNECTION_STATISTICS_TEXT_RECEIVED").ToString() + " " + con.bytesReceived.ToString() + " Bytes";
                text += "\n" + FindResource("CONNECTION_STATISTICS_TEXT_SEND").ToString() + " " + con.bytesSend.ToString() + " Bytes";

                ToolTip tt = new ToolTip();
                tt.Content = text;
                tt.Tag = title;
                tt.Style = (Style)FindResource("tooltip_title_text");
                tt.MaxWidth = 400;

                btnConnection.ToolTip = tt;
            }
        }

        /// <summary>
        /// Both checks can apply. If a hint is set, a non-modal message explains it and the close
        /// is cancelled; the question is still asked after that.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (noCloseHint != null)
            {
                new MessageWindow { IconType = MessageWindow.Icon.INFO, Owner = getMainWindow(), Text = noCloseHint, Title = getMainWindow().Title }.Show();
                e.Cancel = true;
            }

            if (noCloseQuestion != null)
            {
                // Only an explicit No (false) cancels; a dialog closed without an answer (null)
                // lets the close go on. A Yes does not undo a cancel set by the hint.
                bool? res = new QuestionWindow() { Owner = getMainWindow(), Text = noCloseQuestion, Title = getMainWindow().Title }.ShowDialog();
                if (res == false)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// After the main window closes, the device list window frees its transport server
        /// resources.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            if (deviceListWindow != null)
            {
                deviceListWindow.disposeTransportserver();
            }
        }

        /// <summary>
        /// Reads the link time from the assembly file's PE header. The 4-byte value at offset 60 of
        /// the DOS header gives the PE header position, and 8 bytes further on, past the signature,
        /// machine and section count, lies the TimeDateStamp in seconds of Unix time. Only the
        /// first 2048 bytes are read, so the PE header must lie within them.
        /// </summary>
        public DateTime getBuildDate(System.Reflection.Assembly assembly)
        {
            var location = assembly.Location;
            var buffer = new byte[2048];

            using (var stream = new System.IO.FileStream(location, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                stream.Read(buffer, 0, 2048);

            var offset = BitConverter.ToInt32(buffer, 60);
            var timeStamp = BitConverter.ToInt32(buffer, offset + 8);

            var retval = new DateTime(1970, 1, 1, 0, 0, 0);
            retval = retval.AddSeconds(timeStamp);
            // Only the hours part of the local UTC offset is added: UTC+01:00 adds 1 hour, and
            // UTC+05:30 adds 5.
            retval = retval.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(retval).Hours);
            return retval;
        }

        /// <summary>
        /// Collects serial ports that are outgoing Bluetooth links. The address text joins port
        /// name and Bluetooth address, for example "COM7: " followed by the address.
        /// </summary>
        private void initBT()
        {
            foreach (var port in DeviceManager.communication.COMPortInfo.getDetailedList())
            {

                if (port.isBluetoothOutgoing)
                {
                    BTDeviceWindowEventArgs a = new BTDeviceWindowEventArgs();
                    a.btName = port.BluetoothName;
                    a.btAddress = port.Name + ": " + port.BluetoothAdress;
                    a.comPort = port.Name;
                    this.btList.Add(a);
                }
            }
        }

        /// <summary>
        /// Connects to a Bluetooth serial device chosen in the list. The UI part runs here, and the
        /// port work runs on a new thread that hands a detected device to startDeviceConfig on the
        /// UI thread. BT stores no entry for a reconnect, unlike TCP, BTLE and transport server.
        /// </summary>
        private void OnBTConnect(object sender, BTDeviceWindowEventArgs e)
        {
            this.connecting = true;
            this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
            connectWindow = new ConnectWindow(this, this.dict, STHControlManager.SCALE);
            connectWindow.showConnectDialog("BT");

            // The empty Invoke at Render priority lets the connect dialog be drawn before the work
            // starts.
            this.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);

            try
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    System.Threading.Thread.CurrentThread.Name = "DeviceConnection BT Connect";

                    System.IO.Ports.SerialPort port = null;

                    try
                    {
                        // The USB search is stopped and its port closed so it does not run during
                        // the attempt.
                        if (this.finder != null)
                        {
                            finder.stopSearch();
                            finder.closePort();
                        }

                        port = new System.IO.Ports.SerialPort(e.comPort);
                        // 115200 baud, 8 data bits, no parity, one stop bit, no handshake, DTR and
                        // RTS off. Reads and writes time out after 500 ms.
                        port.BaudRate = 115200;
                        port.DataBits = 8;
                        port.StopBits = System.IO.Ports.StopBits.One;
                        port.Parity = System.IO.Ports.Parity.None;
                        port.Handshake = System.IO.Ports.Handshake.None;
                        port.DtrEnable = false;
                        port.RtsEnable = false;
                        port.ReadTimeout = 500;
                        port.WriteTimeout = 500;
                        port.Open();

                        if (!port.IsOpen)
                        {
                            throw new Exception("Com port not open!");
                        }

                        DeviceManager.communication.connection.BTSerialConnection btCon = new DeviceManager.communication.connection.BTSerialConnection(port, e.comPort, e.btAddress);

                        bool found = false;
                        // Up to three detection tries with no pause between them.
                        for (int i = 0; i < INITIAL_SEARCH_ATTEMPTS; i++)
                        {
                            connectWindow.showSearchDevice(i);
                            if (deviceDetection.search(btCon))
                            {
                                found = true;
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
                                    startDeviceConfig(btCon, deviceDetection.getDeviceTypeInfo(), deviceDetection.deviceInfo);
                                }));

                                break;
                            }
                        }

                        if (!found)
                        {
                            throw new Exception("Connetion error!");
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            if (port != null)
                            {
                                port.Close();
                            }
                        }
                        catch (Exception) { }

                        // Cleanup order matters: connecting is cleared before showDeviceWindow,
                        // which would return early otherwise, and the finder restarts last.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (connectWindow != null)
                            {
                                connectWindow.Close();
                                connectWindow = null;
                            }

                            MessageToast mt = new MessageToast((string)FindResource("CONNECTION_ERROR"), getMainWindow(), MessageToastType.Error);
                            mt.Show();
                            this.connecting = false;

                            this.showDeviceWindow(DeviceWindowState.STATE_NOINTERFACE);

                            if (finder != null)
                            {
                                finder.startSearch();
                            }
                        }));
                    }
                })).Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Connects to a device through a transport server channel. Setup runs on the UI thread,
        /// the channel and detection work runs in Task.Run, and after the await execution is back
        /// on the UI thread, where success leads to startDeviceConfig. Every failure is logged and
        /// shown in an error window, and the list and USB search come back.
        /// </summary>
        private async void OnTransportserverConnect(object sender, TransportserverDeviceWindowEventArgs e)
        {
            TransportserverConnection connection = null;
            this.connecting = true;
            this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
            connectWindow = new ConnectWindow(this, this.dict, STHControlManager.SCALE);
            connectWindow.showConnectDialog("TRANSPORTSERVER");

            // Awaiting a Render-priority no-op lets the connect dialog be drawn before the work
            // starts.
            await this.Dispatcher.BeginInvoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);

            // Read once before the work starts. A reconnect retries for up to 20 s with 500 ms
            // pauses, while a first connect tries three times.
            bool isReconnect = deviceManagerData.ContainsKey("reconnect");

            try
            {
                bool deviceFound = await System.Threading.Tasks.Task.Run(() =>
                {
                    // Pool threads are reused and may already carry a name, so the name is set
                    // only when none exists.
                    if (System.Threading.Thread.CurrentThread.Name == null)
                        System.Threading.Thread.CurrentThread.Name = "DeviceConnection Transportserver";

                    if (this.finder != null)
                    {
                        finder.stopSearch();
                        finder.closePort();
                    }

                    // Blocks for up to 15 s. A timeout, rejection or error throws out of Task.Run
                    // and reaches the catch below through the await.
                    connection = this.connectTransportserverChannel(e);

                    int i = 0;
                    var sw = Stopwatch.StartNew();

                    // First connect: tries with i = 0, 1 and 2, then it stops when i reaches 3.
                    // Reconnect: it keeps trying until the stopwatch passes 20000 ms, which is
                    // about 40 tries when each search fails at once.
                    for (; ;)
                    {
                        connectWindow.showSearchDevice(i);
                        if (deviceDetection.search(connection))
                        {
                            return true;
                        }

                        i++;
                        if (isReconnect)
                        {
                            if (sw.ElapsedMilliseconds >= RECONNECT_SEARCH_TIMEOUT)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(RECONNECT_SEARCH_DELAY);
                        }
                        else if (i >= INITIAL_SEARCH_ATTEMPTS)
                        {
                            break;
                        }
                    }

                    // The channel is closed when no device answered.
                    connection.close();

                    return false;
                });


                // The entry is stored so a later reconnect request can repeat this connect.
                if (deviceFound)
                {
                    currentTransportserverConnection = e;
                    this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
                    startDeviceConfig(connection, deviceDetection.getDeviceTypeInfo(), deviceDetection.deviceInfo);
                }
                else
                {
                    throw new TransportserverDeviceDetectionException();
                }
            }
            catch (Exception ex)
            {
                STHLogging.Log.logError($"Transport server device connection failed: {ex}");
                if (connection != null)
                {
                    connection.close();
                }

                if (connectWindow != null)
                {
                    connectWindow.Close();
                    connectWindow = null;
                }

                string errorText = (string)FindResource("CONNECTION_ERROR");
                // A detection failure gets its own text. Other errors get the general text plus
                // the exception message, such as the timeout text.
                if (ex is TransportserverDeviceDetectionException)
                {
                    errorText = (string)FindResource("TRANSPORTSERVER_DEVICE_DETECTION_ERROR");
                }
                else if (!string.IsNullOrWhiteSpace(ex.Message))
                {
                    errorText += "\n\n" + ex.Message;
                }

                // A non-modal error window is used here, where the TCP, BT and BTLE paths use a
                // toast.
                new MessageWindow()
                {
                    IconType = MessageWindow.Icon.ERROR,
                    Owner = getMainWindow(),
                    Title = (string)FindResource("TRANSPORTSERVER_ERROR_TITLE"),
                    Text = errorText
                }.Show();

                this.connecting = false;
                this.showDeviceWindow(DeviceWindowState.STATE_NOINTERFACE);

                if (finder != null)
                {
                    finder.startSearch();
                }
            }
        }

        /// <summary>
        /// Asks the transport server control for a device channel to device.trsID and blocks the
        /// calling thread until the channel opens, fails or 15 s pass. A fresh GUID tags the
        /// request so both handlers ignore channels from other requests. Both handlers are attached
        /// before connectChannel, so an early answer is not missed, and detached in finally on
        /// every exit.
        /// </summary>
        private TransportserverConnection connectTransportserverChannel(TransportserverDeviceWindowEventArgs device)
        {
            // Format N gives 32 hex digits without dashes.
            string requestID = Guid.NewGuid().ToString("N");
            var channelReady = new System.Threading.ManualResetEventSlim(false);
            TransportserverConnection connection = null;
            Exception channelException = null;

            EventHandler<STHTransportServerControl.TransportServerControl.ChannelHandlerEventArgs> handler = (object sender, STHTransportServerControl.TransportServerControl.ChannelHandlerEventArgs e) =>
            {
                if (e.Channel.CustomID != requestID)
                {
                    return;
                }

                try
                {
                    // Marking the event handled claims the channel. The wait is signalled before
                    // waitForClose runs, so the waiting caller is released first while this
                    // handler goes on in waitForClose on its own thread.
                    e.Handled = true;
                    connection = new TransportserverConnection(e.Channel, device.trsName);
                }
                catch (Exception ex)
                {
                    channelException = ex;
                    channelReady.Set();
                    return;
                }

                channelReady.Set();
                connection.waitForClose();
            };

            EventHandler<STHTransportServerControl.TransportServerControl.ChannelConnectionChangedEventArgs> connectionStateHandler = (object sender, STHTransportServerControl.TransportServerControl.ChannelConnectionChangedEventArgs e) =>
            {
                if (e.Channel == null || e.Channel.CustomID != requestID)
                {
                    return;
                }

                // Only REJECTED and ERROR end the wait with an exception; other states are
                // ignored.
                if (e.State == STHTransportServerControl.TransportServerControl.ChannelConnectionState.REJECTED ||
                    e.State == STHTransportServerControl.TransportServerControl.ChannelConnectionState.ERROR)
                {
                    channelException = new Exception("Transport server channel connection failed: " + e.State.ToString());
                    channelReady.Set();
                }
            };

            try
            {
                device.trsControl.ChannelConnectionHandler += handler;
                device.trsControl.ChannelConnectionChanged += connectionStateHandler;
                device.trsControl.connectChannel(device.trsID, "device", requestID);

                // The checks run in order: timeout first, then a reported failure, then a missing
                // connection. Each throw passes through finally.
                if (!channelReady.Wait(TRANSPORTSERVER_CHANNEL_CONNECT_TIMEOUT))
                {
                    throw new TimeoutException("Transport server channel connection timed out");
                }

                if (channelException != null)
                {
                    throw channelException;
                }

                if (connection == null)
                {
                    throw new Exception("Transport server channel did not provide a connection");
                }

                return connection;
            }
            finally
            {
                device.trsControl.ChannelConnectionHandler -= handler;
                device.trsControl.ChannelConnectionChanged -= connectionStateHandler;
            }
        }

        /// <summary>
        /// Marks a search that reached the transport server but found no device, so the error
        /// window shows its own text for that case.
        /// </summary>
        private sealed class TransportserverDeviceDetectionException : Exception
        {
            public TransportserverDeviceDetectionException()
            {
            }
        }

        /// <summary>
        /// Hands a detected connection to the device plugins. It is called on the UI thread, where
        /// it sets the icon and flags. The plugin search runs on a new foreground thread, which
        /// keeps the process alive until it ends. Success shows the plugin's page. Any failure
        /// closes the hardware connection, reports the error unless it was a cancel or was already
        /// shown, and brings back the device list and the serial search.
        /// </summary>
        private void startDeviceConfig(IConnection hardwareConnection, Plugin.device.PluginDeviceType device, VersionMessage deviceInfo)
        {
            connecting = false;
            // The type picks the indicator icon and whether the link counts as serial. USB,
            // meaning any type not listed below, and BTSERIAL count as serial, which enables
            // duplicate-error suppression in showDeviceConfigError.
            string conDescriptor = "connection_usb";
            bool isSerialPort = true;
            if (hardwareConnection.Info["DEVICE_TYPE"] == "BTLE")
            {
                conDescriptor = "connection_bluetooth_le";
                isSerialPort = false;
            }
            else if (hardwareConnection.Info["DEVICE_TYPE"] == "BTSERIAL")
            {
                conDescriptor = "connection_bluetooth";
            }
            else if (hardwareConnection.Info["DEVICE_TYPE"] == "TCP")
            {
                conDescriptor = "connection_wifi";
                isSerialPort = false;
            }
            else if (hardwareConnection.Info["DEVICE_TYPE"] == "TRANSPORTSERVER")
            {
                conDescriptor = "connection_transportserver";
                isSerialPort = false;
            }

            btnConnection.Source = (ImageSource)FindResource(conDescriptor);

            // The reconnect flag is used up here, so a successful reconnect leaves no flag behind.
            if (deviceManagerData.ContainsKey("reconnect"))
            {
                deviceManagerData.Remove("reconnect");
            }
            lastDeviceInfo = deviceInfo;

            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                System.Threading.Thread.CurrentThread.Name = "DeviceManager::startDeviceConfig";
                System.Threading.Thread.CurrentThread.IsBackground = false;
                bool errorShown = false;
                try
                {
                    if (this.finder != null)
                    {
                        finder.stopSearch();
                    }

                    IConnection connection = hardwareConnection;
                    string devtype = device.Type;
                    Exception exHandler = null;

                    // When the shared data holds connect_daisychain, its value is a chain id such
                    // as "2". The hardware connection is wrapped and the device behind that id is
                    // detected again, replacing type and info. A value that is not a number or a
                    // failed search ends in the error path.
                    if (getData().ContainsKey("connect_daisychain"))
                    {
                        int id = Convert.ToInt32(getData()["connect_daisychain"]);
                        connection = new DeviceManager.communication.connection.DaisyChainConnection(hardwareConnection, id);
                        if (deviceDetection.search(connection))
                        {
                            devtype = deviceDetection.getDeviceTypeInfo().Type;
                            deviceInfo = deviceDetection.deviceInfo;
                        }
                        else
                        {
                            throw new Exception("No device found on daisy chain " + id);
                        }
                    }

                    currentConnection = new DeviceInterfaceImpl();
                    currentConnection.Name = devtype;
                    currentConnection.Connection = connection;
                    currentConnection.Language = deviceManagerData["locale"];

                    // app_running is cleared first, so the test after the plugin loop shows
                    // whether a page appeared.
                    app_running = false;
                    // The first plugin returning a handler wins. An online-update exception starts
                    // the updater and closes the window without further cleanup. A cancel
                    // exception jumps to the catch below. Any other exception is kept in exHandler
                    // and the next plugin is tried, so exHandler holds the last failure.
                    foreach (var p in plugins)
                    {
                        try
                        {
                            deviceHandler = p.handleDevice(this, currentConnection);
                            if (deviceHandler != null) break;
                        }
                        catch (Plugin.device.PluginDeviceHandlerResultOnlineUpdateException)
                        {
                            try
                            {
                                string instanceParam = "";
                                if (ApplicationData.InstanceName != "")
                                    instanceParam = " -instance=" + ApplicationData.InstanceName;
                                new OnlineUpdate.UpdateManager(getData()["app_dir"], getData()["locale"]).startUpdater("-startupdate" + instanceParam);
                            }
                            catch (Exception) { }


                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.getMainWindow().Close();
                            }));
                            return;
                        }
                        catch (Plugin.device.PluginDeviceHandlerResultCancelException ex)
                        {
                            throw ex;
                        }
                        catch (Exception ex)
                        {
                            exHandler = ex;
                        }
                    }

                    if (deviceHandler != null)
                    {
                        // With connectwindow_stepcount in the data, the connect window stays open
                        // so the plugin can show steps. OnPluginHandlerFinished closes it later.
                        if (!deviceManagerData.ContainsKey("connectwindow_stepcount") && connectWindow != null)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                connectWindow.Close();
                                connectWindow = null;
                            }));
                        }

                        // Invoke is synchronous, so the app_running value set on the UI thread is
                        // seen by the check below.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            deviceHandler.Finished += OnPluginHandlerFinished;

                            UserControl w = deviceHandler.getWindow();
                            string name = deviceHandler.getDeviceName();

                            if (w != null)
                            {
                                app_running = true;
                                showManualsButton(false);

                                connectionGrid.Visibility = Visibility.Visible;
                                showPage(w, name);
                            }
                            else
                            {
                                // A handler without a window gets its connection closed, and
                                // app_running stays false, which leads to the error path.
                                connection.close();
                                connection = null;
                            }
                        }));
                    }


                    // Reached with no handler or with a handler that has no window. exHandler null
                    // brings the package or unsupported-device window; otherwise the exception
                    // window appears. errorShown keeps the catch from reporting the thrown
                    // exception again.
                    if (app_running == false)
                    {
                        if (connection != null)
                        {
                            connection.close();
                            connection = null;
                        }
                        showDeviceConfigError(exHandler, device, deviceInfo, isSerialPort);
                        errorShown = true;
                        throw new Exception("No device handler found for device");
                    }
                }
                catch (Exception ex)
                {
                    // The hardware link is closed in every failure case, and for a daisy chain
                    // that is the underlying connection.
                    if (hardwareConnection != null)
                        hardwareConnection.close();

                    if (ex is Plugin.device.PluginDeviceHandlerResultCancelException)
                        lastErrorDeviceInfo = deviceInfo; // a cancel shows no error; the device is not taken up again at once, as after an error
                    else if (!errorShown)
                        showDeviceConfigError(ex, device, deviceInfo, isSerialPort);

                    // Idle UI is restored on the UI thread: dialog closed, list shown, header
                    // reset, USB search restarted, flags and handler cleared, window brought to
                    // the front, close allowed again.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (connectWindow != null)
                        {
                            connectWindow.Close();
                            connectWindow = null;
                        }

                        this.showDeviceWindow(DeviceWindowState.STATE_NOINTERFACE);
                        this.windowGrid.Background = new SolidColorBrush(Color.FromRgb(221, 221, 221));
                        this.lblConnectedDevice.Text = "";

                        if (finder != null)
                        {
                            finder.startSearch();
                        }
                        this.app_running = false;
                        this.plugin_running = false;
                        deviceHandler = null;

                        DeviceManager.util.UITool.BringWindowToTop(new System.Windows.Interop.WindowInteropHelper(getMainWindow()).Handle);

                        showManualsButton(true);
                        lblPluginRunning.Visibility = Visibility.Collapsed;
                        lblPluginRunning.Content = "";
                        allowClose();
                    }));
                }
            })).Start();
        }

        /// <summary>
        /// Reports a failed hand-over. For serial links, the same device as the previous error is
        /// not reported again. lastErrorDeviceInfo is updated in every case, which also makes
        /// OnSerialSearchEvent skip this device until another device appears or ten NO_DEVICE
        /// events pass. Invoke is synchronous, so the calling worker waits until the modal windows
        /// close.
        /// </summary>
        private void showDeviceConfigError(Exception ex, Plugin.device.PluginDeviceType device, VersionMessage deviceInfo, bool serialPort)
        {
            bool showWindow = true;
            if (serialPort)
            {
                if ((lastErrorDeviceInfo != null) && (deviceInfo.Equals(lastErrorDeviceInfo)))
                {
                    showWindow = false;
                }
            }
            lastErrorDeviceInfo = deviceInfo;

            if (showWindow)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (connectWindow != null)
                    {
                        connectWindow.Close();
                        connectWindow = null;
                    }

                    // No exception means no plugin accepted the device.
                    if (ex == null)
                    {
                        bool showPluginStore = true;

                        if ((device.Type != null) && (device.Type != ""))
                        {
                            PackageManager pm = new PackageManager(getData()["app_dir"], deviceManagerData["locale"]);
                            // If a package is known for this device type, its installation is
                            // offered. Otherwise, or when the type is empty, the
                            // unsupported-device window opens.
                            if (pm.PackagesByDeviceName.ContainsKey(device.Type))
                            {
                                PackageDefinition def = pm.PackagesByDeviceName[device.Type];
                                new PackageInstallForDeviceWindow(dict, STHControlManager.SCALE, device, deviceInfo, def, this) { Owner = getMainWindow() }.ShowDialog();
                                showPluginStore = false;
                            }
                        }

                        if (showPluginStore)
                        {
                            new UnsupportedDeviceWindow(dict, STHControlManager.SCALE, device, deviceInfo, this) { Owner = getMainWindow() }.ShowDialog();
                        }
                    }
                    else
                    {
                        ExceptionWindow excW = new ExceptionWindow(dict, STHControlManager.SCALE, device, deviceInfo, ex, this) { Owner = getMainWindow() };
                        excW.ShowDialog();

                        // The exception window can ask for an online update, which starts the
                        // updater and closes the main window.
                        if (excW.OnlineUpdate)
                        {
                            try
                            {
                                string instanceParam = "";
                                if (ApplicationData.InstanceName != "")
                                    instanceParam = " -instance=" + ApplicationData.InstanceName;
                                new OnlineUpdate.UpdateManager(getData()["app_dir"], deviceManagerData["locale"]).startUpdater("-startupdate" + instanceParam);
                            }
                            catch { }

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.getMainWindow().Close();
                            }));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Common end handler for device pages, news, remote share and tool pages. It drops the
        /// plugin menu entries and every MainMenuSelection subscriber, and clears the
        /// connect-window step keys; each removal raises DeviceManagerDataChanged. After that it
        /// handles an onlineupdate request, then a stopconnect request, and last restores the idle
        /// UI at Loaded priority, either showing the list or reconnecting to the remembered link.
        /// </summary>
        private void OnPluginHandlerFinished(object sender, EventArgs args)
        {
            this.mainMenuItems.Clear();
            this.MainMenuSelection = null;
            setData("connectwindow_stepcount", "");
            setData("connectwindow_step", "");
            setData("connectwindow_steptext", "");

            // With onlineupdate set to "true", the updater starts and the window closes. Nothing
            // else is reset, because the application ends.
            if (getData().ContainsKey("onlineupdate") && (getData()["onlineupdate"] == "true"))
            {
                try
                {
                    string instanceParam = "";
                    if (ApplicationData.InstanceName != "")
                        instanceParam = " -instance=" + ApplicationData.InstanceName;
                    new OnlineUpdate.UpdateManager(getData()["app_dir"], deviceManagerData["locale"]).startUpdater("-startupdate" + instanceParam);
                }
                catch (Exception) { }


                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.getMainWindow().Close();
                }));
                return;
            }

            if (getData().ContainsKey("stopconnect") && (getData()["stopconnect"] == "true"))
            {
                // Stopconnect blocks automatic USB reconnection: the last device is treated like
                // one that failed, so the finder's next DEVICE_FOUND for it is ignored.
                lastErrorDeviceInfo = lastDeviceInfo;
                setData("stopconnect", "");
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (connectWindow != null)
                {
                    connectWindow.Close();
                    connectWindow = null;
                }

                windowGrid.Background = new SolidColorBrush(Color.FromRgb(221, 221, 221));
                lblConnectedDevice.Text = "";
                if (finder != null)
                {
                    finder.startSearch();
                }
                this.app_running = false;
                this.plugin_running = false;
                deviceHandler = null;

                UITool.BringWindowToTop(new System.Windows.Interop.WindowInteropHelper(getMainWindow()).Handle);

                showManualsButton(true);
                lblPluginRunning.Visibility = Visibility.Collapsed;
                lblPluginRunning.Content = "";
                allowClose();

                if (!deviceManagerData.ContainsKey("reconnect"))
                {
                    this.showDeviceWindow(DeviceWindowState.STATE_NO_DEVICE);
                }
                else
                {
                    // Sleeps 100 ms on the UI thread before reconnecting.
                    System.Threading.Thread.Sleep(RECONNECT_DELAY);
                    // Each remembered link type is tried in turn. The finder is stopped before
                    // each one so the USB search does not run at the same time.
                    if (currentTCPConnection != null)
                    {
                        if (this.finder != null) finder.stopSearch();
                        OnTCPConnect(this, currentTCPConnection);
                    }
                    if (currentBTLEConnection != null)
                    {
                        if (this.finder != null) finder.stopSearch();
                        OnBTLEConnect(this, currentBTLEConnection);
                    }
                    if (currentTransportserverConnection != null)
                    {
                        if (this.finder != null) finder.stopSearch();
                        OnTransportserverConnect(this, currentTransportserverConnection);
                    }
                }
                // Cleared after the calls have returned, which TCP and transport server do at
                // their first await and BTLE after starting its thread. A successful reconnect
                // records its entry again afterwards.
                currentTCPConnection = null;
                currentBTLEConnection = null;
                currentTransportserverConnection = null;

            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Handles finder events, which may arrive off the UI thread. The port is recorded at once,
        /// and the state change is posted to the dispatcher.
        /// </summary>
        private void OnSerialSearchEvent(object sender, DeviceManager.communication.SerialDeviceFinder.DeviceFinderEventArgs e)
        {
            if (e.serialconnection != null)
            {
                // com_port in the shared data follows each event that carries a connection,
                // through setData.
                setData("com_port", e.serialconnection.Info["DEVICE_PORT"]);
                currentSerialPort = e.serialconnection;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.eventType)
                {
                    case DeviceManager.communication.SerialDeviceFinder.EventType.COMPORT_NO_INTERFACE:
                        this.showDeviceWindow(DeviceWindowState.STATE_NOINTERFACE);
                        break;
                    case DeviceManager.communication.SerialDeviceFinder.EventType.COMPORT_BUSY:
                        this.showDeviceWindow(DeviceWindowState.STATE_INTERFACEBUSY);
                        break;
                    case DeviceManager.communication.SerialDeviceFinder.EventType.NO_DEVICE:
                        this.showDeviceWindow(DeviceWindowState.STATE_NO_DEVICE);
                        // While an error device is blocked, NO_DEVICE events are counted toward
                        // unblocking it.
                        if (this.lastErrorDeviceInfo != null)
                        {
                            serialNoDeviceCount++;
                            if (serialNoDeviceCount > 10)
                            {
                                this.lastErrorDeviceInfo = null; //allow showing again (if error message cannot be read from device, we cannot know if it has been acknowledged) - appear after 10 USB plug-in-out events or a reboot
                            }
                        }
                        break;
                    case DeviceManager.communication.SerialDeviceFinder.EventType.DEVICE_FOUND:
                        bool showConnectWindow = true;
                        if (this.lastErrorDeviceInfo != null)
                        {
                            // The same device that last failed is not taken over.
                            if (e.deviceInfo.Equals(this.lastErrorDeviceInfo))
                            {
                                showConnectWindow = false;
                                e.serialconnection.close(); // not taken over: the port is released, the finder goes on watching
                            }
                            else
                            {
                                // A different device clears the block and is connected.
                                this.lastErrorDeviceInfo = null;
                            }
                        }

                        if (showConnectWindow)
                        {
                            // A new USB attempt resets the NO_DEVICE counter and blocks the list
                            // until startDeviceConfig or a failure clears connecting.
                            serialNoDeviceCount = 0;
                            this.connecting = true;
                            this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);

                            connectWindow = new ConnectWindow(this, dict, STHControlManager.SCALE);
                            connectWindow.showConnectDialog("SERIAL");

                            // Posted again so the connect dialog appears before the hand-over
                            // starts.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.startDeviceConfig(e.serialconnection, e.deviceType, e.deviceInfo);
                            }));
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// Reads optional TCP entries from wifi.enable, one per line. Blank lines are skipped, and
        /// a missing file leaves tcpList null.
        /// </summary>
        private void initTCP()
        {
            //user file with entries?
            if (System.IO.File.Exists(System.IO.Path.Combine(ApplicationData.ApplicationPath, "wifi.enable")))
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(ApplicationData.ApplicationPath, "wifi.enable"));
                    tcpList = new List<TCPDeviceWindowEventArgs>();
                    foreach (string l in lines)
                    {
                        try
                        {
                            string ls = l.Trim();
                            if (ls != "")
                            {
                                string[] lsplit = ls.Split(':');
                                // Exactly three colon-separated parts are needed. For example,
                                // "bench-host:5000:Bench unit" gives address bench-host, port 5000
                                // and name Bench unit. A line with more colons is skipped, and so
                                // is a line whose port is not a number, because its exception is
                                // caught per line.
                                if (lsplit.Length == 3)
                                {
                                    string lsaddress = lsplit[0].Trim();
                                    string lsport = lsplit[1].Trim();
                                    string lsname = lsplit[2].Trim();

                                    TCPDeviceWindowEventArgs ec = new TCPDeviceWindowEventArgs();
                                    ec.tcpAddress = lsaddress;
                                    ec.tcpPort = Convert.ToInt32(lsport);
                                    ec.tcpName = lsname;
                                    tcpList.Add(ec);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    tcpList = null;
                }
            }
        }

        /// <summary>
        /// TCP version of OnTransportserverConnect with the same retry rules. The connection object
        /// is created on the pool thread, and success continues on the UI thread. A failure shows a
        /// toast and brings back the list and USB search.
        /// </summary>
        private async void OnTCPConnect(object sender, TCPDeviceWindowEventArgs e)
        {
            TCPConnection tcpCon = null;
            this.connecting = true;
            this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
            connectWindow = new ConnectWindow(this, this.dict, STHControlManager.SCALE);
            connectWindow.showConnectDialog("TCP");

            await this.Dispatcher.BeginInvoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);

            bool isReconnect = deviceManagerData.ContainsKey("reconnect");

            try
            {
                bool deviceFound = await System.Threading.Tasks.Task.Run(() =>
                {
                    if (System.Threading.Thread.CurrentThread.Name == null)
                        System.Threading.Thread.CurrentThread.Name = "DeviceConnection TCP";

                    if (this.finder != null)
                    {
                        finder.stopSearch();
                        finder.closePort();
                    }

                    tcpCon = new TCPConnection(e.tcpAddress, e.tcpPort, e.tcpName);

                    int i = 0;
                    var sw = Stopwatch.StartNew();

                    for (; ;)
                    {
                        connectWindow.showSearchDevice(i);
                        if (deviceDetection.search(tcpCon))
                        {
                            return true;
                        }

                        i++;
                        if (isReconnect)
                        {
                            if (sw.ElapsedMilliseconds >= RECONNECT_SEARCH_TIMEOUT)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(RECONNECT_SEARCH_DELAY);
                        }
                        else if (i >= INITIAL_SEARCH_ATTEMPTS)
                        {
                            break;
                        }
                    }

                    tcpCon.close();

                    return false;
                });

                if (deviceFound)
                {
                    // The entry is stored so a later reconnect request can repeat this connect.
                    currentTCPConnection = e;
                    this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
                    startDeviceConfig(tcpCon, deviceDetection.getDeviceTypeInfo(), deviceDetection.deviceInfo);
                }
                else
                {
                    throw new Exception("Connection error!");
                }
            }
            catch (Exception)
            {
                if (tcpCon != null)
                {
                    tcpCon.close();
                }

                if (connectWindow != null)
                {
                    connectWindow.Close();
                    connectWindow = null;
                }

                MessageToast mt = new MessageToast((string)FindResource("CONNECTION_ERROR"), getMainWindow(), MessageToastType.Error);
                mt.Show();
                this.connecting = false;

                this.showDeviceWindow(DeviceWindowState.STATE_NOINTERFACE);

                if (finder != null)
                {
                    finder.startSearch();
                }
            }
        }

        /// <summary>
        /// Creates the Bluetooth LE manager and starts scanning. With no adapter, or on any
        /// exception, btleManager becomes null and BTLE stays unavailable.
        /// </summary>
        private void initBTLE()
        {
            try
            {
                this.btleManager = new DeviceManager.communication.btle.BTLEManager();
                if (!this.btleManager.isAvailable())
                {
                    throw new Exception("BT not available");
                }

                this.btleManager.ScanEvent += OnBTLEScan;
                this.btleManager.scan();
            }
            catch (Exception)
            {
                this.btleManager = null;
            }
        }

        /// <summary>
        /// Adds each scan result to the device list if that window exists. Invoke marshals to the
        /// UI thread and blocks the scan callback until the entry is added. Results that arrive
        /// before the window exists are not added.
        /// </summary>
        private void OnBTLEScan(object sender, BTLEEventArgs e)
        {
            if (deviceListWindow != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
               {
                   deviceListWindow.addBTLE(e.BTLEName, e.BTLEAddressString, e.BTLEAddress);
               }));
            }
        }

        /// <summary>
        /// Connects to a Bluetooth LE device chosen in the list. Opening, connecting and detection
        /// run on a new thread. A detected device is handed to startDeviceConfig on the UI thread
        /// and remembered for a reconnect. Any failure disconnects, shows a toast and brings back
        /// the list and USB search.
        /// </summary>
        private void OnBTLEConnect(object sender, BTLEDeviceWindowEventArgs e)
        {
            this.connecting = true;
            this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
            connectWindow = new ConnectWindow(this, dict, STHControlManager.SCALE);
            connectWindow.showConnectDialog("BTLE");

            this.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);

            try
            {

                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    System.Threading.Thread.CurrentThread.Name = "DeviceConnection BTLE Connect";
                    IBTLEDevice dev = null;
                    BTLEConnection btleCon = null;
                    try
                    {
                        if (this.finder != null)
                        {
                            finder.stopSearch();
                            finder.closePort();
                        }

                        BTLEResult btleOpenResult = BTLEResult.ERROR;
                        // Up to five open-and-connect tries. The loop repeats only on ERROR, with
                        // a 500 ms pause between tries, so any other result that is not SUCCESS
                        // ends it at once. Each unsuccessful try disconnects and drops the device.
                        int loopCount = 5;
                        while ((btleOpenResult == BTLEResult.ERROR) && (loopCount > 0))
                        {
                            try
                            {
                                dev = this.btleManager.open(e.btleAddress);
                                btleOpenResult = dev.connect("123456");
                            }
                            catch
                            {
                                btleOpenResult = BTLEResult.ERROR;
                            }

                            if (btleOpenResult != BTLEResult.SUCCESS)
                            {
                                try
                                {
                                    if (dev != null)
                                        dev.disconnect();
                                }
                                catch { }
                                dev = null;
                            }

                            loopCount--;
                            if ((btleOpenResult == BTLEResult.ERROR) && (loopCount > 0))
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                        }

                        if (btleOpenResult == BTLEResult.SUCCESS)
                        {
                            btleCon = new BTLEConnection(dev, e.btleAddressString, e.btleName);

                            // Up to three detection tries over the open link, with no pause
                            // between them.
                            bool found = false;
                            for (int i = 0; i < INITIAL_SEARCH_ATTEMPTS; i++)
                            {
                                connectWindow.showSearchDevice(i);
                                if (deviceDetection.search(btleCon))
                                {
                                    found = true;
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        this.currentBTLEConnection = e;
                                        this.showDeviceWindow(DeviceWindowState.STATE_HIDDEN);
                                        startDeviceConfig(btleCon, deviceDetection.getDeviceTypeInfo(), deviceDetection.deviceInfo);
                                    }));
                                    break;
                                }
                            }

                            if (!found)
                            {
                                throw new Exception("Connetion error!");
                            }
                        }
                        else
                        {
                            throw new Exception("Connetion error!");
                        }

                    }
                    catch (Exception)
                    {
                        try
                        {
                            // The connection wrapper is closed if one was built; otherwise only
                            // the raw device is disconnected.
                            if (btleCon != null)
                            {
                                btleCon.close();
                            }
                            else if (dev != null)
                            {
                                dev.disconnect();
                            }
                        }
                        catch (Exception) { }

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (connectWindow != null)
                            {
                                connectWindow.Close();
                                connectWindow = null;
                            }

                            MessageToast mt = new MessageToast((string)FindResource("CONNECTION_ERROR"), getMainWindow(), MessageToastType.Error);
                            mt.Show();

                            this.connecting = false;

                            this.showDeviceWindow(DeviceWindowState.STATE_NOINTERFACE);

                            if (finder != null)
                            {
                                finder.startSearch();
                            }
                        }));
                    }
                })).Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// States for showDeviceWindow. STATE_HIDDEN hides the list; the other three show it and
        /// set the USB entry as unavailable without an interface, unavailable while busy, or
        /// available with the port hint when no device answered.
        /// </summary>
        private enum DeviceWindowState { STATE_HIDDEN, STATE_NOINTERFACE, STATE_INTERFACEBUSY, STATE_NO_DEVICE };
    }
}

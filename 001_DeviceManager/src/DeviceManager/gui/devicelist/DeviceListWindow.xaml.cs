/*
 * Shows a list of devices found over Bluetooth LE, classic Bluetooth, TCP and a transport server,
 * with one DeviceItem row per device in deviceList, and raises one of four connect events when a
 * row is left-clicked. Callers add rows through addBT, addBTLE and addTCP. For the transport
 * server, the window connects through a TransportServerControl and asks for the client list every
 * three seconds. Each device kind has its own dictionary of entries, and each row's Tag points
 * back at its entry so the click handlers can rebuild the event data. Filter icons hide all rows
 * of one kind and save that choice in the current user's registry. A one-second timer drops BTLE
 * rows that have not been reported again for six seconds.
 */
using DeviceManager.communication.connection;
using Microsoft.Win32;
using STHControls.dialog;
using STHTransportServerControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Point = System.Windows.Point;

namespace DeviceManager.devicelist
{
    public partial class DeviceListWindow : Window
    {
        /// <summary>
        /// Each event is raised only on a left click of a row of that kind, and only if it has a
        /// subscriber. The args are built from the clicked row's entry.
        /// </summary>
        public event EventHandler<BTLEDeviceWindowEventArgs> connectBTLE;
        public event EventHandler<BTDeviceWindowEventArgs> connectBT;
        public event EventHandler<TCPDeviceWindowEventArgs> connectTCP;
        public event EventHandler<TransportserverDeviceWindowEventArgs> connectTransportserver;

        /// <summary>
        /// One remote client listed by the transport server. It is stored under Client.ID, and
        /// uiElement is its row in deviceList.
        /// </summary>
        private class TransportserverDevice
        {
            public string trsName;
            public Client trsClient;

            public DeviceItem uiElement;
        }

        /// <summary>
        /// Keyed by Client.ID, the same keys the received client list uses, so
        /// updateTransportserverDevices can compare the two key sets directly.
        /// </summary>
        private readonly Dictionary<string, TransportserverDevice> transportserverList = new Dictionary<string, TransportserverDevice>();
        /// <summary>
        /// Polls for the client list. It is started only when the control reports CONNECTED, and
        /// stopped on disconnect, failure or disable.
        /// </summary>
        private readonly DispatcherTimer transportserverUpdateTimer = new DispatcherTimer();
        private TransportServerConfig transportServerConfig;
        private TransportServerControl transportServerControl;
        private bool transportserverFiltered;
        /// <summary>
        /// While false, showTransportserverError stays silent and requestTransportserverClientList
        /// does nothing.
        /// </summary>
        private bool transportserverUpdatesEnabled;
        /// <summary>
        /// Set just before connect() and cleared on any final connection state, so
        /// ensureTransportserverControl does not start a second connection while one is pending.
        /// </summary>
        private bool transportserverConnecting;
        /// <summary>
        /// Limits error windows to one for each enable cycle, and transportserverUpdate resets it.
        /// </summary>
        private bool transportserverErrorShown;

        /// <summary>
        /// lastScan starts at creation time and is refreshed by each repeated addBTLE for the same
        /// address. OnDeviceCheck compares it with the current time.
        /// </summary>
        private class BTLEDevice
        {
            public string btleName;
            public ulong btleAddress;
            public string btleAddressString;

            public DeviceItem uiElement;
            public DateTime lastScan = DateTime.Now;
        }

        /// <summary>
        /// Keyed by the address string passed to addBTLE.
        /// </summary>
        private Dictionary<string, BTLEDevice> btleList = new Dictionary<string, BTLEDevice>();

        private class BTDevice
        {
            public string btName;
            public string btAddress;
            public string comPort;

            public DeviceItem uiElement;
        }

        /// <summary>
        /// Keyed by address string. A second addBT call with the same address throws from
        /// Dictionary.Add.
        /// </summary>
        private Dictionary<string, BTDevice> btList = new Dictionary<string, BTDevice>();

        private class TCPDevice
        {
            public string tcpName;
            public string tcpAddress;
            public int tcpPort;

            public DeviceItem uiElement;
        }

        private Dictionary<string, TCPDevice> tcpList = new Dictionary<string, TCPDevice>();

        /// <summary>
        /// The *Available flags decide whether a filter click takes effect, and the *Filtered flags
        /// decide whether rows of that kind are collapsed.
        /// </summary>
        private bool btleAvailable;
        private bool btleFiltered;
        private bool btAvailable;
        private bool btFiltered;
        private bool tcpAvailable;
        private bool tcpFiltered;

        /// <summary>
        /// Opened in the constructor. Filter states are written as the strings "true" or "false".
        /// </summary>
        private RegistryKey regkey;

        private DispatcherTimer checkTimer = new DispatcherTimer();

        public class BTLEDeviceWindowEventArgs : EventArgs
        {
            public string btleName;
            public ulong btleAddress;
            public string btleAddressString;
        }

        public class BTDeviceWindowEventArgs : EventArgs
        {
            public string btName;
            public string btAddress;
            public string comPort;
        }

        public class TCPDeviceWindowEventArgs : EventArgs
        {
            public string tcpName;
            public string tcpAddress;
            public int tcpPort;
        }

        public class TransportserverDeviceWindowEventArgs : EventArgs
        {
            public string trsName;
            public string trsID;
            public Client trsClient;
            public TransportServerControl trsControl;
        }

        /// <summary>
        /// Must run before transportserverUpdate, so the timer already has its handler and interval
        /// when a CONNECTED state starts it. Each call adds another Tick handler.
        /// </summary>
        private void transportserverInit(TransportServerConfig config)
        {
            transportServerConfig = config;
            transportserverUpdateTimer.Tick += OnTransportserverUpdateTimer;
            transportserverUpdateTimer.Interval = TimeSpan.FromSeconds(3);
        }

        /// <summary>
        /// Enabling only starts a connection, and polling begins later when the control reports
        /// CONNECTED. Disabling stops polling, disconnects and removes every transport server row.
        /// Both cases reset the error flag, so a new cycle may show one error again.
        /// </summary>
        private void transportserverUpdate(bool enable)
        {
            transportserverUpdatesEnabled = enable;
            transportserverErrorShown = false;

            if (enable)
            {
                ensureTransportserverControl();
                return;
            }

            transportserverUpdateTimer.Stop();
            disposeTransportserverControl();
            clearTransportserverDevices();
        }

        /// <summary>
        /// Teardown used when the window closes. It clears the enabled flag first, so any error
        /// raised while disconnecting shows no message.
        /// </summary>
        public void disposeTransportserver()
        {
            transportserverUpdatesEnabled = false;
            transportserverUpdateTimer.Stop();
            disposeTransportserverControl();
            clearTransportserverDevices();
        }

        /// <summary>
        /// Returns without doing anything when there is no config, a connection is pending or the
        /// control is already connected. An invalid config shows an error and never connects.
        /// Otherwise it drops any old control and builds a new one. Handlers are attached and the
        /// field is set before connect(), so that events raised during the connection pass the
        /// sender check. Setting the connecting flag first keeps calls made in the meantime from
        /// creating a second control.
        /// </summary>
        private void ensureTransportserverControl()
        {
            if (transportServerConfig == null || transportserverConnecting || (transportServerControl?.Connected ?? false))
                return;

            if (!transportServerConfig.Valid)
            {
                showTransportserverError((string)FindResource("TRANSPORTSERVER_CONFIG_ERROR") + "\n\n" + transportServerConfig.ErrorMessage);
                return;
            }

            disposeTransportserverControl();

            TransportServerControl control = new TransportServerControl(transportServerConfig.Server, transportServerConfig.Port);
            control.ControlData.Application = "RemoteSTHDevice";
            control.ControlData.Description = "Device Manager";
            control.ControlData.UserName = transportServerConfig.Username;
            control.ControlData.Password = transportServerConfig.Password;
            control.ConnectionChanged += OnTransportserverConnectionChanged;
            control.ClientListReceived += OnTransportserverClientListReceived;

            transportServerControl = control;
            transportserverConnecting = true;
            control.connect();
        }

        /// <summary>
        /// The field is cleared before disconnecting, so events still coming from the old control
        /// fail the sender check and are ignored. Exceptions from disconnect are swallowed so that
        /// teardown always finishes.
        /// </summary>
        private void disposeTransportserverControl()
        {
            TransportServerControl control = transportServerControl;
            transportServerControl = null;
            transportserverConnecting = false;

            if (control == null)
                return;

            control.ConnectionChanged -= OnTransportserverConnectionChanged;
            control.ClientListReceived -= OnTransportserverClientListReceived;

            try
            {
                control.disconnect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Events can arrive off the UI thread, so the work is sent to the dispatcher. The sender
        /// check is done there, so an event from a control that was replaced or dropped in the
        /// meantime is ignored. CONNECTING only sets the flag. CONNECTED starts polling and asks
        /// for the list at once, so rows appear without waiting three seconds. Any other state
        /// tears down the connection and shows a login or connection error. A later enable builds a
        /// new control.
        /// </summary>
        private void OnTransportserverConnectionChanged(object sender, TransportServerControl.ConnectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender != transportServerControl)
                    return;

                transportserverConnecting = e.State == TransportServerControl.ConnectionState.CONNECTING;

                if (e.State == TransportServerControl.ConnectionState.CONNECTED)
                {
                    transportserverConnecting = false;
                    transportserverUpdateTimer.Start();
                    requestTransportserverClientList();
                    return;
                }

                if (e.State != TransportServerControl.ConnectionState.CONNECTING)
                {
                    transportserverConnecting = false;
                    transportserverUpdateTimer.Stop();
                    clearTransportserverDevices();

                    if (e.State == TransportServerControl.ConnectionState.DISCONNECTED_LOGIN_REJECTED)
                        showTransportserverError((string)FindResource("TRANSPORTSERVER_LOGIN_ERROR"));
                    else
                        showTransportserverError((string)FindResource("TRANSPORTSERVER_CONNECTION_ERROR"));

                    disposeTransportserverControl();
                }
            }));
        }

        /// <summary>
        /// The client list is copied on the raising thread, so the queued UI work uses its own
        /// dictionary. The sender is checked again on the UI thread because the control may have
        /// been replaced before the queued action runs.
        /// </summary>
        private void OnTransportserverClientListReceived(object sender, TransportServerControl.ClientListEventArgs e)
        {
            if (sender != transportServerControl)
                return;

            Dictionary<string, Client> clients = new Dictionary<string, Client>(e.ClientList.Clients);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender == transportServerControl)
                    updateTransportserverDevices(clients);
            }));
        }

        /// <summary>
        /// Does nothing while updates are disabled or the control is not connected, so timer ticks
        /// during a reconnect do nothing. It asks for clients of the same application name that
        /// ensureTransportserverControl sets in ControlData. A throw leads to the same teardown as
        /// a lost connection, with the exception text added to the message.
        /// </summary>
        private void requestTransportserverClientList()
        {
            if (!transportserverUpdatesEnabled || !(transportServerControl?.Connected ?? false))
                return;

            try
            {
                transportServerControl.getClientList("RemoteSTHDevice", null);
            }
            catch (Exception e)
            {
                transportserverUpdateTimer.Stop();
                showTransportserverError((string)FindResource("TRANSPORTSERVER_CONNECTION_ERROR") + "\n\n" + e.Message);
                disposeTransportserverControl();
                clearTransportserverDevices();
            }
        }

        /// <summary>
        /// Shows at most one non-modal error window for each enable cycle and none while updates
        /// are disabled. The window has the same owner as this list.
        /// </summary>
        private void showTransportserverError(string text)
        {
            if (!transportserverUpdatesEnabled || transportserverErrorShown)
                return;

            transportserverErrorShown = true;

            new MessageWindow()
            {
                IconType = MessageWindow.Icon.ERROR,
                Owner = Owner,
                Title = FindResource("TRANSPORTSERVER_ERROR_TITLE").ToString(),
                Text = text
            }.Show();
        }

        /// <summary>
        /// Brings the rows in line with the received list. Example: rows {A, B} and received {B, C}
        /// remove A, relabel B and add C. The keys to remove are copied with ToList because
        /// removing from the dictionary while enumerating its Keys would throw. For an existing row
        /// only the client and name change, because the address label is the ID and the ID is the
        /// key.
        /// </summary>
        private void updateTransportserverDevices(Dictionary<string, Client> clients)
        {
            foreach (string id in transportserverList.Keys.Except(clients.Keys).ToList())
            {
                removeTransportserverDevice(id);
            }

            foreach (Client client in clients.Values)
            {
                if (transportserverList.TryGetValue(client.ID, out TransportserverDevice device))
                {
                    device.trsClient = client;
                    device.trsName = getTransportserverClientName(client);
                    device.uiElement.name.Content = device.trsName;
                    continue;
                }

                addTransportserverDevice(client);
            }
        }

        /// <summary>
        /// A new row starts collapsed if transport server rows are filtered. Its Tag holds the
        /// entry that OnTransportserverConnectPressed reads.
        /// </summary>
        private void addTransportserverDevice(Client client)
        {
            DeviceItem deviceItem = new DeviceItem();
            deviceItem.Visibility = transportserverFiltered ? Visibility.Collapsed : Visibility.Visible;
            deviceList.Children.Add(deviceItem);

            TransportserverDevice trsDevice = new TransportserverDevice();
            trsDevice.trsClient = client;
            trsDevice.trsName = getTransportserverClientName(client);
            trsDevice.uiElement = deviceItem;

            deviceItem.name.Content = trsDevice.trsName;
            deviceItem.address.Content = client.ID;
            deviceItem.type.Source = (ImageSource)FindResource("connection_transportserver");
            deviceItem.MouseUp += OnTransportserverConnectPressed;
            deviceItem.Tag = trsDevice;

            transportserverList.Add(client.ID, trsDevice);
        }

        /// <summary>
        /// An unknown ID is ignored. The row and the entry are removed together, so the list and
        /// deviceList stay in step.
        /// </summary>
        private void removeTransportserverDevice(string id)
        {
            if (!transportserverList.TryGetValue(id, out TransportserverDevice device))
                return;

            deviceList.Children.Remove(device.uiElement);
            transportserverList.Remove(id);
        }

        private void clearTransportserverDevices()
        {
            // The keys are copied first because each removal changes the dictionary.
            foreach (string id in transportserverList.Keys.ToList())
            {
                removeTransportserverDevice(id);
            }
        }

        /// <summary>
        /// Uses HostName, or Name if HostName is blank, or the ID if both are blank, and adds the
        /// description if there is one. Example: blank HostName, Name "lab-pc" and Description
        /// "bench" give "lab-pc - bench".
        /// </summary>
        private string getTransportserverClientName(Client client)
        {
            string name = !string.IsNullOrWhiteSpace(client.HostName) ? client.HostName : client.Name;
            if (string.IsNullOrWhiteSpace(name))
                name = client.ID;

            if (!string.IsNullOrWhiteSpace(client.Description))
                name += " - " + client.Description;

            return name;
        }

        /// <summary>
        /// Ignored unless the left button was used and the control is connected. The args carry
        /// this window's own control, which is disconnected when the window closes or this kind is
        /// filtered.
        /// </summary>
        private void OnTransportserverConnectPressed(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left || !(transportServerControl?.Connected ?? false))
                return;

            TransportserverDevice device = (TransportserverDevice)((DeviceItem)sender).Tag;

            if (connectTransportserver != null)
            {
                TransportserverDeviceWindowEventArgs args = new TransportserverDeviceWindowEventArgs();
                args.trsID = device.trsClient.ID;
                args.trsName = device.trsName;
                args.trsClient = device.trsClient;
                args.trsControl = transportServerControl;
                connectTransportserver(this, args);
            }
        }

        private void OnFilterTransportserverClick(object sender, MouseButtonEventArgs e)
        {
            // 'null' if this function is not called by click event.
            if (e != null && e.ChangedButton != MouseButton.Left)
                return;

            // Filtering this kind does more than hide rows: a filtered state disconnects from the
            // server and an unfiltered one connects again.
            transportserverFiltered = !transportserverFiltered;
            transportserverUpdate(!transportserverFiltered);
            filterTransportserverImage.Source = (ImageSource)FindResource(transportserverFiltered ? "connection_transportserver_disabled" : "connection_transportserver");

            foreach (TransportserverDevice device in transportserverList.Values)
            {
                device.uiElement.Visibility = transportserverFiltered ? Visibility.Collapsed : Visibility.Visible;
            }

            // Saved as a string so the constructor can restore it by comparing with "true".
            regkey.SetValue("FilterTransportserver", transportserverFiltered ? "true" : "false");
        }

        private void OnTransportserverUpdateTimer(object sender, EventArgs e)
        {
            requestTransportserverClientList();
        }

        /// <summary>
        /// The window starts fully transparent and becomes visible only once OnActivated has placed
        /// it over the owner. The resource dictionary is merged before any FindResource call below,
        /// because the icons and tooltip texts come from it.
        /// </summary>
        public DeviceListWindow(TransportServerConfig transportServerConfig, ResourceDictionary dict, Window owner)
        {
            this.InitializeComponent();

            Opacity = 0;
            Resources.MergedDictionaries.Add(dict);

            // Created if it does not exist, and kept open for the filter handlers to write to.
            regkey = Registry.CurrentUser.CreateSubKey(ApplicationData.RegistryPath);

            // Assign the owner
            Owner = owner;

            // activated event is used to position the device list window correctly
            // after that event (to get the correct size numbers), it will be deregistered.
            Activated += OnActivated;
            // Besides the first activation, the window is placed again whenever it or its owner is
            // resized or the owner moves.
            this.SizeChanged += OnActivated;
            Owner.LocationChanged += OnActivated;
            Owner.SizeChanged += OnActivated;
            Deactivated += OnDeactivated;

            // Timer used to check is still exist.
            checkTimer.Tick += OnDeviceCheck;
            // One-second tick, so a BTLE row disappears between six and seven seconds after its
            // last report.
            checkTimer.Interval = new TimeSpan(0, 0, 1);
            checkTimer.Start();

            // Once closed, let go of the owner's events and stop the timers
            Closed += (sender, e) =>
            {
                // Detaches from the owner's events, so the owner no longer calls into the closed
                // window.
                owner.LocationChanged -= OnActivated;
                owner.SizeChanged -= OnActivated;
                checkTimer.Stop();
                disposeTransportserver();
            };

            // Setup BTLE
            btleAvailable = true;
            // The stored value is read inverted because OnFilterBTLEClick(this, null) below flips
            // it back. Example: stored "true" becomes false, the call flips it to true, shows the
            // disabled icon and saves "true". btleAvailable must be true beforehand, or that call
            // would not flip anything.
            btleFiltered = !(regkey.GetValue("FilterBTLE", "false").ToString() == "true");
            filterBluetooth40.MouseUp += OnFilterBTLEClick;
            OnFilterBTLEClick(this, null);

            // Setup BT
            btAvailable = false;
            // Read inverted for the same reason. Here the null event lets OnFilterBTClick flip the
            // flag even though btAvailable is false.
            btFiltered = !(regkey.GetValue("FilterBT", "false").ToString() == "true");
            filterBluetooth.MouseUp += OnFilterBTClick;
            OnFilterBTClick(this, null);

            // Setup WiFi
            tcpFiltered = regkey.GetValue("FilterWifi", "false").ToString() == "true";
            // Wifi is not flipped at start, so the stored value is used as it is. Until addTCP
            // runs, the icon shows as disabled and the tooltip says Wifi is not defined.
            filterWifi.MouseUp += OnFilterWifiClick;

            ToolTip tooltip = util.UITool.createTooltip((string)FindResource("WIFIFILTER_NOT_DEFINED_TOOLTIP"));
            tooltip.MaxWidth = 400;
            filterWifi.ToolTip = tooltip;
            filterWifiImage.Source = (ImageSource)FindResource("connection_wifi_disabled");

            tcpAvailable = false;

            // Setup Transportserver
            if (transportServerConfig != null)
            {
                // The filter state is restored before the connection is set up, so a filtered
                // setting never connects.
                transportserverFiltered = regkey.GetValue("FilterTransportserver", "false").ToString() == "true";
                filterTransportserver.MouseUp += OnFilterTransportserverClick;
                filterTransportserver.ToolTip = util.UITool.createTooltip((string)FindResource("TRANSPORTSERVERFILTER_TOOLTIP"));
                filterTransportserverImage.Source = (ImageSource)FindResource(transportserverFiltered ? "connection_transportserver_disabled" : "connection_transportserver");
                transportserverInit(transportServerConfig);
                transportserverUpdate(!transportserverFiltered);
            }
            else
            {
                // Without a config the transport server icon is hidden, and its click handler is
                // never attached.
                filterTransportserver.Visibility = Visibility.Collapsed;
            }

            // We should always start as unavailable
			setUSBAvailable(false);
        }

        /// <summary>
        /// New rows follow the current BT filter. Adding any BT row marks BT as available, which
        /// allows filter clicks, and switches the tooltip. The BT icon is left unchanged.
        /// </summary>
        public void addBT(string name, string addressString, string comPort)
        {
            DeviceItem deviceItem = new DeviceItem();
            deviceItem.Visibility = btFiltered ? Visibility.Collapsed : Visibility.Visible;
            deviceList.Children.Add(deviceItem);

            BTDevice btDevice = new BTDevice();
            btDevice.btName = name;
            btDevice.btAddress = addressString;
            btDevice.comPort = comPort;
            btDevice.uiElement = deviceItem;

            deviceItem.name.Content = name;
            deviceItem.address.Content = addressString;
            deviceItem.type.Source = (ImageSource)FindResource("connection_bluetooth");
            deviceItem.MouseUp += OnBTConnectPressed;
            deviceItem.Tag = btDevice;

            btList.Add(addressString, btDevice);

            btAvailable = true;
            filterBluetooth.ToolTip = util.UITool.createTooltip((string)FindResource("BTFILTER_TOOLTIP"));
        }

        /// <summary>
        /// A repeated address only refreshes lastScan, which keeps the row alive in OnDeviceCheck.
        /// The name and address shown are not updated.
        /// </summary>
        public void addBTLE(string name, string addressString, ulong address)
        {
            if (!btleList.ContainsKey(addressString))
            {
                DeviceItem deviceItem = new DeviceItem();
                deviceItem.Visibility = btleFiltered ? Visibility.Collapsed : Visibility.Visible;
                deviceList.Children.Add(deviceItem);

                BTLEDevice btleDevice = new BTLEDevice();
                btleDevice.btleName = name;
                btleDevice.btleAddress = address;
                btleDevice.btleAddressString = addressString;
                btleDevice.uiElement = deviceItem;

                deviceItem.name.Content = name;
                deviceItem.address.Content = addressString;
                deviceItem.type.Source = (ImageSource)FindResource("connection_bluetooth_le");
                deviceItem.MouseUp += OnBTLEConnectPressed;
                deviceItem.Tag = btleDevice;

                btleList.Add(addressString, btleDevice);
            }
            else
            {
                btleList[addressString].lastScan = DateTime.Now;
            }
        }

        /// <summary>
        /// Each call marks Wifi as available and redraws its icon to match the saved filter. This
        /// replaces the disabled icon that was set at start.
        /// </summary>
        public void addTCP(string name, string addressString, int port)
        {
            DeviceItem deviceItem = new DeviceItem();
            deviceItem.Visibility = tcpFiltered ? Visibility.Collapsed : Visibility.Visible;
            deviceList.Children.Add(deviceItem);

            TCPDevice tcpDevice = new TCPDevice();
            tcpDevice.tcpName = name;
            tcpDevice.tcpAddress = addressString;
            tcpDevice.tcpPort = port;
            tcpDevice.uiElement = deviceItem;

            deviceItem.name.Content = name;
            deviceItem.address.Content = addressString;
            deviceItem.type.Source = (ImageSource)FindResource("connection_wifi");
            deviceItem.MouseUp += OnTCPConnectPressed;
            deviceItem.Tag = tcpDevice;

            tcpList.Add(addressString + ":" + port, tcpDevice);

            tcpAvailable = true;
            filterWifi.ToolTip = util.UITool.createTooltip((string)FindResource("WIFIFILTER_TOOLTIP"));
            filterWifiImage.Source = (ImageSource)FindResource(tcpFiltered ? "connection_wifi_disabled" : "connection_wifi");
        }

        /// <summary>
        /// The icon shows as enabled only when BTLE is available and not filtered. The tooltip
        /// changes with availability. Row visibility is left as it is.
        /// </summary>
        public void setBTLEAvailable(bool available)
        {
            btleAvailable = available;
            if (!btleFiltered)
            {
                filterBluetooth40Image.Source = (ImageSource)FindResource(available ? "connection_bluetooth_le" : "connection_bluetooth_le_disabled");
            }
            else
            {
                filterBluetooth40Image.Source = (ImageSource)FindResource("connection_bluetooth_le_disabled");
            }

            ToolTip tooltip = util.UITool.createTooltip((string)FindResource(available ? "BTLEFILTER_TOOLTIP" : "BTLEFILTER_NOTAVAILABLE_TOOLTIP"));
            tooltip.MaxWidth = 400;
            filterBluetooth40.ToolTip = tooltip;
        }

        public void setUSBAvailable(bool available)
        {
            filterUSBImage.Source = (ImageSource)FindResource(available ? "connection_usb" : "connection_usb_disabled");
        }

        /// <summary>
        /// The width is set only when createTooltip returns a tooltip, and whatever it returns,
        /// null included, becomes the USB tooltip.
        /// </summary>
        public void setUSBTooltip(string tooltip)
        {
            ToolTip toolTip = util.UITool.createTooltip(tooltip);
            if (toolTip != null)
                toolTip.MaxWidth = 400;
            filterUSB.ToolTip = toolTip;
        }

        /// <summary>
        /// Placement is sent to the dispatcher so that ActualWidth and ActualHeight are current
        /// when it runs. The owner's screen position is divided by the display scaling to turn
        /// device pixels into WPF units. The window is centred horizontally and placed a third of
        /// the way down the free height. Example: an owner 900 high and this window 300 high give
        /// 400 below the owner's top. After the first activation, only resizes and owner moves
        /// place it again.
        /// </summary>
        public void OnActivated(object sender, EventArgs e)
        {
            if (Owner != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Point scaling = util.UITool.getDisplayScaling(Owner);
                    Point ownerWindowsPos = Owner.PointToScreen(new Point(0, 0));
                    Left = (ownerWindowsPos.X / scaling.X) + (Owner.ActualWidth - this.ActualWidth) / 2;
                    Top = (ownerWindowsPos.Y / scaling.Y) + (Owner.ActualHeight - this.ActualHeight) / 1.5;

                    // Limits the list to half the owner's height, so longer lists scroll.
                    scrollView.MaxHeight = Owner.ActualHeight / 2;
                    Opacity = 1;
                }));
                Activated -= OnActivated;
            }
            else
            {
                Opacity = 1;
            }
        }

        /// <summary>
        /// Whenever this window loses activation, focus is handed back to its owner.
        /// </summary>
        private void OnDeactivated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Owner.BringIntoView();
                Owner.Focus();
            }));
        }

        /// <summary>
        /// Removes BTLE entries whose last report is more than six seconds old. Only one entry is
        /// removed per pass, and enumeration then starts again, because changing the dictionary
        /// inside foreach would throw. The loop ends after a pass that finds nothing to remove.
        /// </summary>
        private void OnDeviceCheck(object sender, EventArgs e)
        {
            bool foundTimeout = true;
            while (foundTimeout)
            {
                foundTimeout = false;
                foreach (BTLEDevice btle in btleList.Values)
                {
                    if (DateTime.Now.Subtract(btle.lastScan).TotalSeconds > 6)
                    {
                        btleList.Remove(btle.btleAddressString);
                        deviceList.Children.Remove(btle.uiElement);
                        foundTimeout = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The row's Tag holds the BTLEDevice that addBTLE stored. Both the numeric address and the
        /// string address are passed on.
        /// </summary>
        private void OnBTLEConnectPressed(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            BTLEDevice btle = (BTLEDevice)((DeviceItem)sender).Tag;

            if (connectBTLE != null)
            {
                BTLEDeviceWindowEventArgs args = new BTLEDeviceWindowEventArgs();
                args.btleName = btle.btleName;
                args.btleAddressString = btle.btleAddressString;
                args.btleAddress = btle.btleAddress;
                connectBTLE(this, args);
            }
        }

        /// <summary>
        /// Unlike the BT handler, a null event still needs btleAvailable, so the constructor sets
        /// it first. While BTLE is unavailable, clicks do nothing.
        /// </summary>
        private void OnFilterBTLEClick(object sender, MouseButtonEventArgs e)
        {
            // If 'e' is null, then we call the function manually to refresh.
            if (e == null || e.ChangedButton == MouseButton.Left)
            {
                if (btleAvailable)
                {
                    btleFiltered = !btleFiltered;

                    if (!btleFiltered)
                    {
                        filterBluetooth40Image.Source = (ImageSource)FindResource("connection_bluetooth_le");
                    }
                    else
                    {
                        filterBluetooth40Image.Source = (ImageSource)FindResource("connection_bluetooth_le_disabled");
                    }

                    foreach (BTLEDevice device in btleList.Values)
                    {
                        device.uiElement.Visibility = btleFiltered ? Visibility.Collapsed : Visibility.Visible;
                    }

                    regkey.SetValue("FilterBTLE", btleFiltered ? "true" : "false");
                }
            }
        }

        /// <summary>
        /// The row's Tag holds the BTDevice that addBT stored, including the COM port it was given.
        /// </summary>
        private void OnBTConnectPressed(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            BTDevice bt = (BTDevice)((DeviceItem)sender).Tag;

            if (connectBT != null)
            {
                BTDeviceWindowEventArgs args = new BTDeviceWindowEventArgs();
                args.btName = bt.btName;
                args.btAddress = bt.btAddress;
                args.comPort = bt.comPort;
                connectBT(this, args);
            }
        }

        /// <summary>
        /// A null event skips the availability check, so the constructor's call always applies the
        /// saved state. Real clicks have no effect until addBT has made BT available.
        /// </summary>
        private void OnFilterBTClick(object sender, MouseButtonEventArgs e)
        {
            // If 'e' is null, then we call the function manually to refresh.
            if (e == null || e.ChangedButton == MouseButton.Left)
            {
                if (e == null || btAvailable)
                {
                    btFiltered = !btFiltered;
                    if (!btFiltered)
                    {
                        filterBluetoothImage.Source = (ImageSource)FindResource("connection_bluetooth");
                    }
                    else
                    {
                        filterBluetoothImage.Source = (ImageSource)FindResource("connection_bluetooth_disabled");
                    }

                    foreach (BTDevice device in btList.Values)
                    {
                        device.uiElement.Visibility = btFiltered ? Visibility.Collapsed : Visibility.Visible;
                    }

                    regkey.SetValue("FilterBT", btFiltered ? "true" : "false");
                }
            }
        }

        /// <summary>
        /// Does not handle a null event. Clicks do nothing until addTCP has set tcpAvailable.
        /// </summary>
        private void OnFilterWifiClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && tcpAvailable)
            {
                tcpFiltered = !tcpFiltered;
                filterWifiImage.Source = (ImageSource)FindResource(tcpFiltered ? "connection_wifi_disabled" : "connection_wifi");

                foreach (TCPDevice device in tcpList.Values)
                {
                    device.uiElement.Visibility = tcpFiltered ? Visibility.Collapsed : Visibility.Visible;
                }

                regkey.SetValue("FilterWifi", tcpFiltered ? "true" : "false");
            }
        }

        /// <summary>
        /// The row's Tag holds the TCPDevice that addTCP stored. The address and port are passed on
        /// separately.
        /// </summary>
        private void OnTCPConnectPressed(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            TCPDevice tcp = (TCPDevice)((DeviceItem)sender).Tag;

            if (connectTCP != null)
            {
                TCPDeviceWindowEventArgs args = new TCPDeviceWindowEventArgs();
                args.tcpName = tcp.tcpName;
                args.tcpAddress = tcp.tcpAddress;
                args.tcpPort = tcp.tcpPort;
                connectTCP(this, args);
            }
        }
    }
}

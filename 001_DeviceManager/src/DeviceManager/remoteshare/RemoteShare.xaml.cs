using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.communication.connection;
using STHTransportServerControl;

namespace DeviceManager.remoteshare
{
    /// <summary>
    /// Offers the device on the USB port to remote Device Managers: logs in at the transport server (transportserver.ini)
    /// as a client of application "RemoteSTHDevice" and bridges each channel "device" to the serial port, one at a time,
    /// until the channel closes or the share is stopped. The stop button raises Finished.
    /// </summary>
    public partial class RemoteShare : UserControl
    {
        public event EventHandler Finished;

        private readonly string comPort;
        private TransportServerControl control;
        private volatile bool running = true;

        // The open bridge, null while none is open
        private readonly object bridgeLock = new object();
        private SerialPort bridgePort;
        private Stream bridgeChannel;

        public RemoteShare(ResourceDictionary dict, string comPort)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(dict);
            this.comPort = comPort;
            Loaded += OnLoaded;
        }

        // Logs in once the page is shown: the device finder has stopped and released the port by then
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            TransportServerConfig config = TransportServerConfig.load(Path.Combine(ApplicationData.ApplicationPath, "transportserver.ini"));
            if (config == null)
            {
                showState("REMOTE_SHARE_NO_CONFIG");
                return;
            }
            if (!config.Valid)
            {
                showState("TRANSPORTSERVER_CONFIG_ERROR", "\n\n" + config.ErrorMessage);
                return;
            }
            if (comPort == null)
            {
                showState("REMOTE_SHARE_NO_PORT");
                return;
            }

            control = new TransportServerControl(config.Server, config.Port);
            control.ControlData.Application = "RemoteSTHDevice";
            control.ControlData.Description = "Device Manager (" + comPort + ")";
            control.ControlData.UserName = config.Username;
            control.ControlData.Password = config.Password;
            control.ConnectionChanged += OnConnectionChanged;
            control.ChannelConnectionHandler += OnChannel;
            control.connect();
        }

        private void OnConnectionChanged(object sender, TransportServerControl.ConnectionChangedEventArgs e)
        {
            switch (e.State)
            {
                case TransportServerControl.ConnectionState.CONNECTING:
                    showState("REMOTE_SHARE_CONNECTING");
                    break;
                case TransportServerControl.ConnectionState.CONNECTED:
                    showState("REMOTE_SHARE_WAITING");
                    break;
                case TransportServerControl.ConnectionState.DISCONNECTED_LOGIN_REJECTED:
                    showState("TRANSPORTSERVER_LOGIN_ERROR");
                    break;
                default:
                    showState("TRANSPORTSERVER_CONNECTION_ERROR");
                    break;
            }
        }

        // On the channel's own thread; the channel stays open until this returns
        private void OnChannel(object sender, TransportServerControl.ChannelHandlerEventArgs e)
        {
            if (e.Channel.ChannelName != "device")
                return;

            // Opened as the device finder opens ports
            SerialPort port = new SerialPort(comPort, 115200, Parity.None, 8, StopBits.One) { Handshake = Handshake.None, DtrEnable = false, RtsEnable = false };
            lock (bridgeLock)
            {
                if (!running || bridgePort != null)
                    return;
                e.Handled = true;
                try
                {
                    port.Open();
                }
                catch (Exception)
                {
                    showState("REMOTE_SHARE_PORT_ERROR");
                    return;
                }
                bridgePort = port;
                bridgeChannel = e.Channel.Stream;
            }

            showState("REMOTE_SHARE_CONNECTED");
            Thread toChannel = new Thread(() => pump(port.BaseStream, e.Channel.Stream)) { Name = "RemoteShare USB to channel", IsBackground = true };
            toChannel.Start();
            pump(e.Channel.Stream, port.BaseStream);
            toChannel.Join();

            lock (bridgeLock)
            {
                bridgePort = null;
                bridgeChannel = null;
            }
            showState("REMOTE_SHARE_WAITING");
        }

        // Copies until either side ends, then closes both, which ends the other direction too
        private void pump(Stream from, Stream to)
        {
            byte[] buffer = new byte[1024];
            try
            {
                for (int n; (n = from.Read(buffer, 0, buffer.Length)) > 0;)
                {
                    to.Write(buffer, 0, n);
                }
            }
            catch (Exception) { }
            closeBridge();
        }

        private void closeBridge()
        {
            lock (bridgeLock)
            {
                try
                {
                    bridgeChannel?.Close();
                    bridgePort?.Close();
                }
                catch (Exception) { }
            }
        }

        private void showState(string key, string detail = "")
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (running)
                    stateText.Text = FindResource(key).ToString().Replace("$COMPORT$", comPort) + detail;
            }));
        }

        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            running = false;
            control?.disconnect();
            closeBridge();
            ((Grid)Parent).Children.Remove(this);
            Finished?.Invoke(this, EventArgs.Empty);
        }
    }
}

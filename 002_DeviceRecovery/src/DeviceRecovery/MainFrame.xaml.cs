/*
 * Runs a serial recovery session from a WPF control. On load, a background thread opens the port
 * named by "com_port" in the launcher data and keeps writing "r" until Start is pressed and 100
 * more passes have run, then asks the device for its version and shows the matched name or an
 * error. The worker and the UI thread share the port field and the sendRecovery, exitRecovery and
 * running flags, and the worker changes controls only through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DeviceRecovery.component;
using DeviceRecovery.util;
using Plugin.communication;
using Plugin.device;

namespace DeviceRecovery {
  public partial class MainFrame {
    SerialPort port;
    /// <summary>
    /// Raised by btnStart_Click; until then the recovery loop keeps resetting its progress to zero.
    /// </summary>
    bool sendRecovery = false;
    /// <summary>
    /// Raised by Close so the worker leaves its open-retry and recovery loops.
    /// </summary>
    bool exitRecovery = false;
    /// <summary>
    /// True while the worker runs; Close spins on it before touching the port.
    /// </summary>
    bool running = false;
    public MainFrame() {
      InitializeComponent();
      Resources.MergedDictionaries.Add(DeviceRecoveryInterface.dict);
      lblAction.Visibility = Visibility.Collapsed;
      lblActionLabel.Visibility = Visibility.Collapsed;
      prgAction.Visibility = Visibility.Collapsed;
      lblError.Visibility = Visibility.Collapsed;
      lblErrorLabel.Visibility = Visibility.Collapsed;
      // Start stays disabled until the worker has opened the port.
      btnStart.IsEnabled = false;
      Loaded += OnLoaded;
    }

    void OnLoaded(object sender, RoutedEventArgs e) {
      // Closing the hosting window runs the same shutdown as the exit buttons.
      Window.GetWindow(this).Closed += OnClosed;
      // The serial work blocks on sleeps and reads, so it runs off the UI thread.
      Thread recoveryThread = new Thread(sendRecoveryThread);
      recoveryThread.Start();
    }

    void OnClosed(object sender, System.EventArgs e) {
      Close();
    }

    void sendRecoveryThread() {
      Thread.CurrentThread.Name = "Recovery:sendRecoveryThread";
      running = true;
      try {
        if(!DeviceRecoveryInterface.launcher.getData().ContainsKey("com_port")) {
          running = false;
          Dispatcher.BeginInvoke(new Action(() => {
            lblError.Visibility = Visibility.Visible;
            lblError.Content = (string)FindResource("ERROR_NO_INTERFACE");
            lblErrorLabel.Visibility = Visibility.Visible;
          }));
          return;
        }
        string portName = DeviceRecoveryInterface.launcher.getData()["com_port"];
        port = new SerialPort(portName);
        // The port is set to 115200 baud, 8N1, with no handshake and DTR and RTS low; the 1000 ms
        // read timeout also bounds the first wait in getDeviceInfo.
        port.BaudRate = 115200;
        port.DataBits = 8;
        port.StopBits = StopBits.One;
        port.Parity = Parity.None;
        port.Handshake = Handshake.None;
        port.DtrEnable = false;
        port.RtsEnable = false;
        port.ReadTimeout = 1000;
        port.WriteTimeout = 50;

        // Up to 20 failed opens with 100 ms pauses, about 2 s, before giving up; exitRecovery is
        // checked only after a failed attempt.
        int count = 20;
        while(!port.IsOpen && count > 0) {
          try {
            port.Open();
          } catch(Exception) {
            Thread.Sleep(100);
            count--;
            if(exitRecovery) {
              running = false;
              return;
            }
          }
        }
        if(!port.IsOpen) {
          Dispatcher.BeginInvoke(new Action(() => {
            btnStart.IsEnabled = false;
            lblError.Visibility = Visibility.Visible;
            lblError.Content = (string)FindResource("ERROR_OPEN_INTERFACE");
            lblErrorLabel.Visibility = Visibility.Visible;
          }));
          running = false;
          return;
        }

        Dispatcher.BeginInvoke(new Action(() => {
          btnStart.IsEnabled = true;
        }));

        //send recovery messages
        int progress = 0;
        // Each pass writes "r", drops any reply and waits 5 ms. Before Start, progress falls back
        // to 0 every pass, so the loop runs until exit; after Start it reaches 100 after 100
        // passes, roughly half a second.
        while(progress < 100 && !exitRecovery) {
          port.Write("r");
          port.DiscardInBuffer();
          Thread.Sleep(5);
          progress++;
          if(!sendRecovery) {
            progress = 0;
          }
          Dispatcher.BeginInvoke(new Action(() => {
            prgAction.Value = progress;
          }));
        }
        if(exitRecovery) {
          running = false;
          return;
        }
        Dispatcher.BeginInvoke(new Action(() => {
          lblAction.Content = (string)FindResource("ACTION_SEARCH");
        }));

        //read device info
        try {
          // The pause and the discard drop leftover replies to the recovery writes before the
          // version query starts.
          Thread.Sleep(100);
          port.DiscardInBuffer();
          SerialConnection serialDevice = new SerialConnection(port, "");
          VersionMessage vMsg = getDeviceInfo(serialDevice);
          if(vMsg != null) {
            PluginDeviceTypeInfo deviceInfo = new PluginDeviceTypeInfo();
            deviceInfo.loadDeviceInfo(Path.Combine(DeviceRecoveryInterface.launcher.getData()["app_dir"], "devices.ini"));
            string deviceName = "";
            // A type missing from devices.ini is shown by its number: device 7 gives the
            // DEVICE_UNKNOWN text with 7 in place of #ID#.
            PluginDeviceType type = deviceInfo.getDeviceTypeInfo(vMsg.device);
            if(type != null) {
              deviceName = type.Name;
            } else {
              deviceName = FindResource("DEVICE_UNKNOWN").ToString();
              deviceName = deviceName.Replace("#ID#", vMsg.device.ToString());
            }

            Dispatcher.BeginInvoke(new Action(() => {
              string text = FindResource("ACTION_FOUND").ToString();
              text = text.Replace("#DEVICE#", deviceName);
              lblAction.Content = text;

            }));
          } else {
            Dispatcher.BeginInvoke(new Action(() => {
              lblError.Visibility = Visibility.Visible;
              lblError.Content = (string)FindResource("ERROR_NOTHING_FOUND");
              lblErrorLabel.Visibility = Visibility.Visible;
            }));
          }

        } catch(TimeoutException) {
          Dispatcher.BeginInvoke(new Action(() => {
            lblError.Visibility = Visibility.Visible;
            lblError.Content = (string)FindResource("ERROR_NOTHING_FOUND");
            lblErrorLabel.Visibility = Visibility.Visible;
          }));
        }
      } catch(Exception) {
        // Any other failure ends here, including a version payload that is not 32 bytes, which
        // makes the VersionMessage constructor throw.
        Dispatcher.BeginInvoke(new Action(() => {
          lblError.Visibility = Visibility.Visible;
          lblError.Content = (string)FindResource("ERROR_UNKNOWN");
          lblErrorLabel.Visibility = Visibility.Visible;
        }));
      }
      // Reached after a search or a caught error; the open-failure and exit returns skip it, so
      // Close releases the port in those cases.
      try {
        if(port != null) {
          port.Close();
          port = null;
        }
      } catch(Exception) { }

      running = false;
    }

    /// <summary>
    /// Sends "v" and collects up to 100 bytes. The first read uses the connection's existing
    /// timeout and later reads use 50 ms, and the loop ends on the first exception. At least two
    /// bytes must arrive before the real query is sent. If the bytes start with "v", the line
    /// echoes writes, so the connection is switched to single-wire mode. Returns null when too
    /// little arrives, when the query throws, or when the reply carries another message id.
    /// </summary>
    VersionMessage getDeviceInfo(SerialConnection comm) {
      VersionMessage result = null;
      List<byte> buf = new List<byte>();
      try {
        comm.writeBytes(Encoding.ASCII.GetBytes("v"));
        while(buf.Count < 100) {
          byte b = comm.readByte();
          buf.Add(b);
          comm.ReadTimeout = 50;
        }
      } catch {

      }

      if(buf.Count > 1) {
        if(Encoding.ASCII.GetString(buf.ToArray()).StartsWith("v")) {
          //Echo
          comm.setSingleWire(true);
        }
        comm.ReadTimeout = comm.getBaseReadTimeOut() + 200;
        Message msg = null;
        try {
          msg = comm.sendMessageAndReceive(VersionMessage.GETVERSION, null, false);
        } catch { }

        if(msg != null && msg.data != null && msg.messageID == VersionMessage.GETVERSION) {
          result = new VersionMessage(msg.data);
        }
      }
      return result;
    }

    void btnStart_Click(object sender, RoutedEventArgs e) {
      lblAction.Visibility = Visibility.Visible;
      lblActionLabel.Visibility = Visibility.Visible;
      prgAction.Visibility = Visibility.Visible;
      btnStart.IsEnabled = false;
      sendRecovery = true;
    }

    void btnExit_Click(object sender, RoutedEventArgs e) {
      Close();
    }

    void OnCloseMouseUp(object sender, MouseButtonEventArgs e) {
      Close();
    }

    /// <summary>
    /// Blocks the calling thread until the worker has returned. It then closes the port and, on the
    /// dispatcher, removes the control from its Grid and fires the finish event.
    /// </summary>
    public void Close() {
      sendRecovery = false;
      exitRecovery = true;
      while(running) {
        Thread.Sleep(1);
      }
      try {
        if(port != null) {
          port.Close();
          port = null;
        }
      } catch(Exception) { }
      Dispatcher.BeginInvoke(new Action(() => {
        if(Parent is Grid) {
          ((Grid)Parent).Children.Remove(this);
        }
        DeviceRecoveryInterface.fireFinishEvent();
      }));
    }
  }
}

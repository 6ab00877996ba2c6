using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using STHControls.component;

namespace DeviceManager.settings
{
    /// <summary>
    /// The program's settings. The caller sets the properties, shows the window and reads them all back:
    /// they take the shown values only with OK, so Cancel gives back what the window was given.
    /// </summary>
    public partial class SettingsWindow : ExtendedWindow
    {
        private static readonly int[] SCALINGS = { 75, 100, 125, 150, 175, 200 };

        public SettingsWindow(ResourceDictionary dict, double scale)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(dict);
            this.windowGrid.LayoutTransform = new ScaleTransform(scale, scale);
            Loaded += OnLoaded;
        }

        /// <summary>"deutsch" or "english"</summary>
        public new string Language { get; set; }
        /// <summary>0 off, 1 daily, 2 weekly, 3 monthly</summary>
        public int Update { get; set; }
        /// <summary>Percent</summary>
        public int Scaling { get; set; }
        public bool Fullscreen { get; set; }
        public bool LockWindow { get; set; }
        public bool SoftKeyboard { get; set; }
        public bool AutoOpenExpert { get; set; }
        public bool RemoteShareDevice { get; set; }
        public bool RemoteShareDeviceManager { get; set; }
        /// <summary>"AUTO" or a port name</summary>
        public string COMPort { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            cbLanguage.SelectedIndex = (Language == "deutsch") ? 0 : 1;
            cbUpdate.SelectedIndex = Update;
            cbScaling.ItemsSource = SCALINGS.Union(new[] { Scaling }).OrderBy(s => s).ToList();
            cbScaling.SelectedItem = Scaling;
            cbCOMPort.ItemsSource = new[] { "AUTO", COMPort }.Union(SerialPort.GetPortNames()).ToList();
            cbCOMPort.SelectedItem = COMPort;
            chkFullscreen.IsChecked = Fullscreen;
            chkLockWindow.IsChecked = LockWindow;
            chkSoftKeyboard.IsChecked = SoftKeyboard;
            chkAutoOpenExpert.IsChecked = AutoOpenExpert;
            chkRemoteShareDevice.IsChecked = RemoteShareDevice;
            chkRemoteShareDeviceManager.IsChecked = RemoteShareDeviceManager;
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            Language = (string)((ComboBoxItem)cbLanguage.SelectedItem).Tag;
            Update = System.Math.Max(cbUpdate.SelectedIndex, 0);
            Scaling = (int)cbScaling.SelectedItem;
            COMPort = (string)cbCOMPort.SelectedItem;
            Fullscreen = chkFullscreen.IsChecked == true;
            LockWindow = chkLockWindow.IsChecked == true;
            SoftKeyboard = chkSoftKeyboard.IsChecked == true;
            AutoOpenExpert = chkAutoOpenExpert.IsChecked == true;
            RemoteShareDevice = chkRemoteShareDevice.IsChecked == true;
            RemoteShareDeviceManager = chkRemoteShareDeviceManager.IsChecked == true;
            DialogResult = true;
        }
    }
}

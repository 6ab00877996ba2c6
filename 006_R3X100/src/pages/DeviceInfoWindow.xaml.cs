using System.Windows;
using STHControls.component;

namespace R3X_1_0_0.pages
{
    /// <summary>The device's versions (device, hardware, bootloader, serial number, software, options), read only.</summary>
    public partial class DeviceInfoWindow : ExtendedWindow
    {
        public DeviceInfoWindow()
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(DeviceInterface.LanguageDict);
            if (DeviceInterface.Device.versionInfo != null)
                versionInfo.VersionInfo = DeviceInterface.Device.versionInfo;
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

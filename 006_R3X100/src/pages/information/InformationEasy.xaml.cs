using System;
using System.Windows.Controls;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;

namespace R3X_1_0_0.pages.information
{
    /// <summary>
    /// The start page: the device's versions and its live status (mode, receiver and flight voltage, attitude).
    /// </summary>
    public partial class InformationEasy : UserControl
    {
        public InformationEasy(R3XFrame frame)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(DeviceInterface.LanguageDict);

            Loaded += (sender, e) =>
            {
                DeviceInterface.Device.VersionInfoAvailable += OnDeviceData;
                DeviceInterface.Device.StatusDataAvailable += OnDeviceData;
                show();
            };
            Unloaded += (sender, e) =>
            {
                if (DeviceInterface.Device == null)
                    return;
                DeviceInterface.Device.VersionInfoAvailable -= OnDeviceData;
                DeviceInterface.Device.StatusDataAvailable -= OnDeviceData;
            };
        }

        private void OnDeviceData(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)show);
        }

        private void show()
        {
            VersionMessage version = DeviceInterface.Device?.versionInfo;
            if (version != null)
            {
                device.Text = VersionHelper.getDeviceNameString(version);
                serial.Text = VersionHelper.getDeviceSerialStringDisplay(version);
                hardware.Text = VersionHelper.getHardwareVersionString(version);
                software.Text = VersionHelper.getSoftwareVersionString(version) + " (" + VersionHelper.getSoftwareDateString(version) + ")";
            }

            EasyStatusMessage status = DeviceInterface.Device?.statusData;
            if (status != null)
            {
                string modePage = status.mode == 1 ? "PAGE_MODE1" : status.mode == 2 ? "PAGE_MODE2" : status.mode == 110 ? "PAGE_RESCUE" : null;
                mode.Text = modePage == null ? status.mode.ToString() : (string)FindResource(modePage);
                voltageBec.Value = status.voltage_bec / 1000.0;
                voltageFlight.Value = status.voltage_flight / 1000.0;
                attitude.setAttitude(status.orientation_roll, status.orientation_pitch);
                aircraft.setAttitude(status.orientation_roll, status.orientation_pitch, 0);
            }
        }
    }
}

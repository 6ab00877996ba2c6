/*
 * Tells the user a connected device is not supported and shows its name with hardware, bootloader
 * and software versions formatted from the VersionMessage. The online-update button starts the
 * external updater with -startupdate. If anything in that start throws, an error dialog appears
 * and the windows stay open. Otherwise this window closes and the main window's close is posted to
 * the dispatcher. OK, Return and Escape only close this window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DeviceManager.gui.content;
using DeviceManager.communication;
using DeviceManager.util;
using STHControls.util;
using UITool = DeviceManager.util.UITool;
using STHLogging;
using Plugin.device;
using System.Windows.Controls;
using OnlineUpdate;
using STHControls.component;

namespace DeviceManager.gui
{
    /// <summary>
    /// Interaktionslogik für UnsupportedDeviceWindow.xaml
    /// </summary>
    public partial class UnsupportedDeviceWindow : ExtendedWindow
    {

        #region MEMBERS

        // owner

        private DeviceContentControl contentControl;

        #endregion


        #region CTOR

        public UnsupportedDeviceWindow(ResourceDictionary dict, double scale, PluginDeviceType device, VersionMessage deviceInfo, DeviceContentControl contentControl)
            : base()
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(dict);
            this.contentControl = contentControl;

            this.Tag = scale;    

            // A null or empty name falls back to a resource text with #ID# replaced by the numeric
            // device ID.
            if ((device.Name != null)&&(device.Name!=""))
            {
                this.deviceName.Content = device.Name;
            }
            else
            {
                string objectName = this.FindResource("DEVICE_UNSUPPORTED_NAME_UNKNOWN").ToString();
                objectName = objectName.Replace("#ID#", device.ID.ToString());
                this.deviceName.Content = objectName;
            }
            // Hardware and bootloader appear as major.minor; software appears as its version plus
            // build time.
            this.hardware.Content = getHardwareVersionString(deviceInfo);
            this.bootloader.Content = getBootloaderVersionString(deviceInfo);
            this.software.Content = getSoftwareVersionString(deviceInfo) + ",   " + getSoftwareDateString(deviceInfo);


            KeyDown += OnKeyDown;

        }

        #endregion


        #region HELPERS

        private static string getDeviceSerialStringDisplay(VersionMessage version)
        {
            // Produces eight hex digits, spaced from the right so earlier inserts do not shift
            // later ones: 0x1A2B3C4D gives 1A 2B 3C 4D.
            return version.serialnumber.ToString("X08").Insert(6, " ").Insert(4, " ").Insert(2, " ");
        }

        /// <summary>
        /// Major 2 and minor 1 give 2.1; the bootloader helper below formats its fields the same
        /// way.
        /// </summary>
        private static string getHardwareVersionString(VersionMessage version)
        {
            // retrieve hardware version
            return version.hardware_major.ToString() + "." + version.hardware_minor.ToString();
        }

        private static string getBootloaderVersionString(VersionMessage version)
        {
            // retrieve bootloader version
            return version.bootloader_major.ToString() + "." + version.bootloader_minor.ToString();
        }


        private static string getSoftwareVersionString(VersionMessage version)
        {
            // retrieve software version
            string retString = "";
            // All three fields at 65535 give empty. Patch 65535 alone gives Testing 1.2 for 1, 2.
            // Otherwise 1, 2, 3 give 1.2.3.
            if ((version.major == 65535) && (version.minor == 65535) && (version.patch == 65535))
            {
                retString = "empty";
            }
            else if (version.patch == 65535)
            {
                retString = "Testing " + version.major.ToString() + "." + version.minor.ToString();
            }
            else
            {
                retString = version.major.ToString() + "." + version.minor.ToString() + "." + version.patch.ToString();
            }
            return retString;
        }

        /// <summary>
        /// Returns - only when year is 65535 and the other four fields are 255; otherwise it
        /// returns a zero-padded day.month.year, hour:minute string.
        /// </summary>
        private static string getSoftwareDateString(VersionMessage version)
        {
            // retrieve software date
            if ((version.timestamp_year == 65535) && (version.timestamp_month == 255) && (version.timestamp_minute == 255) && (version.timestamp_hour == 255) && (version.timestamp_day == 255))
            {
                return "-";
            }
            else
            {
                return version.timestamp_day.ToString("D2") + "." + version.timestamp_month.ToString("D2") + "." + version.timestamp_year.ToString("D4") + ", " + version.timestamp_hour.ToString("D2") + ":" + version.timestamp_minute.ToString("D2");
            }
        }



        #endregion

        #region EVENT HANDLING

        private void OnOnlineUpdateClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string instanceParam = "";
                // The instance argument is added only for a non-empty name: instance B turns the
                // updater argument into -startupdate -instance=B.
                if (ApplicationData.InstanceName != "")
                {
                    instanceParam = " -instance=" + ApplicationData.InstanceName;
                }
                // Reading app_dir and locale from the control's data happens inside the try, so a
                // failure there is reported like a failure to start the updater.
                OnlineUpdate.UpdateManager manager = new OnlineUpdate.UpdateManager(contentControl.getData()["app_dir"], contentControl.getData()["locale"]);
                manager.startUpdater("-startupdate"+instanceParam);
            }
            catch (Exception ex)
            {
                // the updater did not start: say so and keep the Device Manager open
                new STHControls.dialog.MessageWindow { IconType = STHControls.dialog.MessageWindow.Icon.ERROR, Owner = this, Text = ex.Message, Title = this.contentControl.getMainWindow().Title }.ShowDialog();
                // Returning leaves the window open so the user can retry or cancel.
                return;
            }
            this.Close();
            // Posted rather than called directly, so the main window closes after this handler and
            // this window's close have finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.contentControl.getMainWindow().Close();
            }));
        }


        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void OnActivated(object sender, EventArgs e)
        {
            // Scaling runs once; Tag is cleared even if the cast or layout fails.
            if (this.Tag != null)
            {
                try
                {
                    double scale = (double)this.Tag;
                    // set scale factor
                    ScaleTransform scaler = new ScaleTransform(scale, scale, 0, 0);
                    // Content scales from its top-left corner, and the window grows by the same
                    // factor: an ActualWidth of 400 at scale 1.5 becomes 600.
                    this.windowGrid.RenderTransform = scaler;
                    // set new window dimensions
                    this.Width = this.ActualWidth * scale;
                    this.Height = this.ActualHeight * scale;
                    this.UpdateLayout();
                }
                catch (Exception)
                {
                }
                this.Tag = null;
            }
            // set position
            Point scaleDisplay = UITool.getDisplayScaling(this.Owner);
            // calc centerpoint
            Point center = this.Owner.PointToScreen(new Point(0, 0));
            // set position
            this.Left = center.X / scaleDisplay.X + this.Owner.ActualWidth / 2 - this.ActualWidth / 2;
            // Centred horizontally over the owner; the top sits 150 units below the owner's top
            // once its screen origin is divided by the display scaling.
            this.Top = center.Y / scaleDisplay.Y + 150;
        }


        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Both keys close the window without starting the updater.
            if ((e.Key == Key.Return) || (e.Key == Key.Escape))
            {
                this.Close();
            }
        }


        #endregion

    }
}

/*
 * Lists the firmware versions found under the app's r3x folder and lets the user pick one to
 * flash. On load it reads the bootloader version, fills the device labels, starts a 50 ms poll of
 * the device mode, and adds a FirmwareItem for each encrypted and each unencrypted firmware file
 * found in a version folder, sorted newest first. Clicking an item, after an optional
 * confirmation, or choosing the reset menu entry stops the poll and closes this page while keeping
 * the connection open. It then shows a FirmwareUpdate page for that version. The version string
 * passed on, including a leading '*' for unencrypted files, is what FirmwareUpdate parses.
 */
using R3X_Dispatcher.communication;
using R3X_Dispatcher.communication.messages;
using R3X_Dispatcher.util;
using Plugin.communication;
using STHControls.dialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace R3X_Dispatcher.pages
{
    ///<summary>
    ///Interaction logic for FirmwareUpdateSelection.xaml
    ///</summary>
    public partial class FirmwareUpdateSelection : UserControl
    {
        /// <summary>
        /// Set to null once stopped, so later Stop calls and the start in OnLoaded are skipped.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer statusTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Stays null when the version request gets no matching reply, yet it is still passed to
        /// VersionHelper when building the firmware list.
        /// </summary>
        private BootloaderVersionMessage deviceVersion;
        public FirmwareUpdateSelection()
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(DeviceDispatcher.LanguageDict);
            // These three menu keys are removed in Close and must match the strings used there and
            // in OnMainMenuSelection.
            DeviceDispatcher.DeviceManager.addMainMenuItem("sdcard_edit", (string)this.FindResource("MENU_SDCARD_EDIT"));
            DeviceDispatcher.DeviceManager.addMainMenuItem("device_restart", (string)this.FindResource("MENU_RESTART_DEVICE"));
            DeviceDispatcher.DeviceManager.addMainMenuItem("device_reset_config", (string)this.FindResource("MENU_RESET_DEFAULT"));
            DeviceDispatcher.DeviceManager.MainMenuSelection += OnMainMenuSelection;
            R3XDevice.getInstance().ConnectionStateChanged += OnConnectionStateChange;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so the list and the timer are built only once, even if Loaded fires
            // again.
            Loaded -= OnLoaded;
            Message message = R3XDevice.getInstance().sendMessageAndReceive(BootloaderVersionMessage.GETVERSION, null);
            if (message != null && message.messageID == BootloaderVersionMessage.GETVERSION)
            {
                deviceVersion = new BootloaderVersionMessage(message.data);

                // Update device settings
                device.Content = VersionHelper.getDeviceNameString(deviceVersion) + " " + VersionHelper.getHardwareVersionString(deviceVersion);

                string version = VersionHelper.getSoftwareVersionString(deviceVersion);
                TextBlock textBlock = new TextBlock();
                // Same layout as the update page: bold version plus the date cut at its first
                // comma, or a lone bold "-" when no version is known.
                if(version != "-")
                {
                    textBlock.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(version + ",  ")));
                    string date = VersionHelper.getSoftwareDateString(deviceVersion);
                    if (date.IndexOf(',') > 0)
                        date = date.Substring(0, date.IndexOf(','));
                    textBlock.Inlines.Add(new System.Windows.Documents.Run(date));
                }
                else
                {
                    textBlock.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(version)));
                }
                software.Content = textBlock;
                serial.Content = VersionHelper.getDeviceSerialString(deviceVersion);
            }

            
            

            // Start status Timer
            if (statusTimer != null)
            {
                statusTimer.Tick += statusUpdateTimer;
                // 50 ms interval, built from ticks. Each tick sends GETDEVICEMODE and discards the
                // reply.
                statusTimer.Interval = new TimeSpan(TimeSpan.TicksPerMillisecond * 50);
                statusTimer.Start();
            }

            // Load firmware directories
            if (Directory.Exists(Path.Combine(DeviceDispatcher.DeviceManager.getData()["app_dir"], "r3x")))
            {
                // Full folder paths; the last path segment is the version name shown on each item.
                List<String> directories = new List<string>(Directory.EnumerateDirectories(Path.Combine(DeviceDispatcher.DeviceManager.getData()["app_dir"], "r3x")));
                // VersionSort puts the highest version first, so the item auto-selected below is
                // the newest one.
                directories.Sort(new VersionSort());

                string fileString = VersionHelper.getDeviceFirmwareFileString(deviceVersion);
                string uncryptedFileString = VersionHelper.getDeviceFirmwareUncryptedFileString(deviceVersion);

                foreach (string directory in directories)
                {
                    // Add crypted firmware if found 
                    if (File.Exists(directory + "\\firmware.info") && File.Exists(directory + "\\" + fileString))
                    {
                        FirmwareInfoFile infoFile = new FirmwareInfoFile(directory + "\\" + "firmware.info");
                        FirmwareItem item = new FirmwareItem();
                        item.HorizontalAlignment = HorizontalAlignment.Stretch;
                        item.Version = directory.Substring(directory.LastIndexOf("\\") + 1);
                        item.Date = infoFile.get("date", "---");
                        // The changelog is read from the info file under the current locale key,
                        // falling back to the UPDATE_NO_INFO text.
                        item.Changelog = infoFile.get(DeviceDispatcher.DeviceManager.getData()["locale"], (string)FindResource("UPDATE_NO_INFO"));
                        item.SelectionChanged += OnFirmwareItemSelection;
                        item.Clicked += OnFirmwareUpdateClicked;
                        firmwareList.Children.Add(item);
                    }
                    // Add un-crypted firmware if found, with a preceding star in version name
                    if (File.Exists(directory + "\\firmware.info") && File.Exists(directory + "\\" + uncryptedFileString))
                    {
                        FirmwareInfoFile infoFile = new FirmwareInfoFile(directory + "\\" + "firmware.info");
                        FirmwareItem item = new FirmwareItem();
                        item.HorizontalAlignment = HorizontalAlignment.Stretch;
                        // The '*' prefix tells FirmwareUpdate to load the unencrypted file and is
                        // stripped there before the version is used.
                        item.Version = "*" + directory.Substring(directory.LastIndexOf("\\") + 1);
                        item.Date = infoFile.get("date", "---");
                        item.Changelog = infoFile.get(DeviceDispatcher.DeviceManager.getData()["locale"], (string)FindResource("UPDATE_NO_INFO"));
                        item.SelectionChanged += OnFirmwareItemSelection;
                        item.Clicked += OnFirmwareUpdateClicked;
                        firmwareList.Children.Add(item);
                    }
                }

                // automatic select the firmware on top of list
                if(firmwareList.Children.Count > 0 && firmwareList.Children[0] is FirmwareItem)
                {
                    ((FirmwareItem)firmwareList.Children[0]).Selected = true;
                } 
            }

        }

        /// <summary>
        /// Runs on the UI thread because a DispatcherTimer fires there, so each poll blocks the UI
        /// until sendMessageAndReceive returns.
        /// </summary>
        private void statusUpdateTimer(object sender, EventArgs e)
        {
            R3XDevice.getInstance().sendMessageAndReceive(BootloaderDeviceModeMessage.GETDEVICEMODE, null);
        }

        private void OnConnectionStateChange(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// sender is the FirmwareItem whose Clicked event fired; its Version may carry the '*'
        /// prefix.
        /// </summary>
        private void OnFirmwareUpdateClicked(object sender, EventArgs e)
        {
            string firmwareVersion = ((FirmwareItem)sender).Version;
            // Check user settings for "don't show this message again"
            bool dontShowMessageAgain = DeviceDispatcher.DeviceManager.getData().ContainsKey("disable_ack_firmwareupdate") && DeviceDispatcher.DeviceManager.getData()["disable_ack_firmwareupdate"] == "true";
            bool ack = false;
            if(!dontShowMessageAgain)
            {
                QuestionWindow window = new QuestionWindow();
                
                Point point = TranslatePoint(new Point(0, 0), this);
                // Turns the page's top-left corner into screen coordinates so the dialog opens 160
                // px right of and below it.
                Point p = this.PointToScreen(point);
                window.Left = p.X + 160;
                window.Top = p.Y + 160;
                window.Resources.MergedDictionaries.Add(DeviceDispatcher.LanguageDict);
                window.Title = (string)window.FindResource("CONFIRM_UPDATEFIRMWARE_TITLE");
                window.Text = ((string)window.FindResource("CONFIRM_UPDATEFIRMWARE_TEXT")).Replace("$VERSION$", firmwareVersion);
                window.Owner = Window.GetWindow(this);
                if (window.ShowDialog() == true)
                {
                    ack = true;
                }
            }
            // Both paths stop the poll, close this page with closeConnection false so the device
            // stays connected for the flash, and show the update page. Reversing Close and
            // showPage would leave this page's menu items and handlers active alongside the new
            // ones.
            if(ack || dontShowMessageAgain)
            {
                // Close Selection
                if (statusTimer != null)
                {
                    statusTimer.Stop();
                    statusTimer = null;
                }
                // Started Firmware Update
                Close(false);
                FirmwareUpdate firmwareUpdate = new FirmwareUpdate(firmwareVersion);
                DeviceDispatcher.DeviceManager.showPage(firmwareUpdate, "");
            }
        }

        /// <summary>
        /// Makes the list behave like a single choice: the item that raised the event keeps its
        /// state and every other FirmwareItem is cleared.
        /// </summary>
        private void OnFirmwareItemSelection(object sender, EventArgs e)
        {
            // Reset selection state of all firmware widgets, except the sender
            foreach(UIElement child in firmwareList.Children)
            {
                if(child != sender && child is FirmwareItem)
                {
                    ((FirmwareItem)child).Selected = false;
                }
            }
        }

        private void OnMainMenuSelection(object sender, Plugin.PluginMenuEventArgs e)
        {
            if (e.selectedKey == "sdcard_edit")
            {
                // Opens the file system page on top; this page is not closed, so its handlers and
                // poll stay active.
                ServiceFileSystem page = new ServiceFileSystem();
                DeviceDispatcher.DeviceManager.showPage(page, "");
            }
            else if (e.selectedKey.StartsWith("device_"))
            {
                if (e.selectedKey == "device_restart")
                {
                    R3XDevice.getInstance().sendMessage((int)BootloaderMessage.RESTART, null);
                    Close();
                }
                else if (e.selectedKey == "device_reset_config")
                {
                    QuestionWindow window = new QuestionWindow();
                    window.Title = (string)this.FindResource("RESETDEFAULT_TITLE");
                    window.Text = (string)this.FindResource("RESETDEFAULT_TEXT");

                    Point point = TranslatePoint(new Point(0, 0), this);
                    Point p = this.PointToScreen(point);
                    window.Left = p.X + 160;
                    window.Top = p.Y + 160;
                    window.Owner = Window.GetWindow(this);
                    if (window.ShowDialog() == true)
                    {
                        // Close Selection
                        if (statusTimer != null)
                        {
                            statusTimer.Stop();
                            statusTimer = null;
                        }
                        // Started Firmware Update
                        Close(false);
                        FirmwareUpdate firmwareUpdate = new FirmwareUpdate("");
                        DeviceDispatcher.DeviceManager.showPage(firmwareUpdate, "");
                    }
                }
                else
                {
                    MessageToast message = new MessageToast("Diese Funktion ist noch nicht unterstützt", Window.GetWindow(this), MessageToastType.Error);
                    message.Show();
                }
            }
        }

        /// <summary>
        /// closeConnection false is used when handing over to FirmwareUpdate, which needs the open
        /// device connection. All other callers dispose it.
        /// </summary>
        public void Close(bool closeConnection = true)
        {
            R3XDevice.getInstance().ConnectionStateChanged -= OnConnectionStateChange;
            if (DeviceDispatcher.DeviceManager != null)
            {
                DeviceDispatcher.DeviceManager.MainMenuSelection -= OnMainMenuSelection;
                DeviceDispatcher.DeviceManager.removeMainMenuItem("sdcard_edit");
                DeviceDispatcher.DeviceManager.removeMainMenuItem("device_restart");
                DeviceDispatcher.DeviceManager.removeMainMenuItem("device_reset_config");
            }
            if (statusTimer != null)
            {
                statusTimer.Stop();
                statusTimer = null;
            }
            if (Parent is Grid)
            {
                // Removal from the Grid is queued through the Dispatcher, so it runs after the
                // current event handler returns.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    ((Grid)Parent).Children.Remove(this);
                }));
            }
            if (closeConnection)
            {
                R3XDevice.dispose(true);
            }
        }

        /// <summary>
        /// Sorts version folder paths in descending order. Paths with more dot-separated parts come
        /// first; equal counts are compared part by part as integers, highest first.
        /// </summary>
        private class VersionSort : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Compare version
                x = x.Substring(x.LastIndexOf("\\") + 1);
                y = y.Substring(y.LastIndexOf("\\") + 1);

                string[] partsX = x.Split('.');
                string[] partsY = y.Split('.');
                if (partsX.Count() != partsY.Count())
                {
                    // Reversed comparison: x with 3 parts against y with 2 gives 2.CompareTo(3) =
                    // -1, so x sorts first.
                    return partsY.Count().CompareTo(partsX.Count());
                }
                else if (partsX.Count() == 0)
                {
                    return y.CompareTo(x);
                }
                for (int i = 0; i < partsX.Count(); i++)
                {
                    // A part that is not a number parses to 0. For "1.10" against "1.9", the
                    // second parts give 9.CompareTo(10) = -1, so "1.10" sorts before "1.9".
                    int.TryParse(partsY[i], out int numberY);
                    int.TryParse(partsX[i], out int numberX);
                    int c = numberY.CompareTo(numberX);
                    if (c != 0)
                    {
                        return c;
                    }
                }
                return 0;
            }
        }
    }
}

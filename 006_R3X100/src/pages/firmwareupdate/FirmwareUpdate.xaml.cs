/*
 * Firmware update page that lists the firmware versions available for the connected device and
 * starts an update for the one the user clicks. On load it scans version folders, builds one
 * FirmwareItem per usable folder, selects the first, and deselects all others whenever an item is
 * selected. An update is refused while the device configuration has unsaved changes. Otherwise,
 * after optional confirmation, the current configuration is saved to a file, the target version
 * and a reconnect flag are stored in the device manager data, and the device is sent into its
 * bootloader and closed.
 */
using Plugin;
using STHControls.component.helper;
using STHControls.dialog;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using FirmwareItem = R3X_Dispatcher.pages.FirmwareItem;

namespace R3X_1_0_0.pages.firmwareupdate
{
    /// <summary>
    /// Interaction logic for FirmwareUpdate.xaml
    /// </summary>
    public partial class FirmwareUpdate : UserControl, IComponentConnector
    {
        public FirmwareUpdate()
        {
            InitializeComponent();

            // Merging the language dictionary lets the FindResource text lookups below resolve.
            Resources.MergedDictionaries.Add(DeviceInterface.LanguageDict);

            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            List<string> folders = new List<string>(Directory.EnumerateDirectories(Path.Combine(DeviceInterface.DeviceManager.getData()["app_dir"], "r3x")));
            // Folders are ordered by DirectorySort, so the list order and the initially selected
            // first item follow that sort.
            folders.Sort(new VersionHelper.DirectorySort());

            string firmwareFile = VersionHelper.getDeviceFirmwareFileString(DeviceInterface.Device.versionInfo);

            firmwareList.Children.Clear();
            foreach (string folder in folders)
            {
                // A folder is listed only if it has a firmware.info and the firmware file named
                // from the device's version info, so versions without a build for this device are
                // skipped.
                if (File.Exists(folder + "\\firmware.info") && File.Exists(folder + "\\" + firmwareFile))
                {
                    FirmwareInfoFile fwInfo = new FirmwareInfoFile(folder + "\\firmware.info");

                    FirmwareItem item = new FirmwareItem();
                    // The version is the last path segment, e.g. a folder ending in \1.2.0 gives
                    // 1.2.0.
                    item.Version = folder.Substring(folder.LastIndexOf("\\") + 1);
                    item.Date = fwInfo.get("date", "---");
                    // The changelog is read under the current locale key, falling back to the
                    // UPDATE_NO_INFO text.
                    item.Changelog = fwInfo.get(DeviceInterface.DeviceManager.getData()["locale"], (string)FindResource("UPDATE_NO_INFO"));
                    item.SelectionChanged += OnFirmwareItemSelection;
                    item.Clicked += OnFirmwareUpdateClicked;
                    firmwareList.Children.Add(item);
                }
            }

            if (firmwareList.Children.Count > 0)
                ((FirmwareItem)firmwareList.Children[0]).Selected = true;

            rootExpander.IsExpanded = true;
        }

        void OnFirmwareUpdateClicked(object sender, EventArgs e)
        {
            string version = ((FirmwareItem)sender).Version;

            if (DeviceInterface.Device.isSystemConfigChanged())
            {
                new MessageWindow()
                {
                    IconType = MessageWindow.Icon.WARNING,
                    Title = (string)FindResource("UPDATE_CONFIRM_UNSAVED_TITLE"),
                    Text = (string)FindResource("UPDATE_CONFIRM_UNSAVED_TEXT"),
                    Owner = Window.GetWindow(this)
                }.ShowDialog();
                return;
            }

            // The key is checked first so a missing setting leaves confirmation on; only the exact
            // string true disables it.
            bool ack_disabled = DeviceInterface.DeviceManager.getData().ContainsKey("disable_ack_firmwareupdate") && DeviceInterface.DeviceManager.getData()["disable_ack_firmwareupdate"] == "true";
            bool result = false;
            if (!ack_disabled)
            {
                QuestionWindow dialog = new QuestionWindow();
                // The dialog is placed 160 pixels right of and below the window's top-left corner,
                // in screen coordinates.
                var position = Window.GetWindow(this).PointToScreen(new Point(0d, 0d));
                dialog.Left = position.X + 160;
                dialog.Top = position.Y + 160;
                dialog.Title = (string)FindResource("UPDATE_CONFIRM_TITLE");
                dialog.Text = ((string)FindResource("UPDATE_CONFIRM_TEXT")).Replace("$VERSION$", version);
                dialog.Owner = Window.GetWindow(this);
                // A dialog closed without a result counts as a no.
                result = dialog.ShowDialog() ?? false;
            }

            if (result || ack_disabled)
            {
                // save current configuration to file
                VersionMessage versionInfo = DeviceInterface.Device.versionInfo;
                Configuration current_config = DeviceInterface.Device.config;

                // The configuration is saved only when both version info and config are present;
                // the update proceeds either way.
                if (versionInfo != null && current_config != null)
                {
                    string filename = FindResource("UPDATE_AUTOFILENAME").ToString();
                    // The autosave name template gets the running software version for $FROM$ and
                    // the chosen version for $TO$.
                    filename = filename.Replace("$FROM$", VersionHelper.getSoftwareVersionString(versionInfo));
                    filename = filename.Replace("$TO$", version);
                    DeviceInterface.Device.saveSystemConfigToFile(ConfigurationDatabase.getDeviceDatabaseFilename(filename, true) + ".r3econf", DeviceInterface.Regkey.GetValue("Username", "").ToString(), "");
                }

                // Both values are stored before the bootloader command and close.
                DeviceInterface.DeviceManager.setData("r3x_firmwareupdate", version);
                DeviceInterface.DeviceManager.setData("reconnect", "true");
                DeviceInterface.Device.sendMessage(DeviceModeMessage.START_BOOTLOADER, null);
                DeviceInterface.Device.close();
            }
        }

        void OnFirmwareItemSelection(object sender, EventArgs e)
        {
            foreach (UIElement elem in firmwareList.Children)
                if (elem != sender)
                    ((FirmwareItem)elem).Selected = false;
        }

        private void btnSwitchFirmwareType_Click(object sender, RoutedEventArgs e)
        {
            // Unlike an update, this stores no target version and closes the whole window instead
            // of only the device.
            DeviceInterface.Device.sendMessage(DeviceModeMessage.START_BOOTLOADER, null);

            DeviceInterface.Window.Close();
        }
    }
}

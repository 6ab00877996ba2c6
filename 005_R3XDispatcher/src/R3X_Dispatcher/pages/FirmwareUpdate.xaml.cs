/*
 * Runs a firmware flash on the connected R3X device and shows its progress. On load it asks the
 * bootloader for its version and fills the device, software and serial labels. It then starts a
 * worker thread that picks the firmware file from the app's r3x folder and passes it to
 * FirmwareUpdater.updateFromFile, with this page as the progress callback. The callbacks and the
 * final result are sent back to the UI thread through the Dispatcher. Every exit path ends in
 * Close, which unhooks the menu and connection events, clears the taskbar progress, removes the
 * page from its Grid and disposes the device connection.
 */
using R3X_Dispatcher.communication;
using R3X_Dispatcher.communication.messages;
using R3X_Dispatcher.util;
using Plugin.communication;
using STHControls.dialog;
using STHControls.util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace R3X_Dispatcher.pages
{
    ///<summary>
    ///Interaction logic for FirmwareUpdate.xaml
    ///</summary>
    public partial class FirmwareUpdate : UserControl, FirmwareUpdater.FirmwareUpdateProgress
    {
        private System.Windows.Threading.DispatcherTimer statusTimer = new System.Windows.Threading.DispatcherTimer();


        private string directory;
        private string targetVersion;
        private bool uncrypted;
        public FirmwareUpdate(string targetVersion)
        {
            // Firmware folders live under app_dir\r3x; a version subfolder is added to this path
            // when the worker builds the file path.
            directory = System.IO.Path.Combine(DeviceDispatcher.DeviceManager.getData()["app_dir"], "r3x");
            this.targetVersion = targetVersion;
            // A leading '*' marks an unencrypted firmware entry from the selection list, so "*1.2"
            // sets uncrypted and leaves targetVersion as "1.2" for the label and the folder name.
            // An empty targetVersion means the reset-to-default case, where the file sits directly
            // in the r3x folder.
            uncrypted = targetVersion.StartsWith("*");
            if (uncrypted)
            {
                this.targetVersion = targetVersion.Substring(1);
            }
            
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(DeviceDispatcher.LanguageDict);
            // The restart entry added here is removed again in Close, so the keys must stay in
            // step.
            DeviceDispatcher.DeviceManager.addMainMenuItem("device_restart", (string)this.FindResource("MENU_RESTART_DEVICE"));
            DeviceDispatcher.DeviceManager.MainMenuSelection += OnMainMenuSelection;
            R3XDevice.getInstance().ConnectionStateChanged += OnConnectionStateChange;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so a second Loaded event, for example after the page is re-parented,
            // cannot start a second flash.
            Loaded -= OnLoaded;
            // Synchronous request. If there is no reply, or the reply carries another message ID,
            // nothing below runs: the labels stay empty and no update starts.
            Message message = R3XDevice.getInstance().sendMessageAndReceive(BootloaderVersionMessage.GETVERSION, null);
            if (message != null && message.messageID == BootloaderVersionMessage.GETVERSION)
            {
                BootloaderVersionMessage deviceVersion = new BootloaderVersionMessage(message.data);
                

                // Update device settings
                device.Content = VersionHelper.getDeviceNameString(deviceVersion) + " " + VersionHelper.getHardwareVersionString(deviceVersion);

                string version = VersionHelper.getSoftwareVersionString(deviceVersion);
                TextBlock textBlock = new TextBlock();
                // A version of "-" shows alone in bold. Otherwise the version is bold, followed by
                // the date cut at its first comma, so "A, B" shows as "A". A comma at index 0
                // leaves the date unchanged.
                if (version != "-")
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

                // With an empty target the "update to" text names the reset option instead of a
                // version number.
                if (targetVersion != "")
                {
                    newSoftware.Content = ((string)FindResource("FIRMWAREUPDATE_UPDATE_TO")).Replace("$VERSION$", targetVersion);
                }
                else
                {
                    newSoftware.Content = ((string)FindResource("FIRMWAREUPDATE_UPDATE_TO")).Replace("$VERSION$", (string)FindResource("FIRMWAREUPDATE_UPDATE_TO_RESET"));
                }

                // Start Firmware Update
                Window window = Window.GetWindow(this);
                // A new TaskbarItemInfo is created so the window's taskbar button can mirror the
                // progress bar; Close sets its state back to None.
                window.TaskbarItemInfo = new TaskbarItemInfo();
                window.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                window.TaskbarItemInfo.ProgressValue = 0;
                // The flash runs off the UI thread so the window keeps redrawing; every UI change
                // from here on goes through Dispatcher.BeginInvoke.
                System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                {
                    DeviceDispatcher.DeviceManager.preventClose((string)FindResource("FIRMWAREUPDATE_RUNNING_NOCLOSE"));
                    // PAGESIZE is a static on FirmwareUpdater and must be set from this device's
                    // version before updateFromFile runs.
                    FirmwareUpdater.PAGESIZE = VersionHelper.getDeviceFirmwarePageSize(deviceVersion);
                    bool success = false;
                    try
                    {
                        string fileString = VersionHelper.getDeviceFirmwareFileString(deviceVersion);
                        if(uncrypted)
                        {
                            // The unencrypted file name replaces the normal one only when the
                            // version came in with the '*' prefix.
                            fileString = VersionHelper.getDeviceFirmwareUncryptedFileString(deviceVersion);
                        }
                        string fullPath;
                        if (targetVersion != "")
                        {
                            fullPath = System.IO.Path.Combine(DeviceDispatcher.DeviceManager.getData()["app_dir"], directory + "\\" + targetVersion + "\\" + fileString);
                        }
                        else
                        {
                            fullPath = System.IO.Path.Combine(DeviceDispatcher.DeviceManager.getData()["app_dir"], directory + "\\" + fileString);
                        }
                        // Any exception from path building or flashing is swallowed, so success
                        // stays false and the failure branch runs.
                        success = FirmwareUpdater.updateFromFile(this, fullPath);
                    }
                    catch (Exception)
                    {
                    }

                    if (DeviceDispatcher.DeviceManager != null)
                    {
                        // Runs whether the flash succeeded or not, lifting the close lock set by
                        // preventClose at the start of the thread.
                        DeviceDispatcher.DeviceManager.allowClose();
                    }

                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (success)
                        {
                            // Stores the flashed device's serial under "r3x_firmwareupdated" in
                            // the manager's shared data.
                            DeviceDispatcher.DeviceManager.setData("r3x_firmwareupdated", VersionHelper.getDeviceSerialString(deviceVersion));
                            MessageToast toast = new MessageToast((string)FindResource("FIRMWAREUPDATE_FINISHED"), Window.GetWindow(this), MessageToastType.Success);
                            toast.Show();
                            System.Threading.Thread.Sleep(1500);
                            Close();
                        }
                        else
                        {
                            // Restart
                            R3XDevice.getInstance().sendMessage((int)BootloaderMessage.RESTART, null);
                            MessageToast toast = new MessageToast((string)FindResource("FIRMWAREUPDATE_FAILED"), Window.GetWindow(this), MessageToastType.Error);
                            toast.Show();
                            System.Threading.Thread.Sleep(1500);   
                            Close();
                        }
                    }));
                    
                });
                thread.Start();
 
            }
        }

        /// <summary>
        /// Any connection state change, in either direction, closes the page.
        /// </summary>
        private void OnConnectionStateChange(object sender, EventArgs e)
        {
            Close();
        }

        private void OnMainMenuSelection(object sender, Plugin.PluginMenuEventArgs e)
        {
            // Only keys starting with "device_" are handled here. "device_restart" restarts the
            // device and closes; any other device_ key shows an error toast.
            if (e.selectedKey.StartsWith("device_"))
            {
                if (e.selectedKey == "device_restart")
                {
                    R3XDevice.getInstance().sendMessage((int)BootloaderMessage.RESTART, null);
                    Close();
                }
                else
                {
                    MessageToast message = new MessageToast("Diese Funktion ist noch nicht unterstützt", Window.GetWindow(this), MessageToastType.Error);
                    message.Show();
                }
            }
        }

        /// <summary>
        /// Can run from a connection change, from the restart menu, or at the end of the flash; the
        /// null checks cover a manager or window that is already gone.
        /// </summary>
        public void Close()
        {
            R3XDevice.getInstance().ConnectionStateChanged -= OnConnectionStateChange;
            if (DeviceDispatcher.DeviceManager != null)
            {
                DeviceDispatcher.DeviceManager.MainMenuSelection -= OnMainMenuSelection;
                DeviceDispatcher.DeviceManager.removeMainMenuItem("device_restart");
            }
            // Close Windows Status Line
            Window window = Window.GetWindow(this);
            if(window != null && window.TaskbarItemInfo != null)
            {
                window.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            }

            if (statusTimer != null)
            {
                statusTimer.Stop();
                statusTimer = null;
            }
            if (Parent is Grid)
            {
                try
                {
                    ((Grid)Parent).Children.Remove(this);
                }
                catch { }
            }
            // Always disposes the device connection, unlike the selection page, which can keep it
            // open.
            R3XDevice.dispose(true);
        }

        /// <summary>
        /// text is a resource key; if FindResource throws, the label becomes empty. "$DATA$" in the
        /// found text is replaced by replacement.
        /// </summary>
        public void setFirmwareUpdateAction(string text, string replacement = "")
        {
            Dispatcher.BeginInvoke((Action)(() => {
                string content = "";
                try
                {
                    content = (string)FindResource(text);
                }
                catch { }
                
                action.Content = content.Replace("$DATA$", replacement);
            }));
        }

        /// <summary>
        /// Called by the updater from its worker thread, so the update is queued on the UI thread.
        /// The taskbar progress is a fraction from 0 to 1, so the value is passed with its range
        /// 0..Maximum and the target range 0..1.
        /// </summary>
        public void setFirmwareUpdateProgress(int progress)
        {
            Dispatcher.BeginInvoke((Action)(() => {
                this.progress.Value = progress;
                Window.GetWindow(this).TaskbarItemInfo.ProgressValue = MathUtil.map(progress, 0, this.progress.Maximum, 0, 1);
            }));
        }

        /// <summary>
        /// Queued on the UI thread like the other callbacks.
        /// </summary>
        public void setFirmwareUpdateProgressMaximum(int progressMax)
        {
            Dispatcher.BeginInvoke((Action)(() => {
                progress.Maximum = progressMax;
            }));
        }
    }
}

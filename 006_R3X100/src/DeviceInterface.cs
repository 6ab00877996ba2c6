/*
 * Accepts a device from the host manager when its name starts with "R3X", opens its connection and
 * rejects it by returning null if it reports bootloader mode or a version other than the Version
 * constants. On acceptance it loads localized strings and XAML dictionaries, preferring files in a
 * version-named folder under the app directory and falling back to embedded resources. It also
 * loads message definitions and copies host settings into static properties shared with the rest
 * of the plugin. The window is built lazily by getWindow, which subscribes to connection changes;
 * on disconnect the static state is cleared and Finished is raised.
 */
using Plugin.communication;
using Plugin.device;
using R3X_1_0_0.communication;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using STHCommunication.messagefactory;
using STHControls.component.data.provider;
using STHControls.util;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace R3X_1_0_0
{

    [Serializable()]
    public class DeviceInterface : IPluginDeviceHandler, IPluginDeviceHandlerResult
    {
        /// <summary>
        /// Raised once per session on disconnect, after which all subscribers are dropped.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Static, so other plugin classes reach the active device; a non-null value means a
        /// session is in progress.
        /// </summary>
        public static R3XDevice Device { get; private set; } = null;
        public static bool DirectControlEnabled { get; set; } = false;
        public static IPluginDeviceManager DeviceManager { get; private set; } = null;
        public static R3XFrame Window { get; private set; } = null;
        public static string UserDataPath { get; private set; } = "";
        public static ResourceDictionary LanguageDict { get; private set; } = null;
        public static ResourceDictionary ToolbarImages { get; private set; } = null;
        /// <summary>
        /// Host "scale" percentage as a factor, e.g. "125" gives 1.25.
        /// </summary>
        public static double Scale { get; private set; } = 1;
        public static bool ExpertAutoopen { get; private set; } = false;
        public static string DebugOutput { get; set; } = "";
        public static int DebugOutputBufferUnderrun { get; set; } = 0;
        public static RegistryKey Regkey { get; private set; } = Registry.CurrentUser.CreateSubKey("SOFTWARE\\VALLATEC-Tech\\Device Manager");


        /// <summary>
        /// Returns this when the device is accepted; returns null for non-R3X names, bootloader
        /// mode, failed exchanges or a version mismatch.
        /// </summary>
        public IPluginDeviceHandlerResult handleDevice(IPluginDeviceManager deviceManager, IPluginDevice device)
        {

            if (device.Name.StartsWith("R3X"))
            {
                // A second R3X device during an active session makes this method throw rather than
                // return null.
                if (Device != null) throw new Exception("R3XDeice already exists!");
                Device = new R3XDevice();
                Device.setDispatcher(deviceManager.getMainWindow().Dispatcher);
                Device.open(device.Connection);
                try
                {
                    

                    // Any exception here, including the bootloader one, discards the device; a
                    // missing or differently typed reply does not.
                    Device.sendMessage(DeviceModeMessage.GETDEVICEMODE, null);
                    Message answer = Device.readMessage(true);
                    if (answer != null && answer.messageID == DeviceModeMessage.GETDEVICEMODE)
                    {
                        DeviceModeMessage bdm = new DeviceModeMessage(answer.data);
                        if (bdm.devicemode == (int)DeviceModeMessage.DEVICEMODE.BOOTLOADER)
                        {
                            throw new Exception("Device is in bootloader mode");
                        }
                    }

                }
                catch
                {
                    Device = null;
                    return null;
                }

                try
                {
                    //try get version
                    VersionMessage vm = new VersionMessage(Device.sendMessageAndReceive(VersionMessage.GETVERSION, null).data);

                    // All three parts must match exactly, e.g. a device reporting 1.0.1 is
                    // rejected by these 1.0.0 constants.
                    if (vm.major != Version.VERSION_INFO_SOFTWARE_MAJOR || vm.minor != Version.VERSION_INFO_SOFTWARE_MINOR || vm.patch != Version.VERSION_INFO_SOFTWARE_PATCH)
                    {
                        throw new Exception("invalid version - no match");
                    }
                }
                catch
                {
                    Device = null;
                    return null;
                }

                // Resolves to app_dir followed by r3x\1.0.0\ for the current constants.
                String firmwarePath = Path.Combine(deviceManager.getData()["app_dir"], "r3x\\" + Version.VERSION_INFO_SOFTWARE_MAJOR.ToString() + "." + Version.VERSION_INFO_SOFTWARE_MINOR.ToString() + "." + Version.VERSION_INFO_SOFTWARE_PATCH.ToString() + "\\");
                String locale = deviceManager.getData()["locale"];
                String stringxmlpath = Path.Combine(firmwarePath, locale + ".xml");
                // Clearing first keeps strings from an earlier session out of the new one.
                if (File.Exists(stringxmlpath))
                {
                    StringResource.clear();
                    StringResource.loadFromString(File.ReadAllText(stringxmlpath));
                }
                else
                {
                    StringResource.clear();
                    StringResource.loadFromResource(locale);
                }

                // ResourceDictionary is a WPF object, so it is created on the main window's UI
                // thread.
                deviceManager.getMainWindow().Dispatcher.Invoke(() =>
                {
                    LanguageDict = new ResourceDictionary();
                    String xamlpath = Path.Combine(firmwarePath, locale + ".xaml");

                    if (File.Exists(xamlpath))
                    {
                        LanguageDict.Source = new Uri(xamlpath);
                    }
                    else
                    {
                        LanguageDict.Source = ResourceUtil.getResourceURI(this, "res\\lang\\" + locale + ".xaml");
                    }
                    ToolbarImages = new ResourceDictionary();
                    ToolbarImages.Source = ResourceUtil.getResourceURI(this, "res\\toolbar.xaml");
                });
                MessageFactory.getInstance().load(ResourceUtil.getStringResource(this, "res/messages.xml"));

                // Only the exact text "true" enables auto-open.
                ExpertAutoopen = deviceManager.getData()["autoopen_expert"] == "true";
                DebugOutput = "";
                DebugOutputBufferUnderrun = 0;
                DeviceManager = deviceManager;
                UserDataPath = Path.Combine(deviceManager.getData()["user_data_dir"], "R3X\\");
                Directory.CreateDirectory(UserDataPath);
                Scale = Convert.ToDouble(deviceManager.getData()["scale"]) / 100.0;
                // Host connect dialog progress: step 1 of 7, with localized text, which needs
                // StringResource loaded above.
                deviceManager.setData("connectwindow_stepcount", "7");
                deviceManager.setData("connectwindow_step", "1");

                deviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_GETVERSIONINFO"));

                return this;




            }
            return null;
        }

        public bool showMainMenuItems()
        {
            // Main menu items appear only after getWindow has created the frame.
            return Window != null;
        }

        public UserControl getWindow()
        {
            // Window is reset on disconnect, so each new session subscribes and connects once
            // here.
            if (Window == null)
            {
                Device.ConnectionStateChanged += this.OnConnectionChanged;
                Window = new R3XFrame();
                Window.connect();
            }
            return Window;
        }

        public string getDeviceName()
        {
            return "R3X " + Version.VERSION_INFO_SOFTWARE_MAJOR.ToString() + "." + Version.VERSION_INFO_SOFTWARE_MINOR.ToString() + "." + Version.VERSION_INFO_SOFTWARE_PATCH.ToString();
        }

        private void OnConnectionChanged(object sender, EventArgs args)
        {
            // Only a transition to disconnected triggers teardown; other state changes are
            // ignored.
            if (!Device.connected())
            {
                Window = null;
                Device = null;
                MessageFactory.dispose();
                StringResource.clear();
                DataProvider.dispose();
                this.Finished?.Invoke(this, EventArgs.Empty);
                // Dropping handlers keeps a later disconnect from notifying the previous session's
                // subscribers.
                this.Finished = null;
            }
        }
    }
}

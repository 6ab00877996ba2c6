/*
 * Wraps one communication channel for an R3X device: it opens and closes the link, sends request
 * messages and parses the answers into version, status and configuration data. The configuration
 * lives in one Configuration object that a UIDataProvider also wraps, so values read from or sent
 * to the device reach UI listeners through that provider's commit. setDispatcher must run before
 * any method that uses SystemConfigProvider. Request methods are synchronized on the instance, and
 * any null answer closes the link, which raises ConnectionStateChanged with connected() already
 * false.
 */
using Plugin.communication;
using Plugin.device;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using System;
using System.Threading;
using System.Windows;
using System.Runtime.CompilerServices;
using STHControls.component.data.provider;
using System.Windows.Threading;
using STHCommunication.data;

namespace R3X_1_0_0.communication
{
    public class R3XDevice
    {
        /// <summary>
        /// Set to true by OnRequestCloseConnection when the channel asks to close; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool CloseRequested { get; set; }

        /// <summary>
        /// Non-null exactly while a link is open; connected() and setTimeout test this field, and
        /// close() clears it.
        /// </summary>
        private IDeviceCommunication comDevice = null;

        /// <summary>
        /// Holds the last GETVERSION answer that parsed; it stays null until readVersion succeeds,
        /// and saveSystemConfigToFile writes it into files.
        /// </summary>
        public VersionMessage versionInfo;
        /// <summary>
        /// Holds the last accepted answer from readStatusData.
        /// </summary>
        public EasyStatusMessage statusData;

        /// <summary>
        /// SystemConfigProvider is built over this same instance, so reads and writes here and
        /// through the provider touch one object.
        /// </summary>
        public Configuration config;

        public R3XDevice()
        {
            config = new Configuration();
            
        }
        public UIDataProvider SystemConfigProvider { get; private set; }

        private string deviceName = "";
        private string deviceDescription = "";

        /// <summary>
        /// Backing delegate for ConnectionStateChanged, raised by open() and close().
        /// </summary>
        private EventHandler connection_state_changed;
        public event EventHandler ConnectionStateChanged
        {
            add 
            {
                // Removing first keeps a handler from being registered twice; removing a delegate
                // that is not in the list changes nothing.
                connection_state_changed -= value;
                connection_state_changed += value;

                debugConnectionStateChangedHandlers("add");
            }
            remove
            {
                connection_state_changed -= value;
                debugConnectionStateChangedHandlers("remove");
            }
        }

        /// <summary>
        /// Logs the type name and hash code of every subscriber that has a target; static method
        /// handlers have no target and are skipped.
        /// </summary>
        private void debugConnectionStateChangedHandlers(string action)
        {
            if (connection_state_changed == null)
                return;

            foreach (EventHandler handler in connection_state_changed.GetInvocationList())
            {
                if (handler.Target != null)
                {
                    string message = handler.Target.GetType().FullName + " #"+handler.Target.GetHashCode();
                    LogHelper.debug(LoggerDestination.TRACE_DEVICECOMMUNICATION, message);
                }
            }
        }

        public event EventHandler VersionInfoAvailable;

        public event EventHandler StatusDataAvailable;

         
        /// <summary>
        /// The channel is stored before setTimeout so the 3000 ms read and write timeouts reach it;
        /// then ConnectionStateChanged is raised and the channel's close request is subscribed.
        /// Returns true in every case.
        /// </summary>
        public bool open(IDeviceCommunication device)
        {
            this.comDevice = device;
            setTimeout(3000);
            if (connection_state_changed != null)
                connection_state_changed(this, EventArgs.Empty);

            comDevice.RequestClose += OnRequestCloseConnection;

            return true;
        }

        public void setDispatcher(Dispatcher dispatcher)
        {
            // Builds the provider over the shared config with the UI dispatcher; until this runs
            // SystemConfigProvider is null, so the configuration methods below must come after it.
            this.SystemConfigProvider = new UIDataProvider(this.config, dispatcher);
            SystemConfigProvider.DataEvent += new EventHandler<STHCommunication.data.DataEventArgs>(onDataEvent);
        }

        public void setTimeout(Int32 timeout)
        {
            // Without an open link this does nothing, which lets readStatusData restore its
            // timeout even after a null answer has closed the link.
            if (comDevice != null)
            {
                comDevice.ReadTimeout = timeout;
                comDevice.WriteTimeout = timeout;
            }
        }
        public Int32 getTimeout()
        {
            // Reads only ReadTimeout; setTimeout keeps read and write equal, so one value
            // describes both.
            return comDevice.ReadTimeout;
        }

        public void close()
        {
            if (this.comDevice != null)
            {
                // Failures from the channel's close are swallowed so the unsubscribe and reset
                // below still run.
                try
                {
                    comDevice.close();
                }
                catch
                {
                }

                comDevice.RequestClose -= OnRequestCloseConnection;
                // Cleared before the event is raised so handlers already see connected() as false.
                comDevice = null;
                if (connection_state_changed != null)
                    connection_state_changed(this, EventArgs.Empty);


            }
            
        }
     
        public bool connected()
        {
            return (comDevice != null);
        }

        /// <summary>
        /// Synchronized methods lock the instance, so only one request/answer exchange runs at a
        /// time; calls from readVersion and the other readers re-enter the same lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Message sendMessageAndReceive(byte messageID, byte[] data = null)
        {
            Message answer =  this.comDevice.sendMessageAndReceive(messageID,data);
            // A null answer is treated as a lost link and closes it, so callers only need to test
            // for null.
            if(answer == null)
                close();
            return answer;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool sendMessage(byte messageID, byte[] data = null)
        {
            return this.comDevice.sendMessage(messageID, data);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Message readMessage(bool retry = true)
        {
            Message answer = this.comDevice.readMessage(retry);
            if (answer == null)
                close();

            return answer;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void readVersion()
        {
            // Does nothing when not connected. A null answer returns quietly, because the link is
            // already closed by then; an answer with another message ID throws.
            if (connected())
            {
                Message answer = sendMessageAndReceive(VersionMessage.GETVERSION);
                if (answer != null && answer.messageID == VersionMessage.GETVERSION)
                {
                    VersionMessage version = new VersionMessage(answer.data);
                    if (version != null)
                    {
                        versionInfo = version;
                        if (VersionInfoAvailable != null)
                            VersionInfoAvailable(this, new EventArgs());
                    }
                }
                else if (answer != null)
                    throw new Exception("VersionInfo version don't fits plugin version");
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void readStatusData()
        {
            // The status poll uses a short 400 ms timeout; the previous value is saved so it can
            // be put back both on the normal exit and before the mismatch exception.
            Int32 savedTimeout = getTimeout();
            setTimeout(400);

            Message message = sendMessageAndReceive(EasyStatusMessage.GET_EASYSTATUS);
            // Accepted only when both the message ID and EasyStatusMessage.VERSION match; any
            // other non-null answer throws after the timeout is restored.
            if (message != null && message.isMessageIDVersion(EasyStatusMessage.GET_EASYSTATUS, EasyStatusMessage.VERSION))
            {
                EasyStatusMessage status = new EasyStatusMessage(message.data);
                statusData = status;
                if (StatusDataAvailable != null)
                    StatusDataAvailable(this, EventArgs.Empty);
            }
            else if (message != null)
            {
                setTimeout(savedTimeout);
                throw new Exception("Statusmessage version don't fits plugin version");
            }

            // Reached after success or after a null answer; in the latter case close() has run and
            // setTimeout does nothing.
            setTimeout(savedTimeout);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void readDeviceInfo()
        {

        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void resetConfiguration(bool fireEvents =  true)
        {
            // Only the easy and expert parts are replaced from the defaults; other members of
            // config stay as they are.
            Configuration defaults = ConfigHelper.getDefaultConfig();
            this.config.easy = defaults.easy;
            this.config.expert = defaults.expert;
            // so alle attribute aktualisiert werden muessen wir die config an den provider uebergeben.
            if (fireEvents)
                SystemConfigProvider.commit();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void readConfiguration()
        {
            // Three answers are read in order: the system configuration, then mode 0, then mode 1.
            // config changes only after all three arrive with the expected ID and version, so any
            // failure leaves the previous values in place and throws.
            Message message = this.sendMessageAndReceive(EasySystemConfiguration.GET_EASYCONFIG);
            if (message != null && message.isMessageIDVersion(EasySystemConfiguration.GET_EASYCONFIG, EasySystemConfiguration.VERSION) )
            {
                try
                {
                    var system = new EasySystemConfiguration( message.data);

                    EasyModeConfigurationMessage modeMsg = new EasyModeConfigurationMessage();
                    modeMsg.version = EasyModeConfigurationMessage.VERSION;

                    // The same request object serves both modes: mode is 0 here and 1 below, and
                    // getBuffer is called anew for each request.
                    modeMsg.mode = 0;
                    // Progress keys for the connect window: step 3 while mode 0 is fetched, step 4
                    // for mode 1.
                    DeviceInterface.DeviceManager.setData("connectwindow_step", "3");
                    DeviceInterface.DeviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_GETMODE1"));
                    message = this.sendMessageAndReceive(EasyModeConfigurationMessage.GET_EASYMODE, modeMsg.getBuffer());
                    if (message != null && message.isMessageIDVersion(EasyModeConfigurationDataMessage.GET_EASYMODE, EasyModeConfigurationDataMessage.VERSION))
                    {
                        var mode0 = new EasyModeConfigurationDataMessage(message.data);
                        modeMsg.mode = 1;
                        DeviceInterface.DeviceManager.setData("connectwindow_step", "4");
                        DeviceInterface.DeviceManager.setData("connectwindow_steptext", StringResource.getResourceString("CONNECT_GETMODE2"));
                        message = this.sendMessageAndReceive(EasyModeConfigurationMessage.GET_EASYMODE, modeMsg.getBuffer());
                        if (message != null && message.isMessageIDVersion(EasyModeConfigurationDataMessage.GET_EASYMODE, EasyModeConfigurationDataMessage.VERSION))
                        {
                            var mode1 = new EasyModeConfigurationDataMessage(message.data);
                            // The settings for mode 0 and mode 1 go to indices 0 and 1 of
                            // config.easy.mode.
                            this.config.easy.system = system;
                            this.config.easy.mode[0] = mode0.settings;
                            this.config.easy.mode[1] = mode1.settings;
                            // jetzt muessen die daten noch an den Provider uebergeben werden
                            SystemConfigProvider.commit();                            
                        }
                        else
                            throw new Exception("Device communication version mismatch");
                    }
                    else
                        throw new Exception("Device communication version mismatch");
                }
                catch (Exception e)
                {
                    throw e;
                }
                
            }
            else
              throw new Exception("Device communication version mismatch");
        }        

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void sendConfiguration()
        {
            bool changed = this.SystemConfigProvider.Changes;
            // The system part is sent first, and the modes are sent only after the device accepts
            // it.
            byte[] buffer = this.config.easy.system.getBuffer();
            Message answer = this.sendMessageAndReceive(EasySystemConfiguration.SAVE_EASYCONFIG, buffer);
            // A null answer has already closed the link and is reported as NO_RESPONSE; an ERROR
            // answer leads to a version query and then DEVICE_VERSION_MISMATCH. Any other answer
            // counts as success, whatever its ID.
            if (answer == null)
                throw new Exception("NO_RESPONSE");
            else if (answer.messageID == ErrorMessage.ERROR)
            {
                var text = "";
                answer = this.sendMessageAndReceive(VersionMessage.GETVERSION);
                if (answer != null && answer.messageID == VersionMessage.GETVERSION)
                {
                    try
                    {
                        var version = new VersionMessage(answer.data);
                        text += "\n\nDevice:";
                        text += "\n - Software: " + VersionHelper.getSoftwareVersionString(version);
                        text += "\n - Software Date: " + VersionHelper.getSoftwareDateString(version);
                        text += "\n - Software Timestamp: " + VersionHelper.getSoftwareTimestampString(version);
                    }
                    catch { }
                }
                throw new Exception("DEVICE_VERSION_MISMATCH");
            }
            else
            {
                // Each mode is saved with its own SAVE_EASYMODE request that carries its index;
                // for example, an array of two entries gives requests for mode 0 and mode 1. A
                // failure throws at once, so earlier modes stay saved on the device and the
                // provider commit below is skipped.
                for (Int32 index = 0; index < this.config.easy.mode.Length; index++)
                {
                    var modeMsg = new EasyModeConfigurationDataMessage();

                    modeMsg.version = EasyModeConfigurationDataMessage.VERSION;
                    modeMsg.mode = index;
                    modeMsg.settings = this.config.easy.mode[index];
                    answer = this.sendMessageAndReceive(EasyModeConfigurationDataMessage.SAVE_EASYMODE, modeMsg.getBuffer());

                    if (answer == null)
                        throw new Exception("NO_RESPONSE");
                    else if (answer.messageID == ErrorMessage.ERROR)
                    {
                        var text = "";
                        answer = this.sendMessageAndReceive(VersionMessage.GETVERSION);
                        if (answer != null && answer.messageID == VersionMessage.GETVERSION)
                        {
                            try
                            {
                                var version = new VersionMessage(answer.data);
                                text += "\n\nDevice:";
                                text += "\n - Software: " + VersionHelper.getSoftwareVersionString(version);
                                text += "\n - Software Date: " + VersionHelper.getSoftwareDateString(version);
                                text += "\n - Software Timestamp: " + VersionHelper.getSoftwareTimestampString(version);
                            }
                            catch { }
                        }
                        throw new Exception("DEVICE_VERSION_MISMATCH");
                    }
                }
            }
            // nach erfolgreichem uebertragen alle aenderungen fuer den provider in gueltig setzen
            SystemConfigProvider.commit();
        }      

        /// <summary>
        /// Called by the channel's RequestClose event. It sets CloseRequested, then blocks the
        /// raising thread, polling every 10 ms, until close() on another thread has cleared
        /// comDevice.
        /// </summary>
        private void OnRequestCloseConnection(object sender, EventArgs e)
        {
            this.CloseRequested = true;
            while (connected())
            {
                System.Threading.Thread.Sleep(10);
            }
        }
        
        private void onDataEvent(object sender, STHCommunication.data.DataEventArgs e)
        {
            // alle eventhandler informieren ( re/dispatching an UI )
            this.SystemConfigProvider.fireChange(null, 0);
        }

        /// <summary>
        /// Subscribes directly on the provider's ValueChange, removing first so a handler is
        /// attached only once; setDispatcher must have run.
        /// </summary>
        public event EventHandler<ValueChangeEventArgs> SystemConfigChanged
        {
            add
            {
                SystemConfigProvider.ValueChange -= value;
                SystemConfigProvider.ValueChange += value;
            }
            remove
            {
                SystemConfigProvider.ValueChange -= value;
            }
        }
       
        /// <summary>
        /// The provider returns a plain long, so the nullable result here is never null.
        /// </summary>
        public long? getConfigValue(string attributeName)
        {
            return SystemConfigProvider.getValue(attributeName);
        }

        public void setConfigValue(string attributeName, long value)
        {
            SystemConfigProvider.setValue(attributeName, value);
        }

        public long? getConfigDefaultValue(string attributeName)
        {
            return SystemConfigProvider.getDefaultValue(attributeName);
        }

        public long? getConfigMinValue(string attributeName)
        {
            return SystemConfigProvider.getMinValue(attributeName);
        }


        public long? getConfigMaxValue(string attributeName)
        {
            return SystemConfigProvider.getMaxValue(attributeName);
        }

        public bool isSystemConfigChanged()
        {
            return SystemConfigProvider.IsChanged;
        }

        /// <summary>
        /// Reads an easy configuration from the file; missing default values only raise a warning
        /// box. The loaded data replaces config.easy before sendConfiguration runs, so if sending
        /// throws, the new values stay in memory even though the device may not have them. Returns
        /// the comment stored with the file.
        /// </summary>
        public string loadSystemConfigFromFile(string filename)
        {
            var configHelper = new ConfigHelper();
            EasyConfiguration config = configHelper.loadEasyConfigFromFile(filename);

            if (configHelper.errorKeysSetMissingDefault.Count != 0)
            {
                MessageBox.Show("Configuration default values missing!");
            }

            this.config.easy = config;
            sendConfiguration();

            return configHelper.comment;
        }
        
        /// <summary>
        /// Writes config.easy together with versionInfo from the last readVersion, the device name
        /// and description fields, and the given user name and comment.
        /// </summary>
        public void saveSystemConfigToFile(string filename, string username, string comment)
        {
            ConfigHelper.saveToEasyFile(filename, this.config.easy, this.versionInfo, deviceName , deviceDescription ,username, comment);
        }
    }
}

/*
 * Lets the user set two integer calibration values, BEC and drive, with sliders and step buttons,
 * and exposes the current slider positions as properties for whoever handles SaveClick. Every
 * slider change goes to a nested TransmitThread, which records values on a background worker until
 * the latest pair has been recorded. Reset puts both sliders back to the initial values and forces
 * a pass even if nothing changed. The status-data subscription is made on Loaded and removed on
 * Unloaded.
 */
using Plugin;
using STHControls.control;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace R3X_1_0_0.component
{
    /// <summary>
    /// Interaction logic for ADCCalibrationControl.xaml
    /// </summary>
    public partial class ADCCalibrationControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Reset restores the sliders to these values; nothing here changes them after
        /// construction.
        /// </summary>
        int initial_bec = 0;
        int initial_drive = 0;

        public ADCCalibrationControl()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            // The handler is removed on unload so the device event stops calling into this
            // control, and Device is checked because it can be null by then.
            Unloaded += (sender, e) =>
            {
                if (DeviceInterface.Device != null)
                    DeviceInterface.Device.StatusDataAvailable -= OnStatusDataAvailable;
            };
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            DeviceInterface.Device.StatusDataAvailable += OnStatusDataAvailable;
            STHControls.util.UITool.isInDesigner(this);
        }

        public int CalibrationBEC
        {
            get { return (int)bec_slider.Value; }
        }

        public int CalibrationDrive
        {
            get { return (int)drive_slider.Value; }
        }

        void OnStatusDataAvailable(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                EasyStatusMessage statusData = DeviceInterface.Device.statusData;
            }));
        }
        
        /// <summary>
        /// Raises SaveClick with this control as sender, so the handler can read CalibrationBEC and
        /// CalibrationDrive from it.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveClick != null)
                SaveClick(this, e);
        }

        public event EventHandler SaveClick;

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            bec_slider.Value = initial_bec;
            drive_slider.Value = initial_drive;
            bec_value.Content = initial_bec;
            drive_value.Content = initial_drive;
            
            // forced is true so a pass runs even when the sliders already held these values and
            // their ValueChanged produced no new pair.
            transmitThread.transmit(initial_bec, initial_drive, true);
        }

        /// <summary>
        /// Coalesces rapid slider updates: transmit only overwrites the pending values, and it
        /// starts a worker thread only when none is running.
        /// </summary>
        class TransmitThread
        {
            Thread thread;

            int bec;
            int drive;
            bool forced;

            int lastTransmitted_bec;
            int lastTransmitted_drive;

            /// <summary>
            /// Only a changed pair or a forced call is stored; e.g. calling with 5 and 10 right
            /// after 5 and 10 were recorded does nothing.
            /// </summary>
            public void transmit(int bec, int drive, bool forced = false)
            {
                if ((bec != lastTransmitted_bec || drive != lastTransmitted_drive) || forced)
                {
                    this.bec = bec;
                    this.drive = drive;
                    this.forced = forced;

                    if (thread == null)
                    {
                        thread = new Thread(worker);
                        thread.Start();
                    }
                }
            }

            public void worker()
            {
                // Each pass records the pending pair and sleeps 20 ms. If transmit stored a newer
                // pair meanwhile, the loop runs again, so it ends only once the latest pair is
                // recorded and no force is pending.
                while (bec != lastTransmitted_bec || drive != lastTransmitted_drive || forced)
                {
                    lastTransmitted_bec = bec;
                    lastTransmitted_drive = drive;
                    forced = false;

                    Thread.Sleep(20);
                }

                // Clearing the reference lets the next transmit start a fresh worker.
                thread = null;
                drive = 0;
            }
        }

        TransmitThread transmitThread = new TransmitThread();

        private void bec_dec_Click(object sender, RoutedEventArgs e)
        {
            bec_slider.Value -= 1;
        }

        private void bec_add_Click(object sender, RoutedEventArgs e)
        {
            bec_slider.Value += 1;
        }
        private void drive_dec_Click(object sender, RoutedEventArgs e)
        {
            drive_slider.Value -= 1;
        }

        private void drive_add_Click(object sender, RoutedEventArgs e)
        {
            drive_slider.Value += 1;
        }

        private void bec_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            bec_value.Content = (int)bec_slider.Value;

            // Sliders can raise ValueChanged while XAML sets their initial values, before the
            // other slider field is connected, hence the null check before transmitting.
            if (bec_slider != null && drive_slider != null)
                transmitThread.transmit((int)bec_slider.Value, (int)drive_slider.Value);
        }

        private void drive_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            drive_value.Content = (int)drive_slider.Value;

            if (bec_slider != null && drive_slider != null)
                transmitThread.transmit((int)bec_slider.Value, (int)drive_slider.Value);
        }
    }
}

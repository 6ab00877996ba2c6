/*
 * Shows connection progress for a device, driven by the key/value data of the owning
 * DeviceContentControl. The constructor subscribes to that control's DeviceManagerDataChanged
 * event and drops the subscription on Closed. Each event posts OnDataChanged, which copies the
 * step text, step count and current step into the label and progress bar. showConnectDialog resets
 * the display, picks the connection image and shows the window. When the step reaches the count,
 * the window hides and resets itself, so one instance serves repeated connects.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DeviceManager.gui.content;
using DeviceManager.communication;
using DeviceManager.util;
using STHControls.util;
using UITool = DeviceManager.util.UITool;
using STHLogging;

namespace DeviceManager.gui
{
    /// <summary>
    /// Interaktionslogik für ConnectWindow.xaml
    /// </summary>
    public partial class ConnectWindow : Window
    {

        #region MEMBERS

        private DeviceContentControl deviceControl;

        #endregion


        #region CTOR

        public ConnectWindow(DeviceContentControl launcher, System.Windows.ResourceDictionary dict, double scale)
            : base()
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(dict);

            this.deviceControl = launcher;
            this.Tag = scale;
            this.connectText.Content = this.FindResource("CONNECT_TEXT");
            // With this 0..1 range and no step count in the data, a step value of 1 already
            // completes the connect.
            this.progress.Minimum = 0;
            this.progress.Maximum = 1;
            this.progress.Value=0;
            launcher.DeviceManagerDataChanged += OnDataChanged;
            // Removing the handler on close stops the control from updating a closed window and
            // from holding a reference to it.
            Closed += (s, e) => launcher.DeviceManagerDataChanged -= OnDataChanged;
            this.Owner = launcher.getMainWindow();
        }

        #endregion


        #region GUI

        /// <summary>
        /// Resets what a previous run left behind, then maps deviceType to an image; any unlisted
        /// type, null included, keeps the USB image.
        /// </summary>
        public void showConnectDialog(string deviceType)
        {
            this.connectText.Content = this.FindResource("CONNECT_TEXT");
            this.progress.Minimum = 0;
            this.progress.Maximum = 1;
            this.progress.Value = 0;
            string resName = "connection_usb";
            if (deviceType == "BTLE")
            {
                resName = "connection_bluetooth_le";
            }
            else if (deviceType == "BT")
            {
                resName = "connection_bluetooth";
            }
            else if (deviceType == "TCP")
            {
                resName = "connection_wifi";
            }
            else if (deviceType == "TRANSPORTSERVER")
            {
                resName = "connection_transportserver";
            }
            this.deviceType.Source = (ImageSource)this.FindResource(resName);
            // Applies step data that is already present before the window appears.
            OnDataChanged(this, EventArgs.Empty);
            this.InvalidateVisual();
            this.Show();
        }

        /// <summary>
        /// Posted to the dispatcher so any thread can call it. Count 0 removes the #COUNT#
        /// placeholder; otherwise the placeholder shows count+1, so 2 displays 3.
        /// </summary>
        public void showSearchDevice(int count)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                string text = this.FindResource("CONNECT_DEVICE_DETECTION").ToString();
                if (count == 0)
                {
                    text = text.Replace("#COUNT#", "");
                }
                else
                {
                    text = text.Replace("#COUNT#", (count+1).ToString());
                }
                this.connectText.Content = text;
            }));
        }
        #endregion

        #region EVENT HANDLING

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void OnActivated(object sender, EventArgs e)
        {
            // Scaling happens once: Tag is cleared even if the cast or layout fails, so later
            // activations never enlarge the window again.
            if (this.Tag != null)
            {
                try
                {
                    double scale = (double)this.Tag;
                    // set scale factor
                    ScaleTransform scaler = new ScaleTransform(scale, scale, 0, 0);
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
            this.Left = center.X / scaleDisplay.X + (this.Owner.ActualWidth - this.ActualWidth) / 2;
            // Dividing the vertical gap by 1.7 instead of 2 puts the window slightly below centre:
            // an owner 800 high and a window 290 high give 300 rather than 255.
            this.Top = center.Y / scaleDisplay.Y + (this.Owner.ActualHeight - this.ActualHeight) / 1.7;
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Owner.BringIntoView();
                Owner.Focus();
            }));
        }


        private void OnDataChanged(object sender, System.EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if(deviceControl.getData().ContainsKey("connectwindow_steptext"))
                    { 
                        string connectWindowStepText = deviceControl.getData()["connectwindow_steptext"];
                        this.connectText.Content = connectWindowStepText;
                    }
                    // The count is read before the step, so a new maximum is already set when the
                    // completion check runs; unparsable numbers keep the previous value.
                    if (deviceControl.getData().ContainsKey("connectwindow_stepcount"))
                    { 
                        string connectWindowStepCount = deviceControl.getData()["connectwindow_stepcount"];
                        try
                        {
                            this.progress.Maximum = Convert.ToInt32(connectWindowStepCount);
                        }
                        catch { }
                    }
                    if (deviceControl.getData().ContainsKey("connectwindow_step"))
                    { 
                        string connectWindowStep = deviceControl.getData()["connectwindow_step"];
                        try
                        {
                            // ProgressBar coerces Value into Minimum..Maximum, so a step beyond
                            // the count is clamped and completes: Maximum 1 and step 3 give 1,
                            // which hides the window.
                            this.progress.Value = Convert.ToInt32(connectWindowStep);
                        }
                        catch { }
                        // set value
                        if (this.progress.Value == this.progress.Maximum)
                        {
                            // Hiding instead of closing keeps the instance and its subscription
                            // for the next showConnectDialog.
                            this.Hide();
                       
                            this.progress.Value = 0;
                            this.connectText.Content = this.FindResource("CONNECT_TEXT");
                        }
                    }

                }
                catch { }

            }));
        }

        #endregion

    }
}

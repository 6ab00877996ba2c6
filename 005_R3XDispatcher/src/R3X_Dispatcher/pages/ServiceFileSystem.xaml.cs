/*
 * A panel that removes itself from its parent Grid when the close button is pressed or when the
 * device's connection state changes. It subscribes to ConnectionStateChanged in the constructor
 * and unsubscribes in Close.
 */
using R3X_Dispatcher.communication.messages;
using R3X_Dispatcher.communication;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace R3X_Dispatcher.pages
{
    public partial class ServiceFileSystem : UserControl
    {
        public ServiceFileSystem()
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(DeviceDispatcher.LanguageDict);
            R3XDevice.getInstance().ConnectionStateChanged += OnConnectionStateChange;
        }

        private void OnConnectionStateChange(object sender, EventArgs e)
        {
            Close();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Close()
        {
            try
            {
                R3XDevice.getInstance().ConnectionStateChanged -= OnConnectionStateChange;
            }
            catch { };
            if (Parent is Grid g)
            {
                // Removal is queued on the dispatcher with BeginInvoke instead of done inline. If
                // Parent is not a Grid, the panel is left where it is.
                Dispatcher.BeginInvoke((Action)(() => g.Children.Remove(this)));
            }
        }
    }
}

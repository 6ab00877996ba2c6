// Stand-in for the vendor's control library (STHControls / STHControlsR3XDISPATCHER), which is not in the repository:
// a short notice over its owner that closes by itself.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace STHControls.dialog
{
    public enum MessageToastType { Success, Error, Warning }

    public class MessageToast : Window
    {
        private static readonly TimeSpan DURATION = TimeSpan.FromSeconds(3);

        public MessageToast(string text, Window owner, MessageToastType type)
        {
            Owner = owner;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            Content = new Border
            {
                Background = type == MessageToastType.Success ? Brushes.ForestGreen : type == MessageToastType.Warning ? Brushes.DarkOrange : Brushes.Firebrick,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16, 10, 16, 10),
                LayoutTransform = new ScaleTransform(STHControlManager.SCALE, STHControlManager.SCALE),
                Child = new TextBlock { Text = text, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 }
            };
            DispatcherTimer timer = new DispatcherTimer { Interval = DURATION };
            timer.Tick += (sender, e) => Close();
            Loaded += (sender, e) => timer.Start();
            Closed += (sender, e) => timer.Stop();
        }
    }
}

// Stand-in for the vendor's control library (STHControls / VALLATECControls), which is not in the repository:
// keeps a window's position and size in the registry.
using Microsoft.Win32;
using System.Globalization;
using System.Windows;

namespace STHControls.style
{
    public class FramePositionSaver
    {
        private readonly Window window;
        private readonly string registryPath;

        /// <summary>Restores the window's last position and size from registryPath (else the default size, centred) and saves them when it closes.</summary>
        public FramePositionSaver(Window window, string registryPath, int defaultWidth, int defaultHeight)
        {
            this.window = window;
            this.registryPath = registryPath;
            window.Width = read("FrameWidth", defaultWidth);
            window.Height = read("FrameHeight", defaultHeight);
            double left = read("FrameLeft", double.NaN), top = read("FrameTop", double.NaN);
            if (double.IsNaN(left) || double.IsNaN(top))
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = left;
                window.Top = top;
            }
            if (read("FrameMaximized", 0) == 1) window.WindowState = WindowState.Maximized;
            window.Closing += (sender, e) => save();
        }

        private double read(string name, double def)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                double value;
                return double.TryParse(key.GetValue(name, "").ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : def;
            }
        }

        private void save()
        {
            Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                key.SetValue("FrameLeft", bounds.Left.ToString(CultureInfo.InvariantCulture));
                key.SetValue("FrameTop", bounds.Top.ToString(CultureInfo.InvariantCulture));
                key.SetValue("FrameWidth", bounds.Width.ToString(CultureInfo.InvariantCulture));
                key.SetValue("FrameHeight", bounds.Height.ToString(CultureInfo.InvariantCulture));
                key.SetValue("FrameMaximized", window.WindowState == WindowState.Maximized ? "1" : "0");
            }
        }
    }
}

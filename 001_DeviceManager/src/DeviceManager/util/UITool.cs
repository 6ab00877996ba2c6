using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using STHControls.util;

namespace DeviceManager.util {

  // The Device Manager's own UI helpers (not the vendor's STHControls.util.UITool).
  public static class UITool {

    // The active language dictionary, for look-ups outside the visual tree
    public static ResourceDictionary dict;

    // A resource built into this program (e.g. res\lang\english.xaml). There is no Application object,
    // so the URI names the assembly instead of relying on pack://application.
    public static Uri getResourceURI(string relPath) {
      return new Uri("/" + typeof(UITool).Assembly.GetName().Name + ";component/" + relPath.Replace('\\', '/'), UriKind.Relative);
    }

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern IntPtr FindWindowByCaption(IntPtr zeroOnly, string caption);

    [DllImport("user32.dll")]
    public static extern bool BringWindowToTop(IntPtr hWnd);

    // A tooltip with the text, or null for an empty text
    public static ToolTip createTooltip(string text) {
      if (String.IsNullOrEmpty(text)) {
        return null;
      }
      return new ToolTip() { Content = new TextBlock() { Text = text, TextWrapping = TextWrapping.Wrap } };
    }

    // The factors from device independent units to screen pixels (PointToScreen gives pixels)
    public static Point getDisplayScaling(Visual visual) {
      PresentationSource source = (visual != null) ? PresentationSource.FromVisual(visual) : null;
      if (source == null || source.CompositionTarget == null) {
        return new Point(1.0d, 1.0d);
      }
      Matrix m = source.CompositionTarget.TransformToDevice;
      return new Point(m.M11, m.M22);
    }

    public static ImageSource getImageResource(string name) {
      return getBitmapResource(name);
    }

    public static BitmapSource getBitmapResource(string name) {
      return new BitmapImage(ResourceUtil.getResourceURI(typeof(UITool), name));
    }

    // The text of a resource built into this program (e.g. res/strings_english.xml)
    public static string getStringResource(string name) {
      return ResourceUtil.getStringResource(typeof(UITool), name);
    }

  }

}

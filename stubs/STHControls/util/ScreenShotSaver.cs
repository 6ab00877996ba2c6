// Stand-in for the vendor's control library (STHControls), which is not in the repository: a hotkey on the window
// saves a PNG of it (and of its open sub windows) at Scale into BasePath\Filename.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace STHControls.util
{
    public enum ScreenShotSaverFileBehavior { None, CreateDir }

    public enum ScreenShotSaverImageBehavior { WindowOnly, IncludeSubWindows }

    public class ScreenShotSaverEventArgs : EventArgs
    {
    }

    public class ScreenShotSaver
    {
        private const string DEFAULT_HOTKEY = "F12";

        private readonly Window window;

        public string BasePath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        public string Filename { get; set; } = "Screenshot.png";
        public double Scale { get; set; } = 1.0d;
        public ScreenShotSaverFileBehavior FileBehavior { get; set; }
        public ScreenShotSaverImageBehavior ImageBehavior { get; set; }

        /// <summary>Registry path (HKCU) of the settings: the value "ScreenShotHotkey" (e.g. "Ctrl+F12") names the hotkey, default F12.</summary>
        public string SettingsRegistryPath { get; set; }

        /// <summary>Raised when the hotkey is pressed, before the picture is saved.</summary>
        public event EventHandler<ScreenShotSaverEventArgs> HotkeyPressed;

        public ScreenShotSaver(Window window)
        {
            this.window = window;
            window.PreviewKeyDown += OnPreviewKeyDown;
        }

        private KeyGesture hotkey()
        {
            string gesture = DEFAULT_HOTKEY;
            if (SettingsRegistryPath != null)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsRegistryPath))
                {
                    gesture = key?.GetValue("ScreenShotHotkey", DEFAULT_HOTKEY).ToString() ?? DEFAULT_HOTKEY;
                }
            }
            return (KeyGesture)new KeyGestureConverter().ConvertFromInvariantString(gesture);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!hotkey().Matches(null, e)) return;
            e.Handled = true;
            HotkeyPressed?.Invoke(this, new ScreenShotSaverEventArgs());
            try
            {
                save();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }

        private void save()
        {
            List<Window> windows = new List<Window> { window };
            if (ImageBehavior == ScreenShotSaverImageBehavior.IncludeSubWindows)
            {
                windows.AddRange(window.OwnedWindows.Cast<Window>().Where(w => w.IsVisible));
            }
            DrawingVisual drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
            {
                foreach (Window w in windows)
                {
                    Point position = window.PointFromScreen(w.PointToScreen(new Point()));
                    VisualBrush image = new VisualBrush(w) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(w.RenderSize) };
                    context.DrawRectangle(image, null, new Rect(position, w.RenderSize));
                }
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(window.ActualWidth * Scale), (int)Math.Ceiling(window.ActualHeight * Scale),
                96 * Scale, 96 * Scale, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            if (FileBehavior == ScreenShotSaverFileBehavior.CreateDir)
            {
                Directory.CreateDirectory(BasePath);
            }
            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream file = File.Create(Path.Combine(BasePath, Filename)))
            {
                png.Save(file);
            }
        }
    }
}

// Stand-in for the vendor's control library (STHControls), which is not in the repository: an image that acts as a button.
// Without a Source it shows a small default glyph ("…" in a frame), so it is seen and takes clicks.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace STHControls.component
{
    public class ImageButton : Image
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageButton));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        static ImageButton()
        {
            SourceProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(defaultGlyph()));
        }

        private static ImageSource defaultGlyph()
        {
            FormattedText text = new FormattedText("\u2026", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 14, Brushes.Black, 1.0);
            DrawingGroup glyph = new DrawingGroup();
            glyph.Children.Add(new GeometryDrawing(Brushes.Transparent, new Pen(Brushes.Gray, 1), new RectangleGeometry(new Rect(0, 0, 24, 20), 3, 3)));
            glyph.Children.Add(new GeometryDrawing(Brushes.Black, null, text.BuildGeometry(new Point((24 - text.Width) / 2, (20 - text.Height) / 2))));
            DrawingImage image = new DrawingImage(glyph);
            image.Freeze();
            return image;
        }

        public ImageButton()
        {
            Stretch = Stretch.None;
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            CaptureMouse();
        }

        /// <summary>Raises Click when the left button is released over the image. The mouse event stays unhandled, so MouseUp handlers get it too.</summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsMouseCaptured) return;
            ReleaseMouseCapture();
            if (new Rect(RenderSize).Contains(e.GetPosition(this)))
            {
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            }
        }
    }
}

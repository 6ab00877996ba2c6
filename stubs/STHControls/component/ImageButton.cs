// Stand-in for the vendor's control library (STHControls), which is not in the repository: an image that acts as a button.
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

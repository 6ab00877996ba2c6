// Stand-in for the vendor's control library (STHControls / VALLATECControls), which is not in the repository:
// makes a window borderless, moves it by its drag areas and resizes it at its edges.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace STHControls.style
{
    public class NoBorderWindowResizeHandler
    {
        private const int EDGE = 6;
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;

        private readonly Window window;
        private readonly UIElement[] dragAreas;
        private readonly UIElement[] excludedAreas;
        private Point? dragStart;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>Keeps the window's position and size (set by the caller).</summary>
        public FramePositionSaver PositionSaver { get; set; }

        /// <summary>A locked window can neither be moved nor resized.</summary>
        public bool LockWindow { get; set; }

        public NoBorderWindowResizeHandler(Window window, UIElement[] dragAreas, UIElement[] excludedAreas)
        {
            this.window = window;
            this.dragAreas = dragAreas ?? new UIElement[0];
            this.excludedAreas = excludedAreas ?? new UIElement[0];
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.PreviewMouseMove += OnPreviewMouseMove;
            window.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        /// <summary>The WM_SYSCOMMAND size direction for a point near an edge (0 = inside).</summary>
        private int edgeAt(Point p)
        {
            if (LockWindow || window.WindowState != WindowState.Normal) return 0;
            bool left = p.X < EDGE, right = p.X > window.ActualWidth - EDGE, top = p.Y < EDGE, bottom = p.Y > window.ActualHeight - EDGE;
            if (top) return left ? 4 : right ? 5 : 3;
            if (bottom) return left ? 7 : right ? 8 : 6;
            return left ? 1 : right ? 2 : 0;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The window moves once the pointer leaves the drag threshold, so a click on a button in a drag area stays a click.
                if (dragStart.HasValue)
                {
                    Vector moved = e.GetPosition(window) - dragStart.Value;
                    if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        dragStart = null;
                        window.DragMove();
                    }
                }
                return;
            }
            dragStart = null;
            switch (edgeAt(e.GetPosition(window)))
            {
                case 1: case 2: window.Cursor = Cursors.SizeWE; break;
                case 3: case 6: window.Cursor = Cursors.SizeNS; break;
                case 4: case 8: window.Cursor = Cursors.SizeNWSE; break;
                case 5: case 7: window.Cursor = Cursors.SizeNESW; break;
                default: window.Cursor = null; break;
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (LockWindow) return;
            int edge = edgeAt(e.GetPosition(window));
            if (edge != 0)
            {
                SendMessage(new WindowInteropHelper(window).Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + edge), IntPtr.Zero);
                e.Handled = true;
                return;
            }
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (source == null || excludedAreas.Any(area => isWithin(source, area)) || !dragAreas.Any(area => isWithin(source, area))) return;
            if (e.ClickCount == 2)
            {
                window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                e.Handled = true;
            }
            else
            {
                dragStart = e.GetPosition(window);
            }
        }

        private static bool isWithin(DependencyObject element, UIElement area)
        {
            for (DependencyObject current = element; current != null;
                 current = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            {
                if (current == area) return true;
            }
            return false;
        }
    }
}

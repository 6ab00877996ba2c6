// Stand-in for the vendor's control library (STHControls / STHControlsR3XDISPATCHER), which is not in the repository:
// the layout its message and question dialogs share.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace STHControls.dialog
{
    internal static class DialogLayout
    {
        /// <summary>Fills the window with an icon, a text and a row of buttons, scaled by STHControlManager.SCALE; returns the text.</summary>
        internal static TextBlock create(Window window, UIElement icon, params Button[] buttons)
        {
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Resources.MergedDictionaries.Add(STHControlManager.RESOURCES);

            StackPanel buttonRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
            foreach (Button button in buttons)
            {
                button.MinWidth = 80;
                button.Margin = new Thickness(4);
                buttonRow.Children.Add(button);
            }
            DockPanel.SetDock(buttonRow, Dock.Bottom);
            DockPanel.SetDock(icon, Dock.Left);
            TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 420, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12) };
            DockPanel root = new DockPanel { LayoutTransform = new ScaleTransform(STHControlManager.SCALE, STHControlManager.SCALE) };
            root.Children.Add(buttonRow);
            root.Children.Add(icon);
            root.Children.Add(text);
            window.Content = root;
            return text;
        }

        /// <summary>A round icon: a white sign on a coloured circle.</summary>
        internal static Grid icon(out Ellipse circle, out TextBlock sign)
        {
            circle = new Ellipse { Width = 32, Height = 32 };
            sign = new TextBlock { Foreground = Brushes.White, FontSize = 20, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            Grid icon = new Grid { Margin = new Thickness(12, 12, 0, 12), VerticalAlignment = VerticalAlignment.Top };
            icon.Children.Add(circle);
            icon.Children.Add(sign);
            return icon;
        }
    }
}

// Stand-in for the vendor's control library (STHControlsR3X_1_0_0 / VALLATECControlsR3X_1_0_0), which is not in the
// repository: tooltips, the designer check and the display's scaling.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace STHControls.util
{
    public static class UITool
    {
        /// <summary>A tooltip of the given width: the title in bold, then the text and a note in italics (empty parts left out).</summary>
        public static ToolTip createTooltip(string title, string text, string note, int width)
        {
            StackPanel panel = new StackPanel { Width = width };
            if (!string.IsNullOrEmpty(title))
                panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            if (!string.IsNullOrEmpty(text))
                panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
            if (!string.IsNullOrEmpty(note))
                panel.Children.Add(new TextBlock { Text = note, FontStyle = FontStyles.Italic, TextWrapping = TextWrapping.Wrap });
            return new ToolTip { Content = panel };
        }

        public static bool isInDesigner(DependencyObject element)
        {
            return DesignerProperties.GetIsInDesignMode(element);
        }

        /// <summary>The factor from WPF units to the display's pixels in X and Y (1,1 before the visual is shown).</summary>
        public static Point getDisplayScaling(Visual visual)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget == null)
                return new Point(1, 1);
            Matrix toDevice = source.CompositionTarget.TransformToDevice;
            return new Point(toDevice.M11, toDevice.M22);
        }
    }
}

// Stand-in for the vendor's control library (STHControls), which is not in the repository: the base of the
// program's dialogs (a XAML root with x:Class), sized to its content.
using System.Windows;

namespace STHControls.component
{
    public class ExtendedWindow : Window
    {
        public ExtendedWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
        }
    }
}

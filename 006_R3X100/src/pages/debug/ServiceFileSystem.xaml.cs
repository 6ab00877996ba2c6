/*
 * File-system service page whose close button switches back to whatever pageSwitch.getContent
 * returned at construction. It therefore has to be built before switchTo replaces the content,
 * which is the order DebugInformation uses.
 */
using STHControls.component;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace R3X_1_0_0.pages.debug
{
    /// <summary>
    /// Interaction logic for ServiceFileSystem.xaml
    /// </summary>
    public partial class ServiceFileSystem : UserControl, IComponentConnector
    {
        readonly IPageSwitch pageSwitch;
        readonly UserControl parentPage;

        public ServiceFileSystem(IPageSwitch pageSwitch)
        {
            InitializeComponent();

            this.pageSwitch = pageSwitch;
            this.parentPage = pageSwitch.getContent();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // If getContent returned null, closing does nothing.
            if (parentPage != null)
                pageSwitch.switchTo(parentPage);
        }
    }
}

using System;
using System.Windows.Controls;
using System.Windows.Media;
using R3X_1_0_0.util;
using STHControls.component.helper;

namespace R3X_1_0_0.pages
{
    /// <summary>
    /// A toolbar page of the device window: its id names its text in the language dictionary, its icon is one of the
    /// toolbar images; the page is made when it is first shown.
    /// </summary>
    public class ToolbarPageProvider : IToolbarPage
    {
        private readonly string icon;
        private readonly Func<UserControl> create;
        private UserControl page;

        public ToolbarPageProvider(string pageId, string icon, Func<UserControl> create)
        {
            PageId = pageId;
            this.icon = icon;
            this.create = create;
        }

        public string PageId { get; private set; }
        public string PageName => StringResource.getResourceString(PageId);
        public ImageSource PageIcon => (ImageSource)DeviceInterface.ToolbarImages[icon];
        public UserControl Page => page ?? (page = create());
        public UserControl PageSidebar => null;
    }
}

/*
 * Toolbar entry for the firmware update page: the id doubles as the resource key for its name, the
 * icon comes from the shared toolbar images, and there is no sidebar.
 */
using System.Windows.Controls;
using System.Windows.Media;
using R3X_1_0_0.util;

namespace R3X_1_0_0.pages.firmwareupdate
{
    public class FirmwareUpdatePageProvider : STHControls.component.helper.IToolbarPage
    {
        FirmwareUpdate easy;

        public FirmwareUpdatePageProvider()
        {
        }

        public string PageId => "PAGE_FIRMWAREUPDATE";
        public string PageName => StringResource.getResourceString(PageId);
        public ImageSource PageIcon => (ImageSource)DeviceInterface.ToolbarImages["toolbar_firmware"];

        public UserControl Page
        {
            get
            {
                // The page is created on first access and the same instance is returned
                // afterwards.
                if (easy == null)
                    easy = new FirmwareUpdate();
                return easy;
            }
        }

        public UserControl PageSidebar => null;
    }
}

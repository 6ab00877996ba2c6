/*
 * Code-behind for the row control that shows one device in the device list.
 */
using System.Windows.Controls;

namespace DeviceManager.devicelist
{
    public partial class DeviceItem : UserControl
    {
        public DeviceItem()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * ADC calibration service page whose code only builds its XAML layout; it is constructed with the
 * page switch, as DebugInformation does for each service page.
 */
using Plugin;
using STHControls.component;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace R3X_1_0_0.pages.debug
{
    /// <summary>
    /// Interaction logic for ServiceADCCalibration.xaml
    /// </summary>
    public partial class ServiceADCCalibration : UserControl, IComponentConnector
    {
        public ServiceADCCalibration(IPageSwitch pageSwitch)
        {
            InitializeComponent();
        }
    }
}

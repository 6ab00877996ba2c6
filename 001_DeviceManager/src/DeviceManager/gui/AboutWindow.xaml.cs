using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using STHControls.component;

namespace DeviceManager.gui
{
    /// <summary>
    /// The program's name (with its instance), version, build date and program folder.
    /// </summary>
    public partial class AboutWindow : ExtendedWindow
    {
        public AboutWindow(Dictionary<string, string> data, ResourceDictionary dict, string buildDate, double scale)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(dict);
            this.windowGrid.LayoutTransform = new ScaleTransform(scale, scale);

            this.productName.Text = ApplicationData.WindowName;
            this.version.Content = Version.VERSION.ToString();
            this.buildDate.Content = buildDate;
            this.appDir.Content = data["app_dir"];
        }
    }
}

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using R3X_1_0_0.util;
using STHControls.control;

namespace R3X_1_0_0.pages
{
    /// <summary>
    /// A page of configuration values: every value of the device's configuration whose path starts with one of the
    /// given prefixes, as a data component of the device's provider ("default"), under a heading per group.
    /// </summary>
    public class ConfigPage : UserControl
    {
        public ConfigPage(params string[] prefixes)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            string group = null;
            foreach (string key in ReflectionHelper.analyse(DeviceInterface.Device.config).Keys.Where(k => prefixes.Any(k.StartsWith)))
            {
                string parent = key.Substring(0, key.LastIndexOf('.'));
                if (parent != group)
                {
                    group = parent;
                    int index;
                    string heading = StringResource.getString(StringResource.getKey(parent));
                    if (int.TryParse(parent.Substring(parent.LastIndexOf('.') + 1), out index))
                        heading += " " + (index + 1);
                    panel.Children.Add(new TextBlock { Text = heading, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 10, 0, 4) });
                }
                panel.Children.Add(new DataComponent(key, StringResource.getKey(key)));
            }
            Content = panel;
        }
    }
}

using System;
using System.Windows.Controls;

namespace R3X_1_0_0
{
    /// <summary>
    /// Build stand-in for R3XFrame while R3XFrame.xaml(.cs) is left out of R3X.csproj (its toolbar, pages and windows
    /// come with issues 12-14); DeviceInterface, which R3XDevice and StringResource use, names it.
    /// Delete this file together with R3X.csproj's Remove lines for R3XFrame.
    /// </summary>
    public class R3XFrame : UserControl
    {
        public void connect()
        {
            throw new NotSupportedException("R3XFrame is not built yet (issue 12)");
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DeviceRecovery.util {

  /** access to the resources built into this plug-in. */
  public class UITool {
    static string assemblyName = "DeviceRecovery";

    public static void setAssemblyName() {
      assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
    }

    /** component URI of a resource of this plug-in, e.g. res\lang\english.xaml. */
    public static Uri getResourceURI(string relativePath) {
      return new Uri("/" + assemblyName + ";component/" + relativePath.Replace('\\', '/'), UriKind.Relative);
    }

    public static string getStringResource(string name) {
      using(StreamReader reader = new StreamReader(System.Windows.Application.GetResourceStream(getResourceURI(name)).Stream)) {
        return reader.ReadToEnd();
      }
    }

    public static ImageSource getImageResource(string name) {
      return new BitmapImage(new Uri("pack://application:,,," + getResourceURI(name).OriginalString));
    }
  }
}

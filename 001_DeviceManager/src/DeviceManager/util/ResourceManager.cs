using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using STHControls.util;

namespace DeviceManager.util {
  public class ResourceManager {

    public static ImageSource getImageResource(string psResourceName) {
      return UITool.getImageResource(psResourceName);
    }

    public static BitmapSource getBitmapResource(string psResourceName) {
      return UITool.getBitmapResource(psResourceName);
    }

    public static string getStringResource(string psResourceName) {
      return UITool.getStringResource(psResourceName);
    }

  }

}

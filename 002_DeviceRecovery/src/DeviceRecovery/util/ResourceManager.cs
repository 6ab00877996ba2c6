/*
 * Gives static, name-based lookups for image and string resources, each forwarding unchanged to
 * the matching UITool method.
 */
using System.Windows.Media;

namespace DeviceRecovery.util {
  public class ResourceManager {
    public static ImageSource getImageResource(string psResourceName) {
      return UITool.getImageResource(psResourceName);
    }

    public static string getStringResource(string psResourceName) {
      return UITool.getStringResource(psResourceName);
    }

  }
}

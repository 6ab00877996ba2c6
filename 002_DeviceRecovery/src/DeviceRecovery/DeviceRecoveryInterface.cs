/*
 * Connects the device recovery tool to a plugin host. registerTool stores the host, points the
 * error log at the host's user data folder, loads the language dictionary for the host locale,
 * reads the UI scale and adds one menu item. handle returns this object only for that item and
 * records it as the shared instance. getWindow hands out one MainFrame until fireFinishEvent
 * raises Finished and clears both the frame and the subscribers. Everything is static, so handle
 * must run before fireFinishEvent.
 */
using System.Windows;
using DeviceRecovery.util;
using Plugin.tool;

namespace DeviceRecovery {

  public class DeviceRecoveryInterface:IPluginTool, IPluginToolResult {
    public static IPluginToolManager launcher;
    public static DeviceRecoveryInterface instance;

    public static ResourceDictionary dict = null;
    public static MainFrame mainFrame = null;
    public static double scale = 1.0;

    #region IPluginTool

    public void registerTool(IPluginToolManager launcher) {
      DeviceRecoveryInterface.launcher = launcher;
      ErrorLogger.setPath(System.IO.Path.Combine(launcher.getData()["user_data_dir"], "Logfiles\\"));
      UITool.setAssemblyName();
      dict = new ResourceDictionary();
      dict.Source = UITool.getResourceURI(@"res\lang\" + launcher.getData()["locale"] + ".xaml");
      // The host gives the scale as a percentage, so "150" becomes a factor of 1.5.
      scale = System.Convert.ToDouble(launcher.getData()["scale"]) / 100;
      //Register menu item
      launcher.addToolMenuItem("device_recovery", StringResource.getResourceString("NAME"));
    }

    public IPluginToolResult handle(string menuitem) {
      if(menuitem == "device_recovery") {
        instance = this;
        return this;            //We have no config option, so make it ready for use
      } else {
        return null;
      }
    }
    #endregion

    #region IPluginToolResult
    public System.Windows.Controls.UserControl getWindow() {
      // Clearing mainFrame in fireFinishEvent is what lets the next getWindow build a fresh frame.
      if(mainFrame == null) {         //Create only new instance if the old one was closed (to prevent open the dialog multiple times)
        mainFrame = new MainFrame();
      }
      return mainFrame;
    }

    public string getName() {
      return StringResource.getResourceString("NAME");
    }

    public event System.EventHandler Finished;
    public static void fireFinishEvent() {
      if(instance.Finished != null) {
        instance.Finished(instance, System.EventArgs.Empty);
      }
      mainFrame = null;
      // Dropping the subscribers stops a handler from firing again for a window opened later.
      instance.Finished = null;
    }
    #endregion
  }
}

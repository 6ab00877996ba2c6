using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using Plugin.tool;
using Plugin.device;


using DeviceManager.communication;
using DeviceManager.gui.content;
using DeviceManager.settings;
using DeviceManager.remotedesktop.filetransfer;
using STHControls;
using STHControls.style;
using STHControls.util;

namespace DeviceManager {
  public partial class MainWindow : System.Windows.Window {
    public NoBorderWindowResizeHandler windowHandler;

    public MainWindow() {
      InitializeComponent();
      windowHandler = new NoBorderWindowResizeHandler(this, new UIElement[] { content.header, content.headerTabContour, content.applicationTitle, content.headerDesign1 }, new UIElement[] { content.lblConnectedDevice, content.manualGrid, content.btnMenu, content.btnClose });
      windowHandler.PositionSaver = new FramePositionSaver(this, ApplicationData.RegistryPath, 1000, 820);
      
      Loaded += OnLoaded;
    }
    
    private void OnLoaded(object sender, RoutedEventArgs e) {
      Loaded -= OnLoaded;
      content.init(this, true);
    }

  }

}

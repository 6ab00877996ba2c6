using System.Windows;

using DeviceManager.communication;
using STHControls.util;

namespace DeviceManager {
  public partial class FullscreenWindow : System.Windows.Window {
    
    public FullscreenWindow() {
      InitializeComponent();
      WindowState = WindowState.Maximized;
      WindowStyle = System.Windows.WindowStyle.None;
      
      Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e) {
      Loaded -= OnLoaded;
      content.init(this, true);
    }
            
  }
  
}

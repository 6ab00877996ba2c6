using System;
using System.CodeDom.Compiler;
using System.Media;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

using DeviceManager.communication;
using DeviceManager.remotedesktop.filetransfer;
using DeviceManager.util;

namespace DeviceManager {
  class Program {

    static Window mainwindow;

    // The Main() method is the entry point of the application.
    [STAThreadAttribute]
    [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public static void Main(string[] cmdline) {
      AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEvent;
      AssemblyResolver.init();
      runApplication(cmdline);      
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void runApplication(string[] cmdline) {

      string filebroker = findoption(cmdline, "-filebroker=");
      if (!String.IsNullOrEmpty(filebroker)) {
        // If this call was made, this instance of the application is nothing but a filebroker.
        // It will kill itself as soon as the parentprocess is dead
        FileBrokerServer.run(filebroker);
        return;
      }
      
      // Check, if the application already runs somewhere
      
      ApplicationData.setInstanceName(findoption(cmdline, "-instance="));
      
      bool createdNew;
      Mutex configMutex = new Mutex(true, ApplicationData.WindowName, out createdNew);
      if (!createdNew) {
        UITool.SetForegroundWindow(UITool.FindWindowByCaption(IntPtr.Zero, ApplicationData.WindowName));
        configMutex.Close();
        return;
      }
      
      COMPortInfo.startBackgroundCaching();
      
      string fullscreen = Registry.CurrentUser.CreateSubKey(ApplicationData.RegistryPath).GetValue("Fullscreen", "false").ToString();
      
      if (fullscreen == "true") {
        
        FullscreenWindow wnd = new FullscreenWindow();
        mainwindow = wnd;
        wnd.Title = ApplicationData.WindowName;
        wnd.ShowDialog();
      }
      else {
      
        MainWindow wnd = new MainWindow();
        mainwindow = wnd;
        wnd.Title = ApplicationData.WindowName;
        wnd.ShowDialog();
      }
      configMutex.Close();
    }
    
    
    
    // Die Fehlermeldungen des UserInterface-Prozesses abfangen und ins Logfile schreiben
    private static void UnhandledExceptionEvent(Object sender, UnhandledExceptionEventArgs args)
    {
      ErrorLogger.write((Exception)args.ExceptionObject);
    }    
    
    // Checking for startup options and returning the option's value
    private static string findoption(string[] args, string name) {   
      
      foreach (string arg in args) {
        if (arg.StartsWith(name)) {
          return arg.Substring(name.Length);
        }
      }      
      return "";
    }   
            
  }
  
}

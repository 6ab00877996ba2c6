// Stand-in for the vendor's control library (STHControls), which is not in the repository: shows and hides the
// Windows touch keyboard (TabTip).
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace STHControls.util
{
    public class SoftKeyboard
    {
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CLOSE = 0xF060;
        private const string KEYBOARD_WINDOW_CLASS = "IPTip_Main_Window";

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>True when a touch screen is attached.</summary>
        public static bool HasTouchInput()
        {
            foreach (TabletDevice device in Tablet.TabletDevices)
            {
                if (device.Type == TabletDeviceType.Touch) return true;
            }
            return false;
        }

        /// <summary>Opens the touch keyboard; without force only where a touch screen is attached.</summary>
        public void ShowTouchKeyboard(bool force)
        {
            if (!force && !HasTouchInput()) return;
            // TabTip is 64 bit on a 64 bit Windows: take the native Common Files folder, also from a 32 bit process.
            string commonFiles = Environment.GetEnvironmentVariable("CommonProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            try
            {
                Process.Start(Path.Combine(commonFiles, @"microsoft shared\ink\TabTip.exe"));
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>Closes the touch keyboard if it is open.</summary>
        public void HideTouchKeyboard()
        {
            IntPtr keyboard = FindWindow(KEYBOARD_WINDOW_CLASS, null);
            if (keyboard != IntPtr.Zero)
            {
                PostMessage(keyboard, WM_SYSCOMMAND, (IntPtr)SC_CLOSE, IntPtr.Zero);
            }
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using DeviceManager.remotedesktop.messages;

namespace DeviceManager.remotedesktop {

  /// <summary>
  /// Windows only (user32, gdi32, GDI+): the primary screen that RemoteDesktop shares, its cursor, and the keyboard and
  /// mouse input injected through SendInput.
  /// </summary>
  internal static class DesktopNative {
    private const int HORZRES = 8, VERTRES = 10, BITSPIXEL = 12, LOGPIXELSX = 88, LOGPIXELSY = 90;
    private const uint INPUT_MOUSE = 0, INPUT_KEYBOARD = 1;
    private const uint KEYEVENTF_KEYUP = 0x0002;
    private const uint MOUSEEVENTF_MOVE = 0x0001, MOUSEEVENTF_WHEEL = 0x0800, MOUSEEVENTF_ABSOLUTE = 0x8000;
    // MOUSEEVENTF_LEFTDOWN, _RIGHTDOWN, _MIDDLEDOWN by MousePressMessage.BUTTON; each ..UP is the next bit
    private static readonly uint[] BUTTON_DOWN = { 0x0002, 0x0008, 0x0020 };

    [StructLayout(LayoutKind.Sequential)]
    private struct MOUSEINPUT {
      public int dx, dy;
      public uint mouseData, dwFlags, time;
      public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct KEYBDINPUT {
      public ushort wVk, wScan;
      public uint dwFlags, time;
      public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct INPUTUNION {
      [FieldOffset(0)] public MOUSEINPUT mi;
      [FieldOffset(0)] public KEYBDINPUT ki;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct INPUT {
      public uint type;
      public INPUTUNION u;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT {
      public int x, y;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    [DllImport("gdi32.dll")]
    private static extern int GetDeviceCaps(IntPtr hdc, int index);
    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT point);
    [DllImport("user32.dll")]
    private static extern uint SendInput(uint count, INPUT[] inputs, int size);

    public static DesktopInfoMessage screenInfo() {
      IntPtr dc = GetDC(IntPtr.Zero);
      try {
        return new DesktopInfoMessage() {
          bitsperpixel = GetDeviceCaps(dc, BITSPIXEL),
          width = GetDeviceCaps(dc, HORZRES),
          height = GetDeviceCaps(dc, VERTRES),
          dpiX = GetDeviceCaps(dc, LOGPIXELSX),
          dpiY = GetDeviceCaps(dc, LOGPIXELSY)
        };
      }
      finally {
        ReleaseDC(IntPtr.Zero, dc);
      }
    }

    /// <summary>The pixels of the screen's top left width x height, 0xAARRGGBB, rows top down.</summary>
    public static int[] capture(int width, int height) {
      using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb)) {
        using (Graphics graphics = Graphics.FromImage(bitmap)) {
          graphics.CopyFromScreen(0, 0, 0, 0, bitmap.Size);
        }
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        int[] pixels = new int[width * height];
        Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
        bitmap.UnlockBits(data);
        return pixels;
      }
    }

    public static void cursor(out int x, out int y) {
      GetCursorPos(out POINT point);
      x = point.x;
      y = point.y;
    }

    public static void key(int virtualKey, bool up) {
      send(new INPUT() { type = INPUT_KEYBOARD, u = new INPUTUNION() { ki = new KEYBDINPUT() { wVk = (ushort)virtualKey, dwFlags = up ? KEYEVENTF_KEYUP : 0 } } });
    }

    /// <summary>Moves the cursor to pixel (x, y) of a screen of width x height.</summary>
    public static void mouseMove(int x, int y, int width, int height) {
      mouse(x * 65535 / Math.Max(width - 1, 1), y * 65535 / Math.Max(height - 1, 1), 0, MOUSEEVENTF_MOVE | MOUSEEVENTF_ABSOLUTE);
    }

    /// <summary>button: MousePressMessage.BUTTON; other values are ignored.</summary>
    public static void mouseButton(int button, bool up) {
      if (button >= 1 && button <= BUTTON_DOWN.Length) {
        mouse(0, 0, 0, up ? BUTTON_DOWN[button - 1] << 1 : BUTTON_DOWN[button - 1]);
      }
    }

    /// <summary>delta: the wheel's turn, 120 a notch, positive away from the user.</summary>
    public static void wheel(int delta) {
      mouse(0, 0, unchecked((uint)delta), MOUSEEVENTF_WHEEL);
    }

    private static void mouse(int dx, int dy, uint data, uint flags) {
      send(new INPUT() { type = INPUT_MOUSE, u = new INPUTUNION() { mi = new MOUSEINPUT() { dx = dx, dy = dy, mouseData = data, dwFlags = flags } } });
    }

    private static void send(INPUT input) {
      SendInput(1, new[] { input }, Marshal.SizeOf(typeof(INPUT)));
    }
  }
}

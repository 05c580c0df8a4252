/*
 * Starts the app as a single instance guarded by a named mutex, marks the process DPI-aware on OS
 * major version 6 or later, reads an optional debug argument and refreshes the notification area.
 * It then runs DemoForm inside a CustomApplicationContext. The remaining user32 imports serve the
 * tray refresh, which finds the tray toolbar windows and sends them simulated mouse moves.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace RaldeLia
{
  internal static class Program
  { 
    /// <summary>
    /// Kept static so the owned mutex stays referenced for the life of the process, while a second
    /// instance sees createdNew as false.
    /// </summary>
    static Mutex mutex;

    [DllImport("user32.dll", SetLastError = false)]
    private static extern bool SetProcessDPIAware();

    public struct RECT
    {
      public int left;
      public int top;
      public int right;
      public int bottom;
    }

    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName); // Defined in winuser.h

    [DllImport("user32.dll")]
    public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

    [DllImport("user32.dll")]
    public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

    [STAThread]
    static void Main()
    {
      mutex = new Mutex(true, "RaldeLia", out bool createdNew);
      if (!createdNew)
        return; // Early Exit, will allow for system to release DLL
      if (Environment.OSVersion.Version.Major >= 6) SetProcessDPIAware();

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      // args[0] is the program path, so only the first real argument is checked, ignoring case:
      // "Debug" or "DEBUG" both enable debug.
      var args = Environment.GetCommandLineArgs();
      bool debug = false;
      if (args != null && args.Length > 1)
      {
        debug = args[1].ToLower() == "debug";
      }
      RefreshSysTray();

      Application.ThreadException += Application_ThreadException;

      Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

      Application.Run(new CustomApplicationContext(new DemoForm(debug)));
    }

    private static void RefreshSysTray()
    {
      // Need to refresh the entire tray due to it not updating the transparent icons
      IntPtr systray = FindWindowEx(FindWindowEx(FindWindow("Shell_TrayWnd", null), IntPtr.Zero, "TrayNotifyWnd", null), IntPtr.Zero, "SysPager", null);
      // Walks the taskbar window tree: Shell_TrayWnd, then TrayNotifyWnd, then SysPager, then the
      // ToolbarWindow32 titled Notification Area.
      IntPtr frame = FindWindowEx(systray, IntPtr.Zero, "ToolbarWindow32", "Notification Area");

      if (frame == IntPtr.Zero) // Windows 11
      {
        frame = FindWindowEx(systray, IntPtr.Zero, "ToolbarWindow32", "User Promoted Notification Area");
        // On this layout the overflow flyout's toolbar is refreshed in addition to the promoted
        // area.
        RefreshTrayArea(FindWindowEx(FindWindow("NotifyIconOverflowWindow", null), IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area"));
      }
      RefreshTrayArea(frame);

    }
    /// <summary>
    /// Sends a WM_MOUSEMOVE to every point of a 5-pixel grid over the window's client area. lParam
    /// packs y in the high word and x in the low word, so x 10 and y 20 give (20 &lt;&lt; 16) + 10
    /// = 1310730.
    /// </summary>
    private static void RefreshTrayArea(IntPtr windowHandle)
    {
      const uint WM_MOUSEMOVE = 0x0200;

      GetClientRect(windowHandle, out RECT rect);
      Trace.WriteLine("rect:  " + (rect.left) + "|" + (rect.top) + "|" + (rect.right) + "|" + (rect.bottom));

      for (var x = 0; x < rect.right; x += 5)
      {
        for (var y = 0; y < rect.bottom; y += 5)
        {
          SendMessage(windowHandle, WM_MOUSEMOVE, 0, ((y << 16) + x));
        }
      }
    }

    private static void Application_ApplicationExit(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Unhandled UI-thread exceptions are only traced here.
    /// </summary>
    private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
      Trace.WriteLine(e.Exception);
    }
  }
}

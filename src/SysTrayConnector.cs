/*
 * Declares the managed view of the native tray DLL: cdecl entry points to initialize it, read its
 * version, register a message callback and write a debug log line, plus the callback's delegate
 * type. DemoForm calls Initialize, GetVersion and RegisterCallback in that order.
 */
using System;
using System.Runtime.InteropServices; 

namespace RaldeLia
{
  internal static class SysTrayConnector
  {
    #region Structures
    /// <summary>
    /// Levels for the Level argument of BriviLia_DebugLog_Func, from debug up to the most severe.
    /// </summary>
    public enum FES_DEBUG_LEVELS
    {
      FES_LOG_DEBUG = 0x0,
      FES_LOG_INFO = 0x1,
      FES_LOG_WARNING = 0x2,
      FES_LOG_ERROR = 0x3,
      FES_LOG_NUCLEAR = 0x4
    }
    #endregion
    #region Delegates
    /// <summary>
    /// Implemented by DemoForm.MessageFunction. The content arrives as a pointer plus a byte count,
    /// and MessageFunction copies it out before returning.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate byte BriviLia_Message_Func(
        Byte Request,
        Byte WindowType,
        System.UInt32    WindowTimeout,
        System.UInt32 WindowHandle,
        IntPtr WindowContentBuffer, /* HTML content  */
        System.UInt32 WindowContentBufferSize

    );
    #endregion

    [DllImport("PelneVanSysTrayDll.dll", EntryPoint = "BriviLia_Initialize", CallingConvention = CallingConvention.Cdecl)]
    public static extern byte BriviLia_Initialize_Func();

    [DllImport("PelneVanSysTrayDll.dll", EntryPoint = "BriviLia_RegisterCallback", CallingConvention = CallingConvention.Cdecl)]
    public static extern byte BriviLia_RegisterCallback_Func(BriviLia_Message_Func MessageFunction);

    // Provides the DLLs version in Major, minor, revision, build, and hash
    [DllImport("PelneVanSysTrayDll.dll", EntryPoint = "BriviLia_GetVersion", CallingConvention = CallingConvention.Cdecl)]
    public static extern byte BriviLia_GetVersion_Func(
         out UInt32 MajorVersion,
         out UInt32 MinorVersion,
         out UInt64 Revision,
         out UInt64 Build,
         out UInt32 CommitHash
        );
    [DllImport("PelneVanSysTrayDll.dll", EntryPoint = "BriviLia_DebugLog", CallingConvention = CallingConvention.Cdecl)]
    public static extern byte BriviLia_DebugLog_Func(in UInt32 Level, in byte Message
        );
  }
}

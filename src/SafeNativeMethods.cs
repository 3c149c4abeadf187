/*
 * Declares Windows API functions and one function from a separate native DLL for use by the rest
 * of the program. App uses these imports to load the language DLL and read its string, and to
 * signal an existing instance's window. TRMCLog forwards a text line to the native view function
 * under a fixed application name.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using RENVEBEX.Base;

namespace RENVEBEX
{
    /// <summary>
    /// 使用平台内核Windows API的类
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class SafeNativeMethods
    {

        [DllImport("PCHMAppComDT.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OutPutView(string lpstrAppName, string lpstrView);
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        internal static extern UInt32 GetPrivateProfileString(string section, string key, string def, StringBuilder retval, int size, string filePath);

        /// <summary>
        /// The entry point is bound to LoadLibraryA, so the library name is passed as an ANSI
        /// string.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryA")]
        internal static extern IntPtr LoadLibrary(string sLibName);

        [DllImport("kernel32.dll")]
        internal static extern Int32 FreeLibrary(IntPtr hLib);

        /// <summary>
        /// Bound to LoadStringA, so the buffer is filled with ANSI text that is converted into the
        /// StringBuilder.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LoadStringA", CharSet = CharSet.Ansi)]
        internal static extern Int32 LoadString(IntPtr hLib, UInt32 resID, StringBuilder buf, Int32 bufSize);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        internal static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        internal static extern int SendMessage(IntPtr wnd, int msg, IntPtr wP, IntPtr lP);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        internal static extern int PostMessage(IntPtr wnd, int msg, IntPtr wP, IntPtr lP);
        /// <summary>
        /// Any exception from the native call, such as the DLL not being found, is logged and
        /// swallowed, so a failure here does not interrupt startup or shutdown.
        /// </summary>
        public static void TRMCLog(string lpstrView)
        {
            try
            {
                OutPutView("Solvimex Recovery Media Creator", lpstrView);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
    }
}

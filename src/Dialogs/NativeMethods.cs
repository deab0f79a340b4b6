/*
 * Reaches the HTML document of a browser window in another process: documentFromDOM searches that
 * process's windows for an Internet Explorer_Server child, sends it the registered
 * WM_HTML_GETOBJECT message, and turns the answer into a COM object with ObjectFromLresult.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using mshtml;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Win32 calls of the client id browser.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// SMTO_ABORTIFHUNG makes SendMessageTimeout return at once instead of waiting when the
        /// target window's thread is hung.
        /// </summary>
        private const uint SmtoAbortIfHung = 0x0002;
        /// <summary>
        /// The interface id that ObjectFromLresult is asked for.
        /// </summary>
        private static Guid s_htmlDocumentIid = new Guid("626FC520-A41E-11CF-A731-00A0C9082637");

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetWindowText(IntPtr hWnd, string text);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out IntPtr result);

        [DllImport("oleacc.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object ObjectFromLresult(IntPtr result, [MarshalAs(UnmanagedType.LPStruct)] Guid iid, IntPtr wParam);

        /// <summary>
        /// The document shown by the Internet Explorer window of a process, or null when it has
        /// none.
        /// </summary>
        internal static IHTMLDocument3 documentFromDOM(uint processId)
        {
            IntPtr server = IntPtr.Zero;
            // Each callback returns false once a server window is found, which stops its
            // enumeration; the outer one checks server too, so no further windows are searched.
            EnumWindows((window, unused) =>
            {
                uint windowProcessId;
                GetWindowThreadProcessId(window, out windowProcessId);
                // Only top-level windows of the given process have their children searched.
                if (windowProcessId == processId)
                {
                    EnumChildWindows(window, (child, none) =>
                    {
                        StringBuilder className = new StringBuilder(256);
                        GetClassName(child, className, className.Capacity);
                        // Exact, case-sensitive match on the class name; the first matching child
                        // is kept.
                        if (className.ToString() == "Internet Explorer_Server")
                        {
                            server = child;
                        }

                        return server == IntPtr.Zero;
                    }, IntPtr.Zero);
                }

                return server == IntPtr.Zero;
            }, IntPtr.Zero);

            if (server == IntPtr.Zero)
            {
                return null;
            }

            IntPtr result;
            // The message id is registered by name, so it is the same in every process; the call
            // waits at most 1000 milliseconds, and a zero result gives null below.
            SendMessageTimeout(server, RegisterWindowMessage("WM_HTML_GETOBJECT"), IntPtr.Zero, IntPtr.Zero, SmtoAbortIfHung, 1000, out result);
            // With PreserveSig = false, a failing HRESULT from ObjectFromLresult throws; an object
            // without IHTMLDocument3 becomes null through as.
            return result == IntPtr.Zero ? null : ObjectFromLresult(result, s_htmlDocumentIid, IntPtr.Zero) as IHTMLDocument3;
        }
    }
}

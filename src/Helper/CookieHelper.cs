/*
 * Reads the cookies the Windows cookie store holds for an address through wininet and puts them in
 * a CookieContainer.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Telbeno.Lmo.Helper
{
    public static class CookieHelper
    {
        private const int InternetCookieHttpOnly = 0x2000;

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, int flags, IntPtr reserved);

        /// <summary>
        /// The cookies that the browser control holds for an address, from the Windows cookie
        /// store.
        /// </summary>
        public static CookieContainer GetUriCookieContainer(Uri uri)
        {
            int size = 0;
            // This first call passes no buffer and only learns the size the buffer needs; a false
            // return throws a Win32Exception with the error code that SetLastError = true keeps.
            if (!InternetGetCookieEx(uri.ToString(), null, null, ref size, InternetCookieHttpOnly, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            StringBuilder cookieData = new StringBuilder(size);
            if (!InternetGetCookieEx(uri.ToString(), null, cookieData, ref size, InternetCookieHttpOnly, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            CookieContainer cookies = new CookieContainer();
            // The store returns "a=1; b=2"; SetCookies splits on commas, so the replacement yields
            // two cookies, a and b, bound to uri.
            cookies.SetCookies(uri, cookieData.ToString().Replace(';', ','));
            return cookies;
        }
    }
}

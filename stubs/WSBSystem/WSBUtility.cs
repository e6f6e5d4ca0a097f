// Stand-in for the host program's utility library (namespace WSBUtility): log levels, string
// replacement and the one Win32 call that the scan windows make.
using System;
using System.Runtime.InteropServices;

namespace WSBUtility
{
    public enum LOG_LEVEL
    {
        LOG_DEBUG,
        LOG_NORMAL,
        CC_LOG_DEBUG,
        TEST,
        DEBUG,
        WARN,
        WARNING,
        ERROR,
        FATAL,
    }

    public static class WSUtility
    {
        /// <summary>
        /// Replaces every occurrence of strFrom in strText; a null text stays null.
        /// </summary>
        public static void ReplaceString(string strFrom, string strTo, ref string strText)
        {
            if (strText != null)
                strText = strText.Replace(strFrom, strTo);
        }
    }

    public static class Win32
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        internal static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}

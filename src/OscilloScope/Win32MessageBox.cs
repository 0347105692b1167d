using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace CyleMex.OscilloScope
{
    public static class Win32MessageBox
    {
        /// <summary>
        /// CharSet.Unicode binds the W entry point, MessageBoxExW, so the strings go to it as
        /// UTF-16 with no ANSI conversion.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int MessageBoxEx(IntPtr hWnd, string text, string caption, uint type, ushort languageId);

        /// <summary>
        /// user32 MessageBoxEx: WPF's button and image values are the MB_ flags, its results the ID values.
        /// </summary>
        public static MessageBoxResult Show(IntPtr owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, short languageId)
        {
            return (MessageBoxResult)MessageBoxEx(owner, text, caption, (uint)button | (uint)icon, (ushort)languageId);
        }
    }
}

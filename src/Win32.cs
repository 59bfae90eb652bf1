/*
 * Holds the extended-style constants and the user32 calls MainWindow uses to read and rewrite a
 * window's extended style.
 */
using System;
using System.Runtime.InteropServices;

namespace FenroVia
{
    internal static class Win32
    {
        /// <summary>
        /// Index -20 selects the extended style in GetWindowLong and SetWindowLong.
        /// </summary>
        public const int GWL_EXSTYLE =
            -20;

        public const int WS_EX_TOOLWINDOW =
            0x00000080;

        public const int WS_EX_LAYERED =
            0x00080000;

        public const int WS_EX_TRANSPARENT =
            0x00000020;

        public const int WS_EX_NOACTIVATE =
            0x08000000;

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(
            IntPtr hWnd,
            int nIndex);

        /// <summary>
        /// This sets the whole value, so callers read the current style first and add bits with OR
        /// to keep the existing ones.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(
            IntPtr hWnd,
            int nIndex,
            int dwNewLong);
    }
}

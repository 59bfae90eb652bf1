/*
 * Limits the program to one running copy per user and executable path through a named mutex. A
 * later launch broadcasts the close message, then waits for the running copy to exit and free the
 * mutex, taking ownership if it does. The registered message IDs are shared with MainWindow's
 * hook, which closes or shows the window when they arrive.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace FenroVia
{
    internal static class SingleInstance
    {
        private static Mutex? _mutex;

        /// <summary>
        /// Every process that registers the same string gets the same ID, which is how separate
        /// instances agree on it.
        /// </summary>
        private static readonly int WM_SHOWME =
            RegisterWindowMessage("FENROVIA_SHOWME");
        private static readonly int WM_CLOSEME =
            RegisterWindowMessage("FENROVIA_CLOSEME");

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(
            string lpString);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(
            IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam);

        /// <summary>
        /// The name combines the user name with a hex SHA-256 of the assembly path, so copies at
        /// different paths or under different users do not block each other.
        /// </summary>
        private static readonly string MutexName =
            "FENROVIA_" +
            $"{Environment.UserName}_" +
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
                Assembly.GetExecutingAssembly().Location)));

        public static bool IsOwner
        {
            get; private set;
        }

        public static bool Initialize()
        {
            _mutex = new Mutex(
                true,
                MutexName,
                out bool created);

            IsOwner = created;

            if (created)
                return true;

            // 0xffff is HWND_BROADCAST, so every top-level window receives this, and only windows
            // that hook this ID act on it.
            PostMessage(
                new IntPtr(0xffff),
                WM_CLOSEME,
                IntPtr.Zero,
                IntPtr.Zero);

            try
            {
                // Waits up to five seconds for the old owner to close. On timeout it returns false
                // and App exits.
                if (_mutex.WaitOne(
                        TimeSpan.FromSeconds(5)))
                {
                    IsOwner = true;
                    return true;
                }
            }
            catch (AbandonedMutexException)
            {
                IsOwner = true;
                return true;
            }

            return false;
        }

        public static void Release()
        {
            // Only the thread that acquired the mutex may release it.
            _mutex?.ReleaseMutex();
        }

        public static int ShowMessage
            => WM_SHOWME;

        public static int CloseMessage
            => WM_CLOSEME;
    }
}

/*
 * Makes sure only one copy runs before anything else starts, and exits the process if it cannot
 * take ownership. It then creates a logs folder beside the executable and loads the log4net
 * settings from that folder. On exit it releases the single-instance mutex. DesktopHost moves a
 * given window under the desktop's WorkerW host so it sits with the desktop instead of among
 * normal windows. MainWindow calls it once the overlay styles are set.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using log4net;

namespace FenroVia
{
    public partial class App : Application
    {
        public App()
        {
            // This check runs first, so a process that loses the instance check exits before
            // logging is configured or any window is created.
            if (!SingleInstance.Initialize())
            {
                Environment.Exit(0);
            }

            string dir = AppDomain.CurrentDomain.BaseDirectory;

            // CreateDirectory does nothing when the folder already exists, so later starts do not
            // fail here.
            Directory.CreateDirectory(
                Path.Combine(dir, "logs"));

            log4net.Config.XmlConfigurator.Configure(
                new FileInfo(
                    Path.Combine(dir, "log4net.config")));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SingleInstance.Release();
            base.OnExit(e);
        }
    }

    internal static class DesktopHost
    {
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(
            string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindowEx(
            IntPtr parent, IntPtr child,
            string className, string window);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(
            IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(
            IntPtr hWnd, int Msg,
            IntPtr wParam, IntPtr lParam,
            SendMessageTimeoutFlags flags,
            int timeout, out IntPtr lpdwResult);

        private const int WM_SPAWN_WORKER = 0x052C;

        private enum SendMessageTimeoutFlags
        {
            SMTO_NORMAL = 0
        }

        public static void AttachToDesktop(IntPtr hwnd)
        {
            // Sending this message to Progman asks the shell to create its WorkerW windows. The
            // 100 ms timeout stops a busy shell from stalling startup, and the result is
            // discarded.
            IntPtr progman = FindWindow("Progman", null);

            SendMessageTimeout(
                progman,
                WM_SPAWN_WORKER,
                IntPtr.Zero,
                IntPtr.Zero,
                SendMessageTimeoutFlags.SMTO_NORMAL,
                100,
                out _);

            IntPtr workerw = IntPtr.Zero;

            // Walks the top-level WorkerW windows in turn, passing the previous match as the start
            // point, and picks the first one that holds SHELLDLL_DefView. If none matches,
            // FindWindowEx eventually returns zero, the loop ends and the window keeps its parent.
            do
            {
                workerw = FindWindowEx(
                    IntPtr.Zero,
                    workerw,
                    "WorkerW",
                    null);

                if (FindWindowEx(
                        workerw,
                        IntPtr.Zero,
                        "SHELLDLL_DefView",
                        null) != IntPtr.Zero)
                {
                    SetParent(hwnd, workerw);
                    break;
                }

            } while (workerw != IntPtr.Zero);
        }
    }
}

/*
 * Shows a strip of currency and gold prices as a click-through overlay attached to the desktop,
 * refreshed every minute. On load, the owning instance first runs the updater, then sets the
 * window styles, reparents the window and positions it before the first fetch. Each refresh
 * rebuilds the panel from new rates and compares every price with the one kept in prev to pick an
 * arrow icon. A window-procedure hook answers the show and close messages another instance can
 * post.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using log4net;
using Application = System.Windows.Application;

namespace FenroVia
{
    public partial class MainWindow : Window
    {
        private static readonly ILog Log =
            LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod()!
                    .DeclaringType!);

        /// <summary>
        /// Fires on the UI thread. It is started in the constructor, so it can tick before Loaded
        /// has finished setup.
        /// </summary>
        private readonly DispatcherTimer timer =
            new()
            {
                Interval = TimeSpan.FromMinutes(1)
            };

        /// <summary>
        /// Last price per key across refreshes. It starts empty, so the first refresh shows no
        /// arrows.
        /// </summary>
        private readonly Dictionary<string, decimal> prev =
            new();

        private HwndSource? _source;

        public MainWindow()
        {
            InitializeComponent();

            Loaded += async (_, _) =>
            {
                if (!SingleInstance.IsOwner)
                    return;

                // This runs before the window is styled. When a newer version is installed, the
                // updater exits the process and the rest of this handler never runs.
                await Updater.CheckAndUpdateAsync();

                // The style change and reparenting need the native handle, which exists once
                // Loaded fires.
                MakeOverlay();

                DesktopHost.AttachToDesktop(
                    new WindowInteropHelper(this).Handle);

                // Position reads ActualWidth and ActualHeight, so it has to run after layout.
                Position();
                await Refresh();
            };

            timer.Tick += async (_, _) => await Refresh();
            timer.Start();
        }

        private IntPtr WndProc(
            IntPtr hwnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            // The return value is always zero. handled only tells WPF to stop passing the message
            // on.
            if (msg == SingleInstance.ShowMessage)
            {
                Dispatcher.Invoke(BringToFront);
                handled = true;
            }

            if (msg == SingleInstance.CloseMessage)
            {
                Dispatcher.Invoke(Close);
                handled = true;
            }

            return IntPtr.Zero;
        }

        private void BringToFront()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;

            Show();
            Activate();

            // Switching Topmost on and then off raises the window above others once without
            // pinning it there.
            Topmost = true;
            Topmost = false;

            Focus();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The HwndSource only exists after source initialization. Without this hook, posted
            // show or close messages would never reach WndProc.
            _source =
                PresentationSource.FromVisual(this) as HwndSource;

            _source?.AddHook(WndProc);
        }

        private void MakeOverlay()
        {
            var hwnd =
                new WindowInteropHelper(this).Handle;

            int ex = Win32.GetWindowLong(
                hwnd,
                Win32.GWL_EXSTYLE);

            // Adds bits to the current style: the tool window flag keeps the window off the
            // taskbar and Alt+Tab, layered plus transparent lets mouse input pass through, and
            // no-activate keeps it from taking focus.
            Win32.SetWindowLong(
                hwnd,
                Win32.GWL_EXSTYLE,
                ex |
                Win32.WS_EX_TOOLWINDOW |
                Win32.WS_EX_LAYERED |
                Win32.WS_EX_TRANSPARENT |
                Win32.WS_EX_NOACTIVATE);
        }

        private void Position()
        {
            if (System.Windows.Forms.Screen.PrimaryScreen == null)
                return;

            var r =
                System.Windows.Forms.Screen
                    .PrimaryScreen.WorkingArea;

            // Anchors the window 600 units in from the right edge and 12 up from the bottom of the
            // primary working area. For example, a right edge of 1920, a bottom of 1040 and a
            // 400×30 window give Left 920 and Top 998.
            Left = r.Right - ActualWidth - 600;
            Top = r.Bottom - ActualHeight - 12;
        }

        private async Task Refresh()
        {
            // The panel is cleared before the fetch, so a failed refresh leaves it empty while the
            // footer keeps its old text.
            RatesPanel.Children.Clear();

            try
            {
                var r = await TgjuClient.GetRatesAsync();

                Add("USD", r.USD, "usd.png");
                Add("EUR", r.EUR, "eur.png");
                Add("GBP", r.GBP, "gbp.png");
                Add("AED", r.AED, "aed.png");
                Add("GOLD", r.GoldGram, "gold.png");

                // Only the USD timestamp feeds the footer date and age.
                Footer.Text =
                    $"آخرین بروزرسانی ({PersianTime.ToFa(r.USD.UpdatedAt)}) " +
                    $"({PersianTime.MinutesAgo(r.USD.UpdatedAt)} دقیقه پیش)";

                Log.Info(
                    $"Rates USD={r.USD.Price:N0} EUR={r.EUR.Price:N0} " +
                    $"GBP={r.GBP.Price:N0} AED={r.AED.Price:N0} " +
                    $"GOLD={r.GoldGram.Price:N0} " +
                    $"UpdatedAt={r.USD.UpdatedAt:O}");
            }
            catch (Exception ex)
            {
                // Any fetch or parse failure lands here. The timer keeps running, so the next tick
                // tries again.
                Log.Error("Failed to refresh rates.", ex);
            }

            // Queued rather than called directly, so layout can measure the new children before
            // Position reads the size.
            Dispatcher.BeginInvoke(new Action(Position));
        }

        private void Add(
            string key,
            RateItem item,
            string icon)
        {
            string arrow = "";

            // A rise picks red.png, a fall picks green.png, and no change or a first reading picks
            // nothing. For example, 600000 followed by 601500 gives red.
            if (prev.TryGetValue(key, out var old))
            {
                arrow =
                    item.Price > old ? "red.png" :
                    item.Price < old ? "green.png" : "";
            }

            prev[key] = item.Price;

            StackPanel sp =
                new()
                {
                    Orientation =
                        Orientation.Horizontal,
                    Margin =
                        new Thickness(8, 0, 8, 0)
                };

            sp.Children.Add(Img(icon, 20));
            sp.Children.Add(
                Txt($"{key}: {item.Price:N0}"));
            // An empty name yields an Image with no source, so every row keeps three children.
            sp.Children.Add(Img(arrow, 14));

            RatesPanel.Children.Add(sp);
        }

        private Image Img(string f, int s)
        {
            if (string.IsNullOrEmpty(f))
                return new Image();

            return new Image
            {
                Width = s,
                Height = s,
                Source =
                    new BitmapImage(
                        new Uri(
                            $"pack://application:,,,/Assets/{f}"))
            };
        }

        private TextBlock Txt(string t)
        {
            return new TextBlock
            {
                Text = t,
                Foreground = Brushes.White
            };
        }
    }
}

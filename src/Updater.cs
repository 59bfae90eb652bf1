/*
 * Compares a version string from an update server with this executable's file version. When the
 * remote version is higher, it downloads a new executable to the temp folder, starts it and exits.
 * A failed check or download returns quietly, so startup continues.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace FenroVia
{
    internal static class Updater
    {
        private const string VersionUrl =
            "http://203.0.113.10/fenrovia/version.txt";
        private const string ExeUrl =
            "http://203.0.113.10/fenrovia/FenroVia.exe";

        private static readonly HttpClient http =
            new HttpClient();

        /// <summary>
        /// When UPDATE_URL is set, the text after the last slash is appended to it. For VersionUrl
        /// this gives the variable's value followed by version.txt.
        /// </summary>
        private static string Url(string url) =>
            Environment.GetEnvironmentVariable("UPDATE_URL") is string b
                ? b + url[(url.LastIndexOf('/') + 1)..]
                : url;

        public static async Task CheckAndUpdateAsync()
        {
            Version remote;

            try
            {
                var txt =
                    await http.GetStringAsync(Url(VersionUrl));

                // Text that is not a valid version throws here and is caught below, which skips
                // the update.
                remote = new Version(
                    txt.Trim());
            }
            catch
            {
                return;
            }

            var local =
                FileVersionInfo
                    .GetVersionInfo(
                        Assembly
                            .GetExecutingAssembly()
                            .Location)
                    .FileVersion;

            // Without file version information there is nothing to compare, so no update happens.
            if (string.IsNullOrWhiteSpace(local))
                return;

            var localVer =
                new Version(local);

            // Versions compare part by part, so 1.2.10 counts as newer than 1.2.9.
            if (remote <= localVer)
                return;

            // The fixed name means each download overwrites the previous one.
            var temp =
                Path.Combine(
                    Path.GetTempPath(),
                    "FenroViaInstaller.exe");

            try
            {
                var bytes =
                    await http.GetByteArrayAsync(
                        Url(ExeUrl));

                await File.WriteAllBytesAsync(
                    temp,
                    bytes);

                Process.Start(
                    new ProcessStartInfo
                    {
                        FileName = temp,
                        UseShellExecute = true
                    });
            }
            catch
            {
                return;
            }

            // Reached only after the new process has started. Exit ends this process without WPF's
            // exit handling, so the mutex is freed by process end and the new instance sees it as
            // abandoned.
            Environment.Exit(0);
        }
    }
}

/*
 * A shared fixture serves a temp folder on loopback with Python's http.server. Each test points
 * UPDATE_URL at a server, writes version.txt there where needed, and passes if
 * Updater.CheckAndUpdateAsync returns without throwing. Own is this test assembly's file version,
 * and the tests write a version equal to it or newer than it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace FenroVia.Tests
{
    public sealed class UpdateServer : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

        public int Port => server.Port;

        private readonly PythonServer server;

        public UpdateServer()
        {
            server = new PythonServer(port => new[]
            {
                "-m", "http.server", port.ToString(),
                "--bind", "127.0.0.1", "--directory", Folder
            });
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class UpdaterTests : IClassFixture<UpdateServer>
    {
        /// <summary>
        /// The null-forgiving operator assumes the built assembly has a file version, and Version
        /// parses it as major.minor with optional build and revision.
        /// </summary>
        private static readonly Version Own = new(
            FileVersionInfo.GetVersionInfo(
                typeof(UpdaterTests).Assembly.Location).FileVersion!);

        private readonly UpdateServer server;

        public UpdaterTests(UpdateServer server)
        {
            this.server = server;
            // This is set in the constructor because xUnit creates a new instance for each test,
            // which puts the URL back after ClosedPortGoesOn changes it.
            Environment.SetEnvironmentVariable(
                "UPDATE_URL", $"http://127.0.0.1:{server.Port}/");
        }

        [Fact]
        public async Task SameVersionGoesOn()
        {
            File.WriteAllText(
                Path.Combine(server.Folder, "version.txt"), Own + "\n");

            await Updater.CheckAndUpdateAsync();
        }

        [Fact]
        public async Task NewerVersionWithoutTheExeGoesOn()
        {
            // The folder holds no FenroVia.exe, so the download fails
            // and the updater returns before it would start it and exit.
            File.WriteAllText(
                Path.Combine(server.Folder, "version.txt"),
                new Version(Own.Major + 1, 0).ToString());

            await Updater.CheckAndUpdateAsync();
        }

        [Fact]
        public async Task ClosedPortGoesOn()
        {
            // FreePort hands back a port that was just released, so no server is expected to
            // listen there.
            Environment.SetEnvironmentVariable(
                "UPDATE_URL", $"http://127.0.0.1:{PythonServer.FreePort()}/");

            await Updater.CheckAndUpdateAsync();
        }
    }
}

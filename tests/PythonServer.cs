/*
 * Test fixtures wrap this to run local stubs: the port is chosen first and passed to the argument
 * callback, and the constructor returns only after a TCP connect to that port succeeds.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FenroVia.Tests
{
    // Starts a Python server on a free loopback port, waits until it listens, and stops it.
    internal sealed class PythonServer : IDisposable
    {
        private readonly Process process;

        public int Port { get; } = FreePort();

        public PythonServer(Func<int, string[]> arguments)
        {
            var info = new ProcessStartInfo("python3");
            foreach (var a in arguments(Port))
                info.ArgumentList.Add(a);

            process = Process.Start(info)!;

            // Up to 100 tries 100 ms apart, about ten seconds in total; a refused connect throws
            // SocketException.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var c = new TcpClient();
                    c.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new TimeoutException("python3 did not listen.");
        }

        public static int FreePort()
        {
            // Port 0 makes the OS assign an unused port, and stopping the listener frees that port
            // for the child process to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Waiting for exit makes sure the process has ended before the fixtures delete the
            // files it served.
            process.Kill();
            process.WaitForExit();
        }
    }
}

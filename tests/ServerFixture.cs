namespace KNmBasesBD.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;

    /// <summary>
    /// Runs the stand-in application server with Mono on a free loopback port.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private Process server;

        public ServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public int Port { get; private set; }

        private void Start()
        {
            string exe = typeof(ServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "ServerExe").Value;
            server = Process.Start(new ProcessStartInfo("mono", exe + " " + Port) { RedirectStandardOutput = true });
            // The server prints one line once it listens; the rest is drained so that it never blocks.
            server.StandardOutput.ReadLine();
            server.StandardOutput.ReadToEndAsync();
        }

        /// <summary>
        /// Stops the server and starts it again on the same port, so open channels lose their
        /// connection.
        /// </summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace CaldaRel.Tests
{
    /// <summary>
    /// Runs the sign-in and Live service stand-in (stubs/LiveService) on a free port for the tests that
    /// share it; closing its standard input stops it.
    /// </summary>
    public sealed class LiveServiceFixture : IDisposable
    {
        public const string User = "tester";
        public const string Password = "right password";

        private readonly Process process;

        /// <summary>
        /// A port on 127.0.0.1 that is free right now.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public LiveServiceFixture()
        {
            int port = FreePort();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveService.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} {User} \"{Password}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            if (process.StandardOutput.ReadLine() == null)
            {
                throw new InvalidOperationException("LiveService did not start");
            }

            BaseUri = new Uri($"http://127.0.0.1:{port}/");
        }

        public Uri BaseUri { get; }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(5000))
            {
                process.Kill();
            }

            process.Dispose();
        }
    }
}

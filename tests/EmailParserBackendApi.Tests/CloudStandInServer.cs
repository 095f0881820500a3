using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Starts and stops the cloud stand-in server (stubs/CloudStandIn, copied by the test project to
    /// CloudStandIn/ beside the tests) with mono, on a free loopback port, with a new data folder.
    /// </summary>
    public sealed class CloudStandInServer : IDisposable
    {
        /// <summary>The server's data folder: mail/&lt;account&gt;/&lt;folder&gt;/*.eml, files/, state.json.</summary>
        public readonly string data_folder;
        public string base_address { get; private set; }
        private Process process;
        private readonly StringBuilder log = new StringBuilder();

        public CloudStandInServer()
        {
            TestEnvironment.EnsureInitialized();
            data_folder = TestEnvironment.NewFolder("cloud");
        }

        /// <summary>Starts the server (once) and returns its base address, e.g. http://127.0.0.1:40123 (no trailing slash).</summary>
        public string Start()
        {
            if (process != null)
                return base_address;
            var tcp_listener = new TcpListener(IPAddress.Loopback, 0);
            tcp_listener.Start();
            int port = ((IPEndPoint)tcp_listener.LocalEndpoint).Port;
            tcp_listener.Stop();

            var listening = new ManualResetEvent(false);
            process = new Process();
            process.StartInfo = new ProcessStartInfo("mono", "\"" + FindExe() + "\" " + port + " \"" + data_folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            DataReceivedEventHandler to_log = (sender, e) =>
            {
                if (e.Data == null) return;
                lock (log) log.AppendLine(e.Data);
                if (e.Data.StartsWith("listening on")) listening.Set();
            };
            process.OutputDataReceived += to_log;
            process.ErrorDataReceived += to_log;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!listening.WaitOne(TimeSpan.FromSeconds(30)))
            {
                Stop();
                throw new Exception("The cloud stand-in did not start: " + Log);
            }
            base_address = "http://127.0.0.1:" + port;
            return base_address;
        }

        /// <summary>What the server wrote to its output and error streams.</summary>
        public string Log
        {
            get { lock (log) return log.ToString(); }
        }

        public void Stop()
        {
            if (process == null)
                return;
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch { }
            process.Dispose();
            process = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private static string FindExe()
        {
            string[] folders =
            {
                Path.GetDirectoryName(new Uri(typeof(CloudStandInServer).Assembly.CodeBase).LocalPath),
                AppDomain.CurrentDomain.BaseDirectory,
            };
            foreach (string folder in folders)
            {
                string exe = Path.Combine(folder, "CloudStandIn", "CloudStandIn.exe");
                if (File.Exists(exe))
                    return exe;
            }
            throw new FileNotFoundException("CloudStandIn/CloudStandIn.exe was not found beside the tests in " + string.Join(" or ", folders));
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MySql.Data.MySqlClient;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// A private MariaDB server (Debian's mariadb-server) for the tests of one class: a new data
    /// folder in the test run's temporary folder, 127.0.0.1 on a free port, root without a
    /// password. Stopped and removed on Dispose.
    /// </summary>
    public class MariaDbServer : IDisposable
    {
        public readonly int port;
        readonly string folder;
        readonly Process server;

        public MariaDbServer()
        {
            TestEnvironment.EnsureInitialized();
            folder = TestEnvironment.NewFolder("mariadb");
            string data = Path.Combine(folder, "data");
            Run(Tool("mariadb-install-db"), "--no-defaults --datadir=" + data + " --auth-root-authentication-method=normal --skip-test-db --user=root");

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            server = Process.Start(new ProcessStartInfo(Tool("mariadbd"),
                "--no-defaults --datadir=" + data + " --socket=" + Path.Combine(folder, "mariadb.sock") + " --port=" + port +
                " --bind-address=127.0.0.1 --user=root --pid-file=" + Path.Combine(folder, "mariadb.pid") +
                " --log-error=" + Path.Combine(folder, "error.log") + " --innodb-buffer-pool-size=16M --skip-log-bin")
            { UseShellExecute = false });

            DateTime give_up = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    Execute("SELECT 1");
                    break;
                }
                catch (MySqlException)
                {
                    if (server.HasExited || DateTime.Now > give_up)
                        throw new Exception("MariaDB did not start: " + File.ReadAllText(Path.Combine(folder, "error.log")));
                    Thread.Sleep(100);
                }
            }
        }

        public string ConnectionString(string database)
        {
            return new MySqlConnectionStringBuilder { Server = "127.0.0.1", Port = (uint)port, UserID = "root", Database = database }.ConnectionString;
        }

        /// <summary>Runs SQL statements outside the code under test (setting up and reading back).</summary>
        public void Execute(string sql, string database = "")
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString(database)))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            try
            {
                server.Kill();
                server.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        // The server binaries are in /usr/sbin, which a test run's PATH may lack.
        static string Tool(string name)
        {
            foreach (string folder in new[] { "/usr/bin", "/usr/sbin" })
                if (File.Exists(Path.Combine(folder, name)))
                    return Path.Combine(folder, name);
            return name;
        }

        static void Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception(file + " failed: " + output);
            }
        }
    }
}

/*
 * Works as an xUnit class fixture. The constructor builds the FTP package folder, starts two
 * python3 server processes and waits until their ports accept connections. Dispose ends both
 * processes. Ports and credentials come from the program's settings, so the code under test
 * reaches these servers without changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Ionic.Zip;
using LanvaVex;
using LanvaVex.Properties;

namespace Tests
{
    /// <summary>
    /// Starts the web service stand-in (with tests/catalogue.json) and the FTP server on the
    /// addresses of the program's settings, serving a folder with the DBACE 43 package.
    /// </summary>
    public class StandIns : IDisposable
    {
        /// <summary>
        /// Walks up from the test binary folder to the one that holds LanvaVex.sln.
        /// </summary>
        public static readonly string Repo = FindRepo(AppDomain.CurrentDomain.BaseDirectory);
        public readonly string FtpRoot = new Card().Root;
        private readonly List<Process> _Servers = new List<Process>();

        public StandIns()
        {
            string package = Path.Combine(FtpRoot, "dbace43");
            Directory.CreateDirectory(package);
            string zipName = Path.Combine(package, "db.zip");
            using (var zip = new ZipFile())
            {
                // Zips a card that holds database 43, the version the update tests expect to see
                // installed.
                zip.AddDirectory(new Card().DbAce2(43).Root);
                zip.Save(zipName);
            }
            // Written in md5sum format, with the hash, two spaces and the file name.
            File.WriteAllText(Path.Combine(package, "index.md5"), Util.GetMD5FromFile(zipName) + "  db.zip\n");

            int wsPort = new Uri(Settings.Default.WSUpdateInstrumentsUrl).Port;
            // FtpServer has to be host:port, since the port is taken from the second field.
            string[] ftp = Settings.Default.FtpServer.Split(':');
            Start(string.Format("{0}/stubs/ws_standin.py --port {1} --catalogue {0}/tests/catalogue.json", Repo, wsPort), wsPort);
            Start(string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -d {1} -u {2} -P {3}", ftp[1], FtpRoot, Settings.Default.FtpUser, Settings.Default.FtpPassword), int.Parse(ftp[1]));
        }

        private void Start(string arguments, int port)
        {
            _Servers.Add(Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false, RedirectStandardError = true }));
            // Up to 100 tries at 100 ms, about 10 seconds. A successful TCP connect means the
            // server is listening.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(arguments);
        }

        private static string FindRepo(string dir)
        {
            // TrimEnd matters because GetDirectoryName of a path with a trailing slash returns the
            // same folder, so the walk would not move up.
            return File.Exists(Path.Combine(dir, "LanvaVex.sln")) ? dir : FindRepo(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public void Dispose()
        {
            foreach (Process server in _Servers)
            {
                // WaitForExit makes sure each process has ended before Dispose returns.
                server.Kill();
                server.WaitForExit();
            }
        }
    }
}

// Stand-in for the outside FTP library's FtpConnection (FtpLib; no registry serves it): the
// members the program calls, doing real FTP through System.Net's FtpWebRequest.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace FtpLib
{
    public class FtpConnection
    {
        public delegate void DownloadProgress(int percent);
        public event DownloadProgress FtpDownloadProgress;

        private readonly string _server;
        private readonly NetworkCredential _credential;
        private bool _passive = true;

        /// <param name="server">host[:port]</param>
        public FtpConnection(string server, string username, string password)
        {
            _server = server;
            _credential = new NetworkCredential(username, password);
        }

        /// <summary>Connects to the server's control port; throws when nothing answers.</summary>
        public void Open()
        {
            string[] hostPort = _server.Split(':');
            using (TcpClient client = new TcpClient())
            {
                client.Connect(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 21);
            }
        }

        /// <summary>
        /// Logs in; a refused login throws Win32Exception 12014 with the server's reply.
        /// </summary>
        public void Login(bool passive)
        {
            _passive = passive;
            try
            {
                Request("", WebRequestMethods.Ftp.PrintWorkingDirectory).Close();
            }
            catch (WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response != null && response.StatusCode == FtpStatusCode.NotLoggedIn)
                {
                    throw new Win32Exception(12014, response.StatusDescription);
                }
                throw;
            }
        }

        /// <summary>True when a data connection opens in the mode chosen at login.</summary>
        public bool CheckOpenedConnection()
        {
            try
            {
                Request("", WebRequestMethods.Ftp.ListDirectory).Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public bool DownloadFile(string remoteFile, string localFile)
        {
            // The size comes from the listing (Unix format: fifth field): SIZE is refused in
            // ASCII mode, the mode FtpWebRequest leaves the control connection in.
            long size;
            using (FtpWebResponse response = Request(remoteFile, WebRequestMethods.Ftp.ListDirectoryDetails))
            using (StreamReader listing = new StreamReader(response.GetResponseStream()))
            {
                string[] fields = listing.ReadToEnd().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                long.TryParse(fields.Length > 4 ? fields[4] : "", out size);
            }
            using (FtpWebResponse response = Request(remoteFile, WebRequestMethods.Ftp.DownloadFile))
            using (Stream input = response.GetResponseStream())
            using (FileStream output = File.Create(localFile))
            {
                byte[] buffer = new byte[8192];
                long done = 0;
                int read, percent = -1;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    int now = size > 0 ? (int)(done * 100 / size) : 100;
                    if (now != percent && FtpDownloadProgress != null)
                    {
                        FtpDownloadProgress(now);
                    }
                    percent = now;
                }
            }
            return true;
        }

        public void Close()
        {
        }

        private FtpWebResponse Request(string path, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + _server + "/" + path.TrimStart('/'));
            request.Method = method;
            request.Credentials = _credential;
            request.UsePassive = _passive;
            request.KeepAlive = false;
            return (FtpWebResponse)request.GetResponse();
        }
    }
}

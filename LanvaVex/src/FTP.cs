/*
 * Wraps one FtpConnection for connecting, downloading, checking and closing, and turns its
 * exceptions into logged return codes or false. Connect must run first, because it creates the
 * connection that Download, CheckActivePassiveConnection and Close all use. Connect also
 * subscribes ReportDownloadProgress to the connection, which forwards each progress percentage to
 * this class's FtpDownloadProgress event. Each call to Connect replaces m_ftp with a new
 * connection object.
 */
using System;

using FtpLib;

namespace LanvaVex
{
    // this class is meant to centralize FTP remote connection and download facilities
    public class FTP
    {
        public delegate void DownloadProgress(int percent);
        /// <summary>
        /// Raised with each percentage that the current connection reports, but only while a
        /// handler is attached.
        /// </summary>
        public event DownloadProgress FtpDownloadProgress;

        /// <summary>
        /// Null until Connect runs, then holds the connection from the latest Connect call.
        /// </summary>
        private FtpConnection m_ftp;

        public FTP()
        {
            m_ftp = null;
        }

        // establish connection to FTP server and logs in
        // return code :
        // 0 -> OK
        // 1 -> Generic error (to be reported)
        // 2 -> To many users connected (inform the user just to reattempt later)
        public int Connect(string server, string username, string pwd, bool passive)
        {
            Logger.Write("Ftp.Connect");
            // Created outside the try block, so an exception from the constructor reaches the
            // caller instead of becoming a return code.
            m_ftp = new FtpConnection(server, username, pwd);
            m_ftp.FtpDownloadProgress += ReportDownloadProgress;

            try
            {
                // Login runs only after Open returns without throwing, and the passive flag is
                // handed to it unchanged.
                m_ftp.Open();  // may throw WebException
                m_ftp.Login(passive);
            }
            catch (System.ComponentModel.Win32Exception nEx)
            {
                // The branches test NativeErrorCode, while the log line below shows ErrorCode.
                int code = nEx.NativeErrorCode;
                Logger.Write(String.Format("W32Exc code: {0} txt:{1}", nEx.ErrorCode, nEx.Message));
                // Native code 12111 always gives 2. Code 12014 gives 2 only when the message
                // contains the "530 Sorry, the maximum number of clients" text and 1 otherwise.
                // Any other native code gives 1.
                if (code == 12111)
                {
                    return 2;   //too many users connected
                }
                else if (code == 12014)
                {
                    if (nEx.Message.Contains("530 Sorry, the maximum number of clients"))
                    {
                        return 2;
                    }
                    return 1;
                }
                return 1;
            }
            catch (System.Net.WebException wEx)
            {
                Logger.Write(String.Format("webexc : {0}", wEx.Message));
                return 1;
            }
            catch (Exception sEx)
            {
                Logger.Write(String.Format("Exc : {0}", sEx.Message));
                return 1;
            }

            // Reached only when both Open and Login return without throwing.
            return 0;
        }

        public bool Download(string remote, string local)
        {
            Logger.Write("Ftp.Download");
            try
            {
                // With no exception, DownloadFile's own result is returned. Every caught exception
                // gives false, and the Win32 branches differ only in what they log.
                return m_ftp.DownloadFile(remote, local);  // may throw WebException
            }
            catch (System.ComponentModel.Win32Exception nEx)
            {
                int code = nEx.NativeErrorCode;
                Logger.Write(String.Format("W32Exc code: {0} txt:{1}", nEx.ErrorCode, nEx.Message));
                if (code == 12111)
                {
                    return false;   //too many users connected
                }
                else if (code == 12014)
                {
                    return false;
                }
                return false;
            }
            catch (System.Net.WebException wEx)
            {
                Logger.Write(String.Format("webexc : {0}", wEx.Message));
                return false;
            }
            catch (Exception sEx)
            {
                Logger.Write(String.Format("Exc : {0}", sEx.Message));
                return false;
            }
        }

        public bool CheckActivePassiveConnection()
        {
            Logger.Write("Ftp.CheckActivePassiveConnection");
            // Nothing is caught here, so exceptions from the check reach the caller, unlike in the
            // other methods.
            return m_ftp.CheckOpenedConnection();
        }

        public int Close()
        {
            Logger.Write("Ftp.Close");
            try
            {
                // Returns 0 when the close succeeds and 1 after logging any exception.
                m_ftp.Close();  // may throw WebException
            }
            catch (System.Net.WebException wEx)
            {
                Logger.Write(String.Format("webexc : {0}", wEx.Message));
                return 1;
            }
            catch (Exception sEx)
            {
                Logger.Write(String.Format("Exc : {0}", sEx.Message));
                return 1;
            }
            return 0;
        }

        private void ReportDownloadProgress(int percent)
        {
            // The null check drops progress reports when the event has no subscribers.
            if (FtpDownloadProgress != null)
                FtpDownloadProgress(percent);
        }
    }
}

using System;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// One thread with a message loop for every test that makes controls: under Mono, the
    /// events of a BackgroundWorker reach the thread that made the process's first control.
    /// </summary>
    static class Ui
    {
        private static readonly Form s_Host = StartHost();

        private static Form StartHost()
        {
            Form host = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                host = new Form();
                IntPtr handle = host.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return host;
        }

        public static T Run<T>(Func<T> action)
        {
            return (T)s_Host.Invoke(action);
        }
    }
}

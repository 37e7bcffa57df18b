/*
 * Starts the process that hosts the remote window. It reads an optional port, startup rectangle
 * and process id from the command line, sets edLib.BaseWindow up for remote use and makes the
 * process per-monitor DPI aware. It then opens a WCF net.tcp service for Remote on the loopback
 * address and hands control to SingleInstanceManager.Run. The host opens before Run, so Remote
 * calls can arrive before MainWindow exists.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows;

namespace edRemoteWindow
{
    public class EntryPoint
    {
        /// <summary>
        /// Values match the Windows PROCESS_DPI_AWARENESS enumeration taken by the SHCore functions
        /// declared below.
        /// </summary>
        public enum PROCESS_DPI_AWARENESS
        {
            Process_DPI_Unaware = 0,
            Process_System_DPI_Aware = 1,
            Process_Per_Monitor_DPI_Aware = 2
        }

        public static edLib.SingleInstanceManager manager;

        /// <summary>
        /// Taken from the "-pid" argument; stays 0 when that argument is absent.
        /// </summary>
        public static int remoteProcessId = 0;

        /// <summary>
        /// Used when no "-p" argument is given, and forms both the base and endpoint addresses of
        /// the host.
        /// </summary>
        private static int _port = 666;

        /// <summary>
        /// Static so Remote can close it on shutdown and the catch in Main can abort it.
        /// </summary>
        public static ServiceHost selfHost = null;

        public static Rect startupWindowRect = Rect.Empty;

        [System.Runtime.InteropServices.DllImport("SHCore.dll", SetLastError = true)]
        public static extern bool SetProcessDpiAwareness(PROCESS_DPI_AWARENESS awareness);

        [System.Runtime.InteropServices.DllImport("SHCore.dll", SetLastError = true)]
        public static extern void GetProcessDpiAwareness(IntPtr hprocess, out PROCESS_DPI_AWARENESS awareness);        

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Arguments are positional: "-p 9000 -s 10 20 800 600 -pid 1234" gives port 9000,
                // a startup rectangle at (10, 20) sized 800 by 600, and process id 1234. A parse
                // failure jumps to the catch before the host is opened.
                if (args.Length > 1)
                {
                    Trace.WriteLine("args " + args[0] + "  " + args[1], "edRemoteWindow");
                    if (args[0] == "-p")
                    {
                        _port = int.Parse(args[1]);
                    }

                    if (args.Length > 6 && args[2] == "-s")
                    {
                        double x = double.Parse(args[3]);
                        double y = double.Parse(args[4]);
                        double width = double.Parse(args[5]);
                        double height = double.Parse(args[6]);

                        // A zero in either coordinate leaves the rectangle empty, so a position at
                        // x = 0 counts as none.
                        if (x != 0 && y != 0)
                        {
                            startupWindowRect = new Rect(x, y, width, height);
                        }
                    }

                    if (args.Length > 8 && args[7] == "-pid")
                    {
                        remoteProcessId = int.Parse(args[8]);
                    }
                }
                Trace.WriteLine(string.Format("port {0}", _port), "edRemoteWindow");

                edLib.BaseWindow.IsRemote = true;
                edLib.BaseWindow.RemoteType = typeof(Remote);
                edLib.BaseWindow.MainWindowType = typeof(MainWindow);

                // Only switches when the process is not already per-monitor aware; this runs
                // before any window is created here.
                PROCESS_DPI_AWARENESS awareness = PROCESS_DPI_AWARENESS.Process_DPI_Unaware;
                GetProcessDpiAwareness(Process.GetCurrentProcess().Handle, out awareness);
                if (awareness != PROCESS_DPI_AWARENESS.Process_Per_Monitor_DPI_Aware)
                {
                    SetProcessDpiAwareness(PROCESS_DPI_AWARENESS.Process_Per_Monitor_DPI_Aware);
                }

                // Attached only when no handler is present, so MainWindow's handler is never added
                // twice.
                if (edLib.BaseWindow.CreateTopLevelWindowCallback is null)
                {
                    edLib.BaseWindow.CreateTopLevelWindowCallback += new edLib.BaseWindow.CreateTopLevelWindowDelegate(MainWindow.CreateTopLevelWindow);
                }

                if (edLib.BaseWindow.ToggleAll3DExpMenuStateCallback is null)
                {
                    edLib.BaseWindow.ToggleAll3DExpMenuStateCallback += new edLib.BaseWindow.ToggleAll3DExpMenuStateDelegate(MainWindow.ToggleAll3DExpMenuState);
                }

                // With port 9000 the base path is /edRemoteWindow9000 and the endpoint adds
                // /Remote; binding settings come from the configuration entry named
                // "RemoteBinding".
                selfHost = new ServiceHost(typeof(Remote), new Uri(string.Format("net.tcp://127.0.0.1:{0}/edRemoteWindow{0}", _port)));
                selfHost.AddServiceEndpoint(typeof(IRemote),
                    new NetTcpBinding("RemoteBinding"), string.Format("net.tcp://127.0.0.1:{0}/edRemoteWindow{0}/Remote", _port));

                selfHost.Faulted += SelfHost_Faulted;

                selfHost.Open();

                Trace.WriteLine(
                    string.Format("Host state {0} on {1} Process {2} Thread {3}",
                        selfHost.State, selfHost.BaseAddresses[0],
                        Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId)
                    , "edRemoteWindow");

                manager = new edLib.SingleInstanceManager(false);
                Trace.WriteLine("SingleInstanceManager created", "edRemoteWindow");
                manager.Run(args);
                Trace.WriteLine("SingleInstanceManager started", "edRemoteWindow");
            }
            catch (Exception ex)
            {
                // IsRemote is set to true earlier in this try, so unless edLib clears it, only
                // argument-parsing failures reach the event log; every failure is traced.
                if (!edLib.BaseWindow.IsRemote)
                {
                    EventLog.WriteEntry("edRemoteWindow", ex.ToString(), EventLogEntryType.Error);
                }
                Trace.WriteLine(ex.ToString(), "edRemoteWindow");
                selfHost?.Abort();
            }
        }

        /// <summary>
        /// Only logs the port; the host is not reopened here.
        /// </summary>
        private static void SelfHost_Faulted(object sender, EventArgs e)
        {
            if (!edLib.BaseWindow.IsRemote)
            {
                EventLog.WriteEntry("edRemoteWindow", string.Format("SelfHost Faulted port {0}", _port), EventLogEntryType.Error);
            }

            Trace.WriteLine(string.Format("SelfHost Faulted port {0}", _port), "edRemoteWindow");
        }
    }
}

/*
 * Serves the IRemote calls that another process sends through the host opened by EntryPoint,
 * forwarding each to this process's WPF windows. All state is static, so every service instance
 * shares the tracked windows, the current scene and the loading flag. Most methods return at once
 * when MainWindow.Instance does not exist yet. Otherwise they run their work on that window's
 * dispatcher: with Invoke when a result must come back, with BeginInvoke otherwise, so those calls
 * return before the work is done. Opening a file is asynchronous: the caller starts it, then polls
 * Loading, LoadSuccess and LoadingPercentage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Interop;
using static edLib.BaseWindow;
using static edLib.SceneMainWindowState;

namespace edRemoteWindow
{
    public class Remote : IRemote
    {
        /// <summary>
        /// Heights at or below this, in the caller's device pixels before DPI scaling, make
        /// MoveRemoteWindow minimize instead of resize.
        /// </summary>
        private const double mMinSupportedWndHeight = 55;

        /// <summary>
        /// Windows the broadcast methods act on: the main window once SetWindowOwner succeeds, plus
        /// the owner window of each opened scene; CloseFile removes entries. Changed inside
        /// dispatcher callbacks.
        /// </summary>
        private static List<Window> _allWindows = new List<Window>();

        /// <summary>
        /// Scene from the latest open; CloseFile clears it on the calling thread and LoadSuccess
        /// reads it.
        /// </summary>
        private static edLib.SceneMain _currentScene = null;

        /// <summary>
        /// True from an open call until its queued open callback ends on the dispatcher. Loading()
        /// and LoadSuccess() read it from service threads.
        /// </summary>
        private static volatile bool _loading = false;

        public static List<Window> AllWindows
        {
            get { return _allWindows; }
        }

        /// <summary>
        /// Makes the native window parentPtr the Win32 owner of the main window and starts tracking
        /// it. Returns false if the main window does not exist or the call throws. Each success
        /// adds another list entry, so the open methods check Contains first.
        /// </summary>
        public bool SetWindowOwner(IntPtr parentPtr)
        {
            Trace.WriteLine("Entering SetWindowOwner", "edRemoteWindow");
            bool ok = false;

            if (MainWindow.Instance is null)
            {
                Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                return ok;
            }

            // Invoke blocks until the delegate finishes, so ok holds its final value when read
            // below.
            MainWindow.Instance.Dispatcher.Invoke(() =>
            {
                try
                {
                    WindowInteropHelper w = new WindowInteropHelper(MainWindow.Instance);
                    w.Owner = parentPtr;

                    _allWindows.Add(MainWindow.Instance);
                    ok = true;
                }
                catch (Exception e)
                {
                    if (!IsRemote)
                    {
                        EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                    }
                }
            });

            Trace.WriteLine(string.Format("Leaving SetWindowOwner : ok {0} window count {1}", ok, _allWindows.Count), "edRemoteWindow");
            return ok;
        }

        /// <summary>
        /// Queues shutdown and returns immediately, so the caller never sees the outcome.
        /// </summary>
        public void CloseRemoteWindow()
        {
            Trace.WriteLine("Entering CloseRemoteWindow", "edRemoteWindow");
            if (MainWindow.Instance is null)
            {
                Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                return;
            }

            MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The host is closed before the windows so it stops accepting calls; Kill then
                    // ends the whole process.
                    EntryPoint.selfHost?.Close();

                    _allWindows.ForEach(w =>
                    {
                        w.Close();
                    });

                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception e)
                {
                    if (!IsRemote)
                    {
                        EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                    }
                }
            }));

        }

        public void MinimizeRemoteWindow()
        {
            try
            {
                Trace.WriteLine("Entering MinimizeRemoteWindow", "edRemoteWindow");
                if (MainWindow.Instance is null)
                {
                    Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                    return;
                }

                MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _allWindows.ForEach(w =>
                    {
                        if (w is edLib.BaseWindow baseWnd)
                        {
                            // mImplicitMinimized is raised if any tracked window was Normal or
                            // Maximized before this call; already minimized windows leave it
                            // unchanged.
                            if (baseWnd.WindowState == WindowState.Normal || baseWnd.WindowState == WindowState.Maximized)
                            {
                                MainWindow.Instance.mImplicitMinimized = true;
                            }

                            baseWnd.Minimize();
                        }
                    });
                }));
            }
            catch (Exception e)
            {
                if (!IsRemote)
                {
                    EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                }
            }
        }

        public void MoveRemoteWindow(double x, double y, double width, double height)
        {
            Trace.WriteLine(string.Format("Entering MoveRemoteWindow : {0} {1} {2} {3}", x, y, width, height), "edRemoteWindow");
            try
            {
                // The non-public SystemParameters properties DpiX and Dpi give the system DPI.
                // Caller sizes arrive in device pixels and are converted to WPF units at 96 per
                // inch: width 1920 at dpiX 144 gives 1920 * 96 / 144 = 1280.
                PropertyInfo dpi_x = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                PropertyInfo dpi_y = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

                int dpiX = (int)dpi_x.GetValue(null, null);
                int dpiY = (int)dpi_y.GetValue(null, null);

                if (MainWindow.Instance is null)
                {
                    Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                    return;
                }

                MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _allWindows.ForEach(w =>
                    {
                        if (w is edLib.BaseWindow baseWnd)
                        {
                            // Example: height 40 with width 800 minimizes the window and returns
                            // each loaded scene not in the Main state to Main; height 40 with
                            // width 0 does nothing.
                            if (height <= mMinSupportedWndHeight)
                            {
                                if (width != 0)
                                {
                                    baseWnd.Minimize();

                                    foreach (var scene in baseWnd.ScenesPerMainWindow)
                                    {
                                        if (scene.LoadSuccess)
                                        {
                                            if (scene.InternalState != Main)
                                            {
                                                scene.Minimize();
                                                scene.InternalState = Main;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Every tracked BaseWindow gets the same converted rectangle and
                                // is activated.
                                baseWnd.Width = width * 96 / dpiX;
                                baseWnd.Height = height * 96 / dpiY;
                                baseWnd.Left = x * 96 / dpiX;
                                baseWnd.Top = y * 96 / dpiY;
                                baseWnd.Activate();
                            }
                        }
                    });
                }));

            }
            catch (Exception e)
            {
                if (!IsRemote)
                {
                    EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                }
            }
            finally
            {
                Trace.WriteLine(string.Format("Leaving MoveRemoteWindow : window count {0}", _allWindows.Count), "edRemoteWindow");
            }
        }

        /// <summary>
        /// Blocks the calling thread, checking once a second, until the main window exists; after
        /// about 61 seconds it returns without opening. Then it makes sure the main window is owned
        /// by parentPtr and tracked, optionally queues closing the previous file, and hands the
        /// open to a new thread.
        /// </summary>
        public void OpenFile(string filePath, IntPtr parentPtr, 
            bool closePrevious = true, bool read_only = false)
        {
            Trace.WriteLine("Entering OpenFile", "edRemoteWindow");
            int loopCnt = 0;
            while (MainWindow.Instance is null)
            {
                System.Threading.Thread.Sleep(1000);

                if (++loopCnt > 60)
                {
                    Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                    return;
                }
            }

            if (!_allWindows.Contains(MainWindow.Instance))
            {
                SetWindowOwner(parentPtr);
            }

            // CloseFile queues its work with BeginInvoke before the open thread queues its own at
            // the same priority, so the dispatcher closes the old file before opening the new one.
            if (closePrevious)
            {
                CloseFile(parentPtr);
            }

            // Set before the thread starts so a Loading call made right after this method returns
            // already sees true.
            _loading = true;
            // The thread only queues OpenThread's work and ends; the open itself runs on the UI
            // thread.
            var thread = new System.Threading.Thread(() => 
            {
                OpenThread(filePath, parentPtr, read_only);
            }
            );

            thread.Start();
        }

        /// <summary>
        /// On success it hides the scene from the taskbar, makes parentPtr the native owner of the
        /// scene's main window's Owner, tracks that owner and raises a BtbButtonsVisibility change.
        /// The finally clears _loading even on a null result or an exception, so LoadSuccess then
        /// falls back to _currentScene.
        /// </summary>
        private void OpenThread(string filePath, IntPtr parentPtr, bool read_only = false)
        {
            MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Set again, in case an earlier open's callback cleared it meanwhile.
                    _loading = true;
                    _currentScene = MainWindow.Instance.OpenFile(filePath, false, read_only, false, parentPtr);
                    // A null result leaves _currentScene null, so LoadSuccess reports false.
                    if (_currentScene is null)
                        return;

                    _currentScene.ShowInTaskbar = false;

                    WindowInteropHelper w = new WindowInteropHelper(_currentScene.GetMainWindow.Owner);
                    w.Owner = parentPtr;

                    _allWindows.Add(_currentScene.GetMainWindow.Owner);
                    _currentScene.GetMainWindow.DocProps?.OnPropertyChanged("BtbButtonsVisibility");
                }
                catch (Exception e)
                {
                    if (!IsRemote)
                    {
                        EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                    }
                }
                finally
                {
                    _loading = false;
                }
            }));
        }

        /// <summary>
        /// Same wait, ownership and close-previous steps as OpenFile; its callback also positions
        /// the main window after the file opens.
        /// </summary>
        public void OpenFileAndResize(string filePath, double x, double y,
            double width, double height, IntPtr parentPtr, 
            bool closePrevious = true, bool read_only = false)
        {
            Trace.WriteLine("Entering OpenFileAndResize", "edRemoteWindow");
            int loopCnt = 0;
            while (MainWindow.Instance is null)
            {
                System.Threading.Thread.Sleep(1000);

                if (++loopCnt > 60)
                {
                    Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                    return;
                }
            }

            if (!_allWindows.Contains(MainWindow.Instance))
            {
                SetWindowOwner(parentPtr);
            }

            if (closePrevious)
            {
                CloseFile(parentPtr);
            }

            _loading = true;
            var thread = new System.Threading.Thread(() =>
            {
                OpenAndResizeThread(filePath, x, y, width, height, parentPtr, read_only);
            }
            );

            thread.Start();
        }

        private void OpenAndResizeThread(string filePath, double x, double y,
            double width, double height, IntPtr parentPtr, bool read_only = false)
        {
            // Read on the new thread before queuing, then captured by the callback below.
            PropertyInfo dpi_x = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo dpi_y = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

            int dpiX = (int)dpi_x.GetValue(null, null);
            int dpiY = (int)dpi_y.GetValue(null, null);

            MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _loading = true;
                    _currentScene = MainWindow.Instance.OpenFile(filePath, false, read_only, false, parentPtr);

                    if (_currentScene is null)
                        return;

                    _currentScene.ShowInTaskbar = false;

                    WindowInteropHelper w = new WindowInteropHelper(_currentScene.GetMainWindow.Owner);
                    w.Owner = parentPtr;

                    _allWindows.Add(_currentScene.GetMainWindow.Owner);

                    // The main window, not the scene's window, gets the rectangle, converted as in
                    // MoveRemoteWindow. Unlike OpenThread, no BtbButtonsVisibility change is
                    // raised.
                    MainWindow.Instance.Width = width * 96 / dpiX;
                    MainWindow.Instance.Height = height * 96 / dpiY;
                    MainWindow.Instance.Left = x * 96 / dpiX;
                    MainWindow.Instance.Top = y * 96 / dpiY;
                    MainWindow.Instance.Activate();
                }
                catch (Exception e)
                {
                    if (!IsRemote)
                    {
                        EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                    }
                }
                finally
                {
                    _loading = false;
                }
            }));

        }

        /// <summary>
        /// Queues closing of open tabs and returns at once.
        /// </summary>
        public void CloseFile(IntPtr parentPtr)
        {
            Trace.WriteLine("Entering CloseFile", "edRemoteWindow");
            if (MainWindow.Instance is null)
            {
                Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                return;
            }

            MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (_allWindows.Count == 0)
                    {
                        return;
                    }

                    // Removals are applied after the loops because changing _allWindows while
                    // enumerating it would throw. A window is marked once per owned BaseWindow, so
                    // duplicates can occur; later Remove calls then find nothing and their false
                    // result is discarded.
                    List<Window> removeWindows = new List<Window>();
                    foreach (var window in _allWindows)
                    {
                        foreach (var ownedWindow in window.OwnedWindows)
                        {
                            if (ownedWindow is edLib.BaseWindow baseWnd)
                            {
                                baseWnd.CloseTabCallback();
                                // The tracked owner is dropped; if that is the main window, the
                                // next open finds it missing and calls SetWindowOwner again.
                                removeWindows.Add(window);
                            }
                        }
                    }

                    foreach (var window in removeWindows)
                    {
                        _ = _allWindows.Remove(window);
                    }
                }
                catch (Exception e)
                {
                    if (!IsRemote)
                    {
                        EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                    }
                }
            }));

            // Cleared at once on the calling thread, before the queued close has run.
            _currentScene = null;
        }

        /// <summary>
        /// Queues RestoreIfMinimizedCallback on each tracked BaseWindow.
        /// </summary>
        public void RestoreRemoteWindow()
        {
            Trace.WriteLine("Entering RestoreRemoteWindow", "edRemoteWindow");
            if (MainWindow.Instance is null)
            {
                Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                return;
            }

            MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _allWindows.ForEach(w =>
                    {
                        if (w is edLib.BaseWindow baseWnd)
                        {
                            baseWnd.RestoreIfMinimizedCallback();
                        }
                    });
                }
                catch (Exception e)
                {
                    if (!IsRemote)
                    {
                        EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                    }
                }
            }));
        }

        /// <summary>
        /// Always true; the caller gets an answer only when the host is reachable.
        /// </summary>
        public bool Ping()
        {
            Trace.WriteLine("Entering Ping", "edRemoteWindow");
            return true;
        }

        /// <summary>
        /// Returns Left and Top of the last tracked BaseWindow in list order, in WPF units, or (0,
        /// 0) when the main window is missing, nothing is tracked or the call throws.
        /// </summary>
        public Point GetRemoteWindowOrigin()
        {
            Trace.WriteLine("Entering GetRemoteWindowOrigin", "edRemoteWindow");
            if (MainWindow.Instance is null)
            {
                Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                return new Point(0, 0);
            }

            Point ret = new Point(0, 0);
            try
            {
                // The caller waits on Join while the new thread runs a synchronous Invoke, so this
                // returns only after the dispatcher ran the delegate. The lambda captures ret
                // itself, so the fields written there are the ones returned.
                var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    MainWindow.Instance.Dispatcher.Invoke(new Action(() =>
                    {
                        _allWindows.ForEach(w =>
                        {
                            if (w is edLib.BaseWindow baseWnd)
                            {
                                ret.X = baseWnd.Left;
                                ret.Y = baseWnd.Top;
                            }
                        });
                    }));
                }
                ));

                thread.Start();
                thread.Join();
            }
            catch (Exception e)
            {
                if (!IsRemote)
                {
                    EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                }
            }

            return ret;
        }

        /// <summary>
        /// Synchronously shows or hides BtbControl and refits the graphics area; Hidden keeps the
        /// control's layout space, unlike Collapsed.
        /// </summary>
        public void ShowFullUi(bool show)
        {
            Trace.WriteLine("Entering ShowFullUi", "edRemoteWindow");
            if (MainWindow.Instance is null)
            {
                Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                return;
            }

            try
            {
                MainWindow.Instance.Dispatcher.Invoke(new Action(() =>
                {
                    MainWindow.Instance.BtbControl.Visibility = show ? Visibility.Visible : Visibility.Hidden;
                    MainWindow.Instance.FitIntoGraphicsArea(show, true);
                }));
            }
            catch (Exception e)
            {
                if (!IsRemote)
                {
                    EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// False while an open is pending; otherwise the current scene's flag, or false when no
        /// scene is set.
        /// </summary>
        public bool LoadSuccess()
        {
            if (_loading)
                return false;

            return _currentScene?.LoadSuccess ?? false;
        }

        public bool Loading()
        {
            return _loading;
        }

        /// <summary>
        /// Reads the progress bar of edLib.BaseWindow.Instance, a separate lookup from
        /// MainWindow.Instance, synchronously on the bar's dispatcher; 0 when there is no bar.
        /// </summary>
        public double LoadingPercentage()
        {
            double ret = 0;
            if (edLib.BaseWindow.Instance?.CircularProgressBar is not null)
            {
                edLib.BaseWindow.Instance.CircularProgressBar.Dispatcher.Invoke(new Action(() =>
                {
                    ret = edLib.BaseWindow.Instance.CircularProgressBar.Percentage;
                }));
            }

            return ret;
        }

        /// <summary>
        /// Queues OnHome on each tracked BaseWindow with null sender and arguments.
        /// </summary>
        public void ResetUI()
        {
            try
            {
                Trace.WriteLine("Entering ResetUI", "edRemoteWindow");
                if (MainWindow.Instance is null)
                {
                    Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                    return;
                }

                MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _allWindows.ForEach(w =>
                    {
                        if (w is edLib.BaseWindow baseWnd)
                        {
                            baseWnd.OnHome(null, null);
                        }
                    });
                }));
            }
            catch (Exception e)
            {
                if (!IsRemote)
                {
                    EventLog.WriteEntry("edRemoteWindow", e.ToString(), EventLogEntryType.Error);
                }
            }
        }
    }
}

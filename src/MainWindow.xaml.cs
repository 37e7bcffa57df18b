/*
 * Hosts a document in a top-level window whose scene windows are separate windows kept aligned
 * over it, and routes menu, HUD, file and window commands to the document and view manager held by
 * the base class. The constructor hands the named controls to the base class and registers
 * instance handlers on its callbacks. The static constructor registers the window factory and the
 * 3DExp menu toggle for the whole process. Files open through OpenFile or CreateTopLevelWindow
 * into SceneMain.OpenFileInNewTab, and CloseTab tears a scene down again. A Win32 message hook
 * handles minimize, maximize, close, key and wheel messages, and the window rectangle is read from
 * and written to the current user's registry. In remote mode a worker thread watches the host
 * process and ends this process once the host is gone.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

using IEdw;
using edLib;
using edLib.Views;

namespace edRemoteWindow
{
    public partial class MainWindow : BaseWindow
    {
        #region Native Methods

        /// <summary>
        /// Returns the handle of the window under a screen point; GetHandleOfWindowMouseIsOver
        /// pairs it with GetCursorPos to find the window beneath the cursor for wheel routing.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(WindowsMinMaxHelper.POINT Point);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out WindowsMinMaxHelper.POINT lpPoint);

        /// <summary>
        /// Called repeatedly by GetHandleOfWindowMouseIsOver until it returns zero; for an owned
        /// top-level window Win32 returns the owner, so the walk can go on past a top-level window.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetParent(IntPtr hWnd);
        #endregion //Native Methods

        /// <summary>
        /// Handle captured in SourceInitialized; MainWindow_Closed uses it to find the HwndSource
        /// and remove the message hook.
        /// </summary>
        IntPtr mHandle;
        bool mResizeActive;
        /// <summary>
        /// Left and Top of the normal (unmaximized) window, kept as X and Y; written on load, by a
        /// maximize-button click and at the end of every move or resize, and read back by
        /// UnMaximizeCoreCode.
        /// </summary>
        Point mMainWindowXYPos;
        /// <summary>
        /// Width and Height of the normal window, kept as X and Y of a Point and paired with
        /// mMainWindowXYPos.
        /// </summary>
        Point mMainWindowWidthHeight;
        /// <summary>
        /// Set only by GetWindowPositionFromRegistry when the stored ShowMaximized value is 1;
        /// MainWindow_Loaded then opens the window maximized.
        /// </summary>
        bool mShowMaximized;
        /// <summary>
        /// Backing field for XROptionsDlg, created on first use.
        /// </summary>
        XROptions mXROptions;

        /// <summary>
        /// Set by every constructor call, so it refers to the most recently constructed window; the
        /// remote monitor thread closes that window through it.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// Order matters: InitializeComponent must run first so the named controls exist before
        /// they are handed to the base class, and the callbacks must be registered before
        /// AddAllEventHandlers and InitializeDataContexts run.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            System.Diagnostics.Trace.WriteLine("Entering MainWindow constructor.", "edRemoteWindow-Construction");
            MainWindow.Instance = this;
            // The show-buttons toggle starts from the persisted option, where any value above zero
            // counts as on.
            ShowButtonsButton.IsChecked = OptionsUtils.ShowButtons > 0;

            // Menu and HUD actions raised by the base class are routed to the private click
            // handlers further down.
            base.OpRotate += new BaseWindow.OpRotateDelegate(OpRotateClick);
            base.CommentReply += new BaseWindow.CommentReplyDelegate(CommentReplyClick);
            base.Test3DViewer += new BaseWindow.Test3DViewerDelegate(Test3DViewerClick);
            base.m3DExp += new BaseWindow.m3DExpDelegate(m3DExpClick);
            base.m3DExp_Open += new BaseWindow.m3DExpOpenDelegate(Expl3DExpOpenClick);
            base.m3DExp_Save += new BaseWindow.m3DExpSaveDelegate(Expl3DExpSaveClick);
            base.m3DExp_SaveAsNew += new BaseWindow.m3DExpSaveAsNewDelegate(Expl3DExpSaveAsNewClick);
            base.m3DExp_LaunchDB += new BaseWindow.m3DExpLaunchDBDelegate(Expl3DExpLaunchdbClick);
            base.m3DExp_LogOff += new BaseWindow.m3DExpLogOffDelegate(Expl3DExpLogOffClick);
            base.m3DExp_LogIn += new BaseWindow.m3DExpLogInDelegate(Expl3DExpLoginClick);
            base.tSWYM += new BaseWindow.tSWYMDelegate(SWYMClick);
            // The base class works on this window's controls through these properties, so they are
            // assigned before any callback can fire.
            base.HudControl = HudControl;
            base.BtbControl = BtbControl;
            base.TabCtrlControl = TabCtrl;
            base.MainTabControl = TabCtrl.MainTabControl;
            base.CircularProgressBar = circularProgressBar;
            base.MagnifierCntrl = MagnifierCntrl;
            base.LoadingGrid = LoadingGrid;
            base.RenderingGrid = RenderingGrid;
            base.RText = RText;
            base.wireframe += new BaseWindow.wireframeDelegate(wireframeClick);
            // Set up Callbacks
            #region Set up Callbacks
            CloseOrExitCallback += new BaseWindow.CloseOrExitDelegate(CloseOrExit);
            // iDel points at CloseTab, the same teardown the close button uses.
            iDel += new SceneMain.ExitOrCloseDelegate(CloseTab);
            CreateNewTabCallback += new BaseWindow.CreateNewTabDelegate(CreateNewTab);
            CloseTabCallback += new BaseWindow.CloseTabDelegate(CloseTab);
            FitIntoGraphicsAreaCallback += new BaseWindow.FitIntoGraphicsAreaDelegate(FitIntoGraphicsArea);
            OnCloseWindowClickCallback += new BaseWindow.OnCloseWindowClickDelegate(OnCloseWindowClick);
            OnEscapeCmdExecutedCallback += new BaseWindow.OnEscapeCmdExecutedDelegate(OnEscapeCmdExecuted);
            SaveCmdExecutedCallback += new BaseWindow.SaveCmdExecutedDelegate(SaveCmdExecuted);
            OnFileOpenCmdCallback += new BaseWindow.OnFileOpenCmdExecutedDelegate(OnFileOpenCmdExecuted);
            OnPrintCmdExecutedCallback += new BaseWindow.OnPrintCmdExecutedDelegate(OnPrintCmdExecuted);
            OnFilePageSetupCallback += new BaseWindow.OnFilePageSetupDelegate(OnFilePageSetup);
            OnFileSaveAsCmdExecutedCallback += new BaseWindow.OnFileSaveAsCmdExecutedDelegate(SaveAsCmdExecuted);
            OnUndoCmdExecutedCallback += new BaseWindow.OnUndoCmdExecutedDelegate(OnUndoCmdExecuted);
            OnRedoCmdExecutedCallback += new BaseWindow.OnRedoCmdExecutedDelegate(OnRedoCmdExecuted);
            RestoreIfMinimizedCallback += new BaseWindow.RestoreIfMinimizedDelegate(RestoreIfMinimized);
            OpenFileCallback += new BaseWindow.OpenFileDelegate(OpenFile);
            MainWindow_UpdateUICallback += new BaseWindow.MainWindow_UpdateUIDelegate(MainWindow_UpdateUI);
            StopProgressBarCallback += new BaseWindow.StopProgressBarDelegate(StopProgressBar);
            ResetSWX3DPrintManagerCallback += new BaseWindow.ResetSWX3DPrintManagerDelegate(ResetSWX3DPrintManager);
            ShowOrHide3DPrintMarketplaceCallback += new BaseWindow.ShowOrHide3DPrintMarketplaceDelegate(ShowOrHide3DPrintMarketplace);
            #endregion // Set up Callbacks
            // Subscribes the base class's handlers once the callbacks above are in place;
            // ResetMainWindow undoes this with RemoveAllEventHandlers.
            base.AddAllEventHandlers();
            InitializeDataContexts();

            // We only support 1 document in this window, they should never be dropped into this window.
            this.AllowDrop = false;

            //events
            this.SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            // SourceInitialized installs the Win32 hook, Loaded places the window, and size or
            // location changes refit the scene windows to the new bounds.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);
            this.LocationChanged += new EventHandler(MainWindow_LocationChanged);
            this.Activated += new EventHandler(MainWindow_OnActivated);
            this.MouseMove += new MouseEventHandler(MainWindow_MouseMove);
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(MainWindow_PreviewMouseLeftButtonDown);
            // mIsClosing stays false until CloseTab closes a surplus window; MainWindow_Closed
            // only cleans up when it is true.
            mIsClosing = false;
            this.Closed += new EventHandler(MainWindow_Closed);
            mIsWindowsKeyPressed = false;
            mResizeActive = false;
            // Starting in Normal lets MainWindow_Loaded go through the Normal branch of Maximize
            // when the registry asks for a maximized window.
            WindowState = WindowState.Normal;
        }
        /// <summary>
        /// Created on first access with this window as owner and reused on every later access.
        /// </summary>
        XROptions XROptionsDlg
        {
            get
            {
                if (mXROptions == null)
                    mXROptions = new XROptions(this);
                return mXROptions;
            }
        }
        /// <summary>
        /// Creates one DocumentProperties object and binds it as the data context of the watermark,
        /// the empty view, the bottom bar, the HUD and the window itself, so a property change on
        /// it updates all of them. The cast of Application.Current throws if the running
        /// application is not a MultipleInstanceSDIApplication.
        /// </summary>
        void InitializeDataContexts()
        {
            DocProps = new DocumentProperties();
            DocProps.PropertyChanged += new PropertyChangedEventHandler(mDocProps_PropertyChanged);
            mApp = (edLib.MultipleInstanceSDIApplication)Application.Current;
            // IsPro mirrors the application's edition check.
            if (EdwApp.IsProfessionalVersion())
                DocProps.IsPro = true;
            else
                DocProps.IsPro = false;
            //Container for the watermark eDwWatermark
            eDwWatermark.DataContext = DocProps;
            //eModel logo, eDrawings string and version 
            EmptyView.DataContext = DocProps;
            // Recent documents list that OpenFile and CreateTopLevelWindow add entries to or drop
            // entries from.
            docs = EdwApp.GetRecentDocs();
            BtbControl.BottomBarGrid.DataContext = DocProps;
            HudControl.HUDStackPanel.DataContext = DocProps;
            this.DataContext = DocProps;
            Is_FileOpenDlg = false;
        }
        /// <summary>
        /// Window heights at or below this value count as minimized: FitIntoGraphicsArea minimizes
        /// the scene windows, RestoreIfMinimized skips the restore unless mImplicitMinimized is
        /// set, and remote startup minimizes the window.
        /// </summary>
        Double mMinSupportedHeight = 55;
        /// <summary>
        /// When true, RestoreIfMinimized restores the window even if its Height is at or below
        /// mMinSupportedHeight; the restore clears it again.
        /// </summary>
        public bool mImplicitMinimized;
        /// <summary>
        /// Host process name captured in MainWindow_Loaded in remote mode and compared by
        /// MonitorRemoteWindowExe on its own thread.
        /// </summary>
        static string parentProcessName = string.Empty;
        /// <summary>
        /// Factory registered as the base class's CreateTopLevelWindowCallback. An empty or null
        /// file name gives a bare window with no scene and no PropertyChanged handler. Otherwise
        /// the file opens in a new tab of a new window; on failure the tab is torn down and
        /// removed, but the window is still returned, so callers get a window in both cases.
        /// </summary>
        public static MainWindow CreateTopLevelWindow(String filename, bool read_only = false, bool IsfromCloud = false)
        {
            System.Diagnostics.Trace.WriteLine("Entering CreateTopLevelWindow " + filename, "edRemoteWindow");
            if (string.IsNullOrEmpty(filename))
            {
                return new MainWindow();
            }
            MainWindow main_window = new MainWindow();
            main_window.PropertyChanged += new PropertyChangedEventHandler(window_PropertyChanged);
            // In remote mode the always-show-warning-watermark option is switched off before
            // loading; CloseTab switches it back on.
            if (BaseWindow.IsRemote == true)
            {
                BaseWindow.EdwApp.GetOptions().SetAlwaysShowWarningWatermark(0);
            }
            SceneMain loaded_scene_window = SceneMain.OpenFileInNewTab(main_window, filename, read_only, IsfromCloud);
            if (loaded_scene_window.LoadSuccess == false)
            {
                // Failed load: run the normal tab teardown, hide the scene window and drop the
                // selected tab.
                main_window.CloseOrExit(new SceneMain.ExitOrCloseDelegate(main_window.CloseTab));
                main_window.mSceneWindow.Hide();
                main_window.MainTabControl.Items.Remove(main_window.MainTabControl.SelectedItem);
            }
            else
            {
                // A new ApplicationDataModel is assigned rather than the old one updated, so the
                // recent documents binding is rebuilt with the new entry.
                main_window.docs.AddFileToTheList(filename);
                main_window.RecentDocs.DataContext = new ApplicationDataModel(main_window);
            }
            return main_window;
        }
        /// <summary>
        /// Runs once per process before any MainWindow exists. Each callback is registered only
        /// when none is set yet, so a handler already in place is kept and this class's handler is
        /// never added twice.
        /// </summary>
        static MainWindow()
        {
            Trace.WriteLine("Entering MainWindow static constructor.", "edRemoteWindow-Construction");
            if (BaseWindow.CreateTopLevelWindowCallback == null)
            {

                BaseWindow.CreateTopLevelWindowCallback += new CreateTopLevelWindowDelegate(MainWindow.CreateTopLevelWindow);
            }
            if (BaseWindow.ToggleAll3DExpMenuStateCallback == null)
            {

                BaseWindow.ToggleAll3DExpMenuStateCallback += new ToggleAll3DExpMenuStateDelegate(MainWindow.ToggleAll3DExpMenuState);
            }
        }

        /// <summary>
        /// Walks every scene of every window and sets the 3DExp login flag on each scene's window,
        /// so a window with several scenes is set once per scene. Scenes whose window or DocProps
        /// is null, such as a window already reset, are skipped.
        /// </summary>
        public static void ToggleAll3DExpMenuState(bool isloggedin)
        {
            foreach (SceneMain scenewindow in SceneMain.SceneCollection)
            {
                if (scenewindow != null && scenewindow.GetMainWindow != null && scenewindow.GetMainWindow.DocProps != null)
                {
                    ((MainWindow)scenewindow.GetMainWindow).Toggle3DExpMenuState(isloggedin);
                }
            }
        }

        /// <summary>
        /// Setting the flag on DocProps updates the bound menu entries of this window.
        /// </summary>
        public void Toggle3DExpMenuState(bool isloggedin)
        {
            DocProps.Is3DExpLoggedIn = isloggedin;
        }

        //On Close Window Click 
        public void CloseOrExit(SceneMain.ExitOrCloseDelegate iDel)
        {
            iDel();
        }

        //On Close Tab
        public void CloseTab()
        {
            // Requires mDoc and mSceneWindow; mDoc is set to null further down, so a call with no
            // document open does nothing. In remote mode the warning watermark is switched back
            // on, undoing the switch made before opening.
            if (mDoc == null)
                return;
            if (BaseWindow.IsRemote == true)
            {
                BaseWindow.EdwApp.GetOptions().SetAlwaysShowWarningWatermark(1);
            }

            // A document loaded as a child of another is unlinked from its parent before it is
            // torn down.
            if (mDoc.GetParentDoc() != null)
            {
                mDoc.GetParentDoc().RemoveChildReferrence(mDoc);
            }

            // Open view dialogs are closed while mDoc is still set.
            this.TurnOffAllViewDialogs(null);

            // The scene leaves this window's scene list and the bound scene count drops by one;
            // when that was the last scene, RemoveDocument and LastFileClosed run.
            ScenesPerMainWindow.Remove(mSceneWindow);
            DocProps.SceneCount -= 1;
            if (ScenesPerMainWindow.Count == 0)
            {
                RemoveDocument();
                LastFileClosed();
            }
            // Destroy old window
            mSceneWindow.DestroyViewAndDocument();

            // Destroy old document
            mDoc.DisconnectAllMgrs();
            // After the view and document have been destroyed and the managers disconnected, the
            // scene's own Closed handler is run directly with null arguments.
            mSceneWindow.SceneMain_Closed(null, null);

            // if see application window closed
            if (ScenesPerMainWindow.Count == 0 && mainWindowCollection.Count > 1)
            {
                // An emptied window closes only while other windows remain: it leaves the
                // collection, mIsClosing lets MainWindow_Closed clean up, and the last window left
                // in the collection is activated. When this is the only window it stays open with
                // no document.
                mainWindowCollection.Remove(this);
                mIsClosing = true;
                this.Close();
                mainWindowCollection[mainWindowCollection.Count - 1].Activate();
            }

            // With no scenes left the window appears on the taskbar, except in remote mode.
            if (ScenesPerMainWindow.Count == 0)
                this.ShowInTaskbar = IsRemote ? false : true;
            // The document and view manager references are cleared, so later commands do nothing
            // and a repeated CloseTab returns at its first check.
            mDoc = null;
            mViewMgr = null;
            mSceneWindow.Hide();

            // In remote mode the selected tab is removed only under the render system and only
            // when a tab is selected; outside remote mode the selected tab is always removed.
            if (BaseWindow.IsRemote == true)
            {
                if (this.MainTabControl.SelectedItem != null && this.IsRenderSystem == true && this.MainTabControl.Items.Count > 0)
                {
                    this.MainTabControl.Items.Remove(this.MainTabControl.SelectedItem);
                }
            }
            else
            {
                this.MainTabControl.Items.Remove(this.MainTabControl.SelectedItem);
            }
        }

        //Create New Tab
        public void CreateNewTab(String filename, DocumentType icontype, SceneMain mSceneWindow)
        {
            // Chooses the tab icon: an attachment (AttachmentId of 0 or more on the window's
            // current scene field, not the parameter) takes precedence over document type; part,
            // assembly and drawing each have an icon and any other type leaves the path empty.
            string ICONLOCATION = string.Empty;
            if (this.mSceneWindow.Doc.AttachmentId >= 0)
            {
                ICONLOCATION = "images/attachment.png";
            }
            else
            {
                if (icontype == DocumentType.EDRW_PART)
                {
                    ICONLOCATION = "Images/ePart.png";
                }
                else if (icontype == DocumentType.EDRW_ASSEMBLY)
                {
                    ICONLOCATION = "Images/ctassemnor.png";
                }
                else if (icontype == DocumentType.EDRW_DRAWING)
                {
                    ICONLOCATION = "Images/sheet_active.png";
                }
            }
            // The tab is added with the scene passed in, not the window's current scene field.
            this.MainTabControl.AddTabItem(filename, ICONLOCATION, mSceneWindow);
        }

        /// <summary>
        /// Static, so it is shared by all windows: the one-argument overload reuses the last value
        /// any window passed.
        /// </summary>
        static bool ShowBtbControl = true;
        /// <summary>
        /// Refits with the last bottom-bar setting; bForce resizes scene windows even when their
        /// size already matches.
        /// </summary>
        public void FitIntoGraphicsArea(bool bForce = false)
        {
            FitIntoGraphicsArea(ShowBtbControl, bForce);
        }
        /// <summary>
        /// Sizes and places every scene window of this window over its area. For example, an
        /// ActualHeight of 800 with the bar shown gives each scene window Height 800 - 54 = 746,
        /// the window's Width, and the window's Top and Left; with the bar hidden or ShowButtons at
        /// 0 the scene height is the full 800.
        /// </summary>
        public void FitIntoGraphicsArea(bool show, bool bForce = false)
        {
            ShowBtbControl = show;
            double mMainWindowWidth;
            double mMainWindowHeight;
            // Window height comes from ActualHeight, or from Height when ActualHeight is NaN.
            if (double.IsNaN(ActualHeight))
            {
                mMainWindowHeight = this.Height;
            }
            else
            {
                mMainWindowHeight = ActualHeight;
            }
            double tcHeight;
            // The tab strip and bottom bar use their explicit Height, or their ActualHeight when
            // Height is NaN (not set).
            if (double.IsNaN(this.TabCtrlControl.TabControlGrid.Height))
            {
                tcHeight = this.TabCtrlControl.TabControlGrid.ActualHeight;
            }
            else
            {
                tcHeight = this.TabCtrlControl.TabControlGrid.Height;
            }
            double bbHeight;
            if (double.IsNaN(this.BtbControl.BottomBarGrid.Height))
            {
                bbHeight = this.BtbControl.BottomBarGrid.ActualHeight;
            }
            else
            {
                bbHeight = this.BtbControl.BottomBarGrid.Height;
            }

            // A bottom bar not laid out yet reports under 1, so 54 is used in its place.
            if (bbHeight < 1)
            {
                bbHeight = 54;
            }

            // A zero ShowButtons option or a hidden bar overrides the measured height, so the
            // scene windows take the full window height.
            if (OptionsUtils.ShowButtons == 0 || !ShowBtbControl)
                bbHeight = 0;

            double mMainWindowLeft = this.Left;
            double mMainWindowTop = this.Top;
            mMainWindowWidth = this.Width;
            foreach (SceneMain scenewindow in ScenesPerMainWindow)
            {
                // The tab strip height only enters the check for whether a resize is needed; the
                // height actually set subtracts the bottom bar alone.
                if (bForce || scenewindow.Width != mMainWindowWidth ||
                    scenewindow.Height != mMainWindowHeight - tcHeight - bbHeight)
                {
                    // Negative sizes are not assigned, so a window shorter than the bottom bar
                    // keeps the scene's previous height.
                    if (mMainWindowWidth >= 0)
                    {
                        scenewindow.Width = mMainWindowWidth;
                    }
                    if ((mMainWindowHeight - bbHeight) >= 0)
                    {
                        scenewindow.Height = mMainWindowHeight - bbHeight;
                    }
                    scenewindow.Top = mMainWindowTop;
                    scenewindow.Left = mMainWindowLeft;
                    // A window at or below mMinSupportedHeight, or a minimized one, minimizes its
                    // scene windows and marks them MINIMIZED; otherwise they are brought into
                    // view.
                    if (mMainWindowHeight <= mMinSupportedHeight ||
                        WindowState == WindowState.Minimized)
                    {
                        scenewindow.Minimize();
                        scenewindow.InternalState = SceneMainWindowState.MINIMIZED;
                    }
                    else
                    {
                        scenewindow.BringIntoView();
                    }
                }
            }
        }
        /// <summary>
        /// The close button tears down the current tab through CloseOrExit.
        /// </summary>
        public void OnCloseWindowClick(object sender, RoutedEventArgs e)
        {
            CloseOrExit(new SceneMain.ExitOrCloseDelegate(CloseTab));
        }
        /// <summary>
        /// Escape closes open view dialogs and, for an assembly, returns the component panel to its
        /// default wireframe group with the hide/show, isolate and transparent toggles cleared.
        /// </summary>
        public void OnEscapeCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TurnOffAllViewDialogs(null);

            if (mDoc != null && mDoc.isAssembly)
            {
                BtbControl.Components.mRenderGroup = (int)Components.ComponentsRender.COMPONENTS_DEFAULT_WIREFRAME;
                BtbControl.Components.TtHideShow.IsChecked = false;
                BtbControl.Components.TtIsolate.IsChecked = false;
                BtbControl.Components.TtTransSolid.IsChecked = false;
            }
        }

        public void OnFileOpenCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            FileOpen(sender, e);
        }

        /// <summary>
        /// Clears IsRenderSystem so OpenCmdExecuted goes through the standard open dialog and opens
        /// the file itself, and keeps Is_FileOpenDlg true only while that call runs.
        /// </summary>
        void FileOpen(object sender, RoutedEventArgs e)
        {
            IsRenderSystem = false;
            Is_FileOpenDlg = true;
            OpenCmdExecuted(sender, null);
            Is_FileOpenDlg = false;
        }

        /// <summary>
        /// Asks for a file and opens it. Under the render system, the RSED_TREE_DLG environment
        /// variable, when it equals true in any case, selects the multi-file dialog; in that branch
        /// read_only stays false and the load-edges choice is read even when the dialog is
        /// cancelled.
        /// </summary>
        void OpenCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            bool read_only = false;
            bool loadEdges = false;
            string filename = "";

            if (IsRenderSystem)
            {
                string renderTreeDialog = Environment.GetEnvironmentVariable("RSED_TREE_DLG");
                if (!string.IsNullOrWhiteSpace(renderTreeDialog) && string.Compare(renderTreeDialog, "true", true) == 0)
                {
                    eMultiOpenFileDialog dlg = new eMultiOpenFileDialog();
                    dlg.Owner = this;
                    if (dlg.ShowDialog() == true)
                    {
                        filename = dlg.FileNames;
                    }
                    loadEdges = dlg.GetLoadEdges();
                }
                else
                {
                    filename = eOpenFileDialog.eOpenFile(out read_only, out loadEdges, IsRenderSystem);
                }
            }
            else
            {
                filename = eOpenFileDialog.eOpenFile(out read_only, out loadEdges, IsRenderSystem);
            }

            // Cannot open .markup file directly
            if (string.Compare(System.IO.Path.GetExtension(filename), ".markup", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The comparison ignores case, and an empty name has an empty extension and
                // passes through.
                EModelMessageBox.Show(App.GetResourceString(ResourceStrings.STR_CANNOT_OPEN_MARKUP_DIRECTLY), "eDrawings",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, null);
                return;
            }

            // Realtime rendering don't need to open file through file dialog
            if (!string.IsNullOrWhiteSpace(filename) && !IsRenderSystem)
            {
                OpenFile(filename, false, read_only);

            }
        }

        /// <summary>
        /// Opens a file in a new tab of this window under a busy cursor and returns the scene
        /// window, or null if an exception escapes; the exception goes to the event log only
        /// outside remote mode. A scene that fails to load is still returned, with LoadSuccess
        /// false, after its tab has been torn down.
        /// </summary>
        public edLib.SceneMain OpenFile(String ifilename, bool loadEdges, bool read_only = false, bool openInNewWindow = false, IntPtr remoteParent = default(IntPtr))
        {
            try
            {
                this.TurnOffAllViewDialogs(null);
                // "using" handles hourglass cursor 
                using (new BusyCursor())
                {
                    mFileBeingOpened = ifilename;
                    // A file that no longer exists is dropped from the recent list and the list
                    // rebound; the open is still attempted.
                    if (!File.Exists(ifilename) && docs.RecentDocuments.Contains(ifilename))
                    {
                        docs.RemoveFileFromList(ifilename);
                        this.RecentDocs.DataContext = new ApplicationDataModel(this);
                    }
                    if (BaseWindow.IsRemote == true)
                    {
                        BaseWindow.EdwApp.GetOptions().SetAlwaysShowWarningWatermark(0);
                    }
                    SceneMain loaded_scene_window = SceneMain.OpenFileInNewTab(this, ifilename, read_only, false, -1, loadEdges, remoteParent);
                    // On failure the tab is torn down through CloseTab and the returned scene is
                    // removed from the tab items.
                    if (loaded_scene_window.LoadSuccess == false)
                    {
                        CloseOrExit(new SceneMain.ExitOrCloseDelegate(CloseTab));
                        this.MainTabControl.Items.Remove(loaded_scene_window);
                    }
                    else
                    {
                        // On success the file goes into the recent list, and the show-buttons
                        // toggle becomes visible when the option allows it.
                        docs.AddFileToTheList(ifilename);
                        if (OptionsUtils.AllowShowButtons > 0)
                        {
                            ShowButtonsButton.Visibility = System.Windows.Visibility.Visible;
                        }
                        DocProps?.OnPropertyChanged("BtbButtonsVisibility");
                        // The bar is shown when showing buttons is not restricted
                        // (AllowShowButtons 0) or is switched on; for example AllowShowButtons 1
                        // with ShowButtons 0 hides it. FitIntoGraphicsArea still drops the bar
                        // height to zero whenever ShowButtons is 0.
                        FitIntoGraphicsArea(OptionsUtils.AllowShowButtons == 0 || OptionsUtils.ShowButtons > 0, true);
                    }
                    return loaded_scene_window;
                }
            }
            catch (Exception e)
            {
                if (BaseWindow.IsRemote == false)
                {
                    System.Diagnostics.EventLog.WriteEntry("edRemoteWindow", e.ToString(),
                        EventLogEntryType.Error);
                }
            }
            return null;
        }

        /// <summary>
        /// Undo and redo act on the view manager and do nothing while there is none.
        /// </summary>
        public void OnUndoCmdExecuted(object sender, RoutedEventArgs e)
        {
            if (mViewMgr != null)
            {
                mViewMgr.Undo();
            }
        }

        public void OnRedoCmdExecuted(object sender, RoutedEventArgs e)
        {
            if (mViewMgr != null)
            {
                mViewMgr.Redo();
            }
        }

        /// <summary>
        /// Save, print and page setup act on the current document and do nothing when none is open.
        /// </summary>
        public void SaveCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (mDoc != null)
            {
                mDoc.Save();
            }
        }

        /// <summary>
        /// The dialog is prefilled with the current file name and uses its extension as the
        /// default; SaveAs runs only when the user confirms.
        /// </summary>
        public void SaveAsCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (mDoc != null)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = System.IO.Path.GetFileName(mDoc.FileName);
                dlg.DefaultExt = System.IO.Path.GetExtension(mDoc.FileName);
                if (dlg.ShowDialog(this) == true)
                {
                    mDoc.SaveAs(dlg.FileName);
                }
            }
        }

        public void OnPrintCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (mDoc != null)
            {
                mDoc.Print();
            }
        }

        public void OnFilePageSetup(object sender, RoutedEventArgs e)
        {
            if (mDoc != null)
            {
                mDoc.PageSetup();
            }
        }

        /// <summary>
        /// Sets the view manager's operator to rotate; nothing happens without a view manager.
        /// </summary>
        void OpRotateClick(object sender, RoutedEventArgs e)
        {
            if (mViewMgr != null)
            {
                mViewMgr.CurrentOperator = (int)IEdw_ViewingMgr.Operators.OP_Rotate;
            }
        }

        /// <summary>
        /// Sets the view manager's render mode to wireframe; nothing happens without a view
        /// manager.
        /// </summary>
        void wireframeClick(object sender, RoutedEventArgs e)
        {
            if (mViewMgr != null)
            {
                mViewMgr.CurrentRenderMode = (int)IEdw_ViewingMgr.RenderModes.WireFrame;
            }
        }

        /// <summary>
        /// Replies to the comment selected in the markup panel of the bottom bar.
        /// </summary>
        void CommentReplyClick(object sender, RoutedEventArgs e)
        {
            BtbControl.Markup.MarkupVM.MarkupSVC.ReplyToSelectedComment();
        }

        /// <summary>
        /// Shows the current document in the application's 3D viewer when one is open.
        /// </summary>
        void Test3DViewerClick(object sender, RoutedEventArgs e)
        {
            if (mDoc != null)
            {
                EdwApp.Show3DViewer(mDoc);
            }
        }

        // The online platform: signing in switches the 3DExp entries of every window on or off, and
        // the other entries act only while signed in.
        void Expl3DExpLoginClick(object sender, RoutedEventArgs e)
        {
            // The login result, true or false, is applied to the menu of every window.
            ToggleAll3DExpMenuState(EdwApp.LogIn3DExp());
        }

        /// <summary>
        /// Logging off clears the flag on every window without calling the application.
        /// </summary>
        void Expl3DExpLogOffClick(object sender, RoutedEventArgs e)
        {
            ToggleAll3DExpMenuState(false);
        }

        /// <summary>
        /// Passes the request name and the current document, which may be null, to the application;
        /// requests made while logged out are ignored.
        /// </summary>
        void Open3DExpIfLoggedIn(string request)
        {
            if (DocProps.Is3DExpLoggedIn)
            {
                EdwApp.Open3DExp(request, mDoc);
            }
        }

        /// <summary>
        /// Each 3DExp entry differs only in the request name it sends.
        /// </summary>
        void m3DExpClick(object sender, RoutedEventArgs e)
        {
            Open3DExpIfLoggedIn("3DExp");
        }

        void Expl3DExpOpenClick(object sender, RoutedEventArgs e)
        {
            Open3DExpIfLoggedIn("Open");
        }

        void Expl3DExpSaveClick(object sender, RoutedEventArgs e)
        {
            Open3DExpIfLoggedIn("Save");
        }

        void Expl3DExpSaveAsNewClick(object sender, RoutedEventArgs e)
        {
            Open3DExpIfLoggedIn("SaveAsNew");
        }

        void Expl3DExpLaunchdbClick(object sender, RoutedEventArgs e)
        {
            Open3DExpIfLoggedIn("LaunchDB");
        }

        void SWYMClick(object sender, RoutedEventArgs e)
        {
            Open3DExpIfLoggedIn("SWYM");
        }

        /// <summary>
        /// Restores a minimized window. It acts when mImplicitMinimized is set or the window is
        /// taller than mMinSupportedHeight, and only if the window is actually minimized. Show is
        /// needed because WindowProc hides the window on minimize. A window that was maximized
        /// before minimizing goes back through Maximize; otherwise the rectangle in the mTB_ fields
        /// is reapplied, the earlier state set, the scene marked NORMAL and the scene windows
        /// refit.
        /// </summary>
        public void RestoreIfMinimized()
        {
            if (mImplicitMinimized == true || Height > mMinSupportedHeight)
            {
                mImplicitMinimized = false;
                if (WindowState.Equals(WindowState.Minimized))
                {
                    Show();
                    this.Visibility = Visibility.Visible;
                    Trace.WriteLine("MainWindow: RestoreIfMinimized");
                    if (mStateBeforeMin == WindowState.Maximized)
                    {
                        Maximize(false);
                    }
                    else
                    {
                        RestoreFromTB();
                        WindowState = mStateBeforeMin;
                        if (mSceneWindow != null)
                        {
                            mSceneWindow.InternalState = SceneMainWindowState.NORMAL;
                        }
                        FitIntoGraphicsArea(true);
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies the size and position held in the base class's mTB_ fields.
        /// </summary>
        public void RestoreFromTB()
        {
            Height = mTB_MainWindowWidthHeight.Y;
            Width = mTB_MainWindowWidthHeight.X;
            Top = mTB_MainWindowXYPos.Y;
            Left = mTB_MainWindowXYPos.X;
        }

        /// <summary>
        /// Toggles between maximized and normal; from minimized it goes straight to maximized.
        /// </summary>
        public void Maximize(bool isMaxButtonClick)
        {
            if (WindowState.Equals(WindowState.Maximized))
            {
                UnMaximizeCoreCode();
            }
            else if (WindowState.Equals(WindowState.Normal))
            {
                MaximiseCoreCode(isMaxButtonClick);
            }
            else if (WindowState.Equals(WindowState.Minimized))
            {
                WindowState = WindowState.Maximized;
                this.Visibility = Visibility.Visible;
                // Copies the non-public _actualLeft and _actualTop values of Window, read through
                // reflection, into Left and Top, so these hold the window's actual position after
                // the state change.
                FieldInfo leftField = typeof(Window).GetField("_actualLeft", BindingFlags.Instance | BindingFlags.NonPublic);
                Left = (double)leftField.GetValue(this);
                FieldInfo topField = typeof(Window).GetField("_actualTop", BindingFlags.Instance | BindingFlags.NonPublic);
                Top = (double)topField.GetValue(this);
                FitIntoGraphicsArea(true);
            }
        }

        /// <summary>
        /// Maximizes the window. A maximize-button click first saves the normal rectangle for
        /// UnMaximizeCoreCode; load, restore, the end of a move and Win+Up pass false and keep the
        /// saved rectangle. Width and Height are then set from the actual size, so the refit works
        /// on the maximized bounds.
        /// </summary>
        public void MaximiseCoreCode(bool isMaxButtonClick)
        {

            if (isMaxButtonClick)
            {
                mMainWindowXYPos.X = this.Left;
                mMainWindowXYPos.Y = this.Top;
                mMainWindowWidthHeight.X = this.Width;
                mMainWindowWidthHeight.Y = this.Height;
            }

            WindowState = System.Windows.WindowState.Maximized;
            FieldInfo leftField = typeof(Window).GetField("_actualLeft", BindingFlags.Instance | BindingFlags.NonPublic);
            this.Left = (double)leftField.GetValue(this);

            FieldInfo topField = typeof(Window).GetField("_actualTop", BindingFlags.Instance | BindingFlags.NonPublic);
            this.Top = (double)topField.GetValue(this);

            this.Width = this.ActualWidth;
            this.Height = this.ActualHeight;

            FitIntoGraphicsArea(true);
        }

        /// <summary>
        /// Returns to the normal state with the saved rectangle. Only positive values are applied:
        /// a saved Left of -1920 and Top of 100 leave Left as it is and set Top to 100. The
        /// position part is skipped while a tab is being dragged.
        /// </summary>
        public void UnMaximizeCoreCode()
        {
            WindowState = WindowState.Normal;
            if (IsInDrag == false)
            {
                if (mMainWindowXYPos.X > 0)
                {
                    this.Left = mMainWindowXYPos.X;
                }
                if (mMainWindowXYPos.Y > 0)
                {
                    this.Top = mMainWindowXYPos.Y;
                }
            }
            if (mMainWindowWidthHeight.X > 0)
            {
                this.Width = mMainWindowWidthHeight.X;
            }
            if (mMainWindowWidthHeight.Y > 0)
            {
                this.Height = mMainWindowWidthHeight.Y;
            }
            FitIntoGraphicsArea(true);
        }

        /// <summary>
        /// Brings the HUD toggles in line with the view manager's render mode and operator. The HUD
        /// view update runs even without a view manager, but only when the view panel is not in
        /// use. Values not listed leave the toggles as they are.
        /// </summary>
        void MainWindow_UpdateUI()
        {
            if (!IsViewPanelInUse)
                HudControl.OnViewUpdated(null, null);

            if (mViewMgr == null)
                return;

            // Exactly one render toggle is checked per mode, as coded: HiddenLinesVisible checks
            // THiddenLine and WireFrame checks THiddenLinesVisible.
            switch (mViewMgr.CurrentRenderMode)
            {
                case (int)IEdw_ViewingMgr.RenderModes.Shaded:
                    this.HudControl.TShaded.IsChecked = true;
                    HudControl.THiddenLine.IsChecked = false;
                    HudControl.TShadedwEdges.IsChecked = false;
                    HudControl.THiddenLinesRemoved.IsChecked = false;
                    HudControl.THiddenLinesVisible.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.RenderModes.HiddenLinesRemoved:
                    HudControl.TShaded.IsChecked = false;
                    HudControl.THiddenLine.IsChecked = false;
                    HudControl.TShadedwEdges.IsChecked = false;
                    HudControl.THiddenLinesRemoved.IsChecked = true;
                    HudControl.THiddenLinesVisible.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.RenderModes.HiddenLinesVisible:
                    HudControl.TShaded.IsChecked = false;
                    HudControl.THiddenLine.IsChecked = true;
                    HudControl.TShadedwEdges.IsChecked = false;
                    HudControl.THiddenLinesRemoved.IsChecked = false;
                    HudControl.THiddenLinesVisible.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.RenderModes.ShadedWithEdges:
                    HudControl.TShaded.IsChecked = false;
                    HudControl.THiddenLine.IsChecked = false;
                    HudControl.TShadedwEdges.IsChecked = true;
                    HudControl.THiddenLinesRemoved.IsChecked = false;
                    HudControl.THiddenLinesVisible.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.RenderModes.WireFrame:
                    HudControl.TShaded.IsChecked = false;
                    HudControl.THiddenLine.IsChecked = false;
                    HudControl.TShadedwEdges.IsChecked = false;
                    HudControl.THiddenLinesRemoved.IsChecked = false;
                    HudControl.THiddenLinesVisible.IsChecked = true;
                    break;

                default:
                    break;
            }

            // NoOperation clears all operator toggles, and OP_Select checks the pointer toggle.
            switch (mViewMgr.CurrentOperator)
            {
                case (int)IEdw_ViewingMgr.Operators.NoOperation:
                    HudControl.TPointerReset.IsChecked = false;
                    HudControl.TPan.IsChecked = false;
                    HudControl.TRotate.IsChecked = false;
                    HudControl.TZoomInOut.IsChecked = false;
                    HudControl.TZoomWindow.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.Operators.OP_Select:
                    HudControl.TPointerReset.IsChecked = true;
                    HudControl.TPan.IsChecked = false;
                    HudControl.TRotate.IsChecked = false;
                    HudControl.TZoomInOut.IsChecked = false;
                    HudControl.TZoomWindow.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.Operators.OP_Pan:
                    HudControl.TPointerReset.IsChecked = false;
                    HudControl.TPan.IsChecked = true;
                    HudControl.TRotate.IsChecked = false;
                    HudControl.TZoomInOut.IsChecked = false;
                    HudControl.TZoomWindow.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.Operators.OP_Rotate:
                    HudControl.TPointerReset.IsChecked = false;
                    HudControl.TPan.IsChecked = false;
                    HudControl.TRotate.IsChecked = true;
                    HudControl.TZoomInOut.IsChecked = false;
                    HudControl.TZoomWindow.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.Operators.OP_ZoomInOut:
                    HudControl.TPointerReset.IsChecked = false;
                    HudControl.TPan.IsChecked = false;
                    HudControl.TRotate.IsChecked = false;
                    HudControl.TZoomInOut.IsChecked = true;
                    HudControl.TZoomWindow.IsChecked = false;
                    break;
                case (int)IEdw_ViewingMgr.Operators.OP_ZoomWindow:
                    HudControl.TPointerReset.IsChecked = false;
                    HudControl.TPan.IsChecked = false;
                    HudControl.TRotate.IsChecked = false;
                    HudControl.TZoomInOut.IsChecked = false;
                    HudControl.TZoomWindow.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Hides the loading indicator. It returns at once when the grid is missing or already
        /// hidden; otherwise it runs synchronously on the grid's dispatcher at Render priority,
        /// stops the LoadingDotAnimation storyboard if the window's resources hold it, and
        /// collapses the grid.
        /// </summary>
        void StopProgressBar()
        {
            if (LoadingGrid == null) return;
            if (LoadingGrid.Visibility != Visibility.Visible)
                return;

            this.LoadingGrid.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new System.Windows.Threading.DispatcherOperationCallback
                (delegate
                {
                    Storyboard storyBoard = this.Resources["LoadingDotAnimation"] as Storyboard;
                    if (storyBoard != null)
                        storyBoard.Stop();
                    LoadingGrid.Visibility = System.Windows.Visibility.Collapsed;
                    return null;
                }
                  ), null);
        }

        void ResetSWX3DPrintManager()
        {
        }

        /// <summary>
        /// Decides from the file extension, compared without case, whether the current file can go
        /// to the 3D print marketplace: .STL and .SLDPRT always, .EPRT only when the document
        /// allows STL export, anything else not. A null extension or null DocProps leaves the flag
        /// unchanged.
        /// </summary>
        void ShowOrHide3DPrintMarketplace()
        {
            if (DocProps != null)
            {
                switch (DocProps.fileext)
                {
                    case null:
                        break;
                    case string a when a.Equals(".STL", StringComparison.OrdinalIgnoreCase):
                    case string b when b.Equals(".SLDPRT", StringComparison.OrdinalIgnoreCase):
                        DocProps.IsMarketplaceUploadable = true;
                        break;
                    case string a when a.Equals(".EPRT", StringComparison.OrdinalIgnoreCase):
                        if (mDoc != null && mDoc.IsExportSTLOkay())
                            DocProps.IsMarketplaceUploadable = true;
                        else
                            DocProps.IsMarketplaceUploadable = false;
                        break;
                    default:
                        DocProps.IsMarketplaceUploadable = false;
                        break;
                }
            }
        }

        /// Events
		
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the window from the startup rectangle if one was given, otherwise from the
            // registry (default 0, 0, 1024 by 768). The same rectangle is kept as the normal
            // bounds for a later un-maximize.
            Rect windowRect = new Rect();
            if (EntryPoint.startupWindowRect.IsEmpty == false)
            {
                windowRect = EntryPoint.startupWindowRect;
                Trace.WriteLine(String.Format("MainWindow_Loaded. startupWindowRect NOT Empty {0} {1} {2} {3}",
                    windowRect.X, windowRect.Y, windowRect.Width, windowRect.Height), "edRemoteWindow-Construction");
            }
            else
            {
                windowRect = GetWindowPositionFromRegistry();
                Trace.WriteLine(String.Format("MainWindow_Loaded. startupWindowRect IS Empty {0} {1} {2} {3}",
                    windowRect.X, windowRect.Y, windowRect.Width, windowRect.Height), "edRemoteWindow-Construction");
            }
            mMainWindowXYPos.X = windowRect.Left;
            mMainWindowXYPos.Y = windowRect.Top;
            mMainWindowWidthHeight.X = windowRect.Width;
            mMainWindowWidthHeight.Y = windowRect.Height;
            // With a startup rectangle the window never opens maximized, because only the registry
            // read sets mShowMaximized.
            if (mShowMaximized)
            {
                Maximize(false);
            }
            else
            {
                this.Left = windowRect.Left;
                this.Top = windowRect.Top;
                this.Width = windowRect.Width;
                this.Height = windowRect.Height;
            }
            // A remote window that starts at or below mMinSupportedHeight is minimized, which
            // WindowProc turns into hiding it.
            if (BaseWindow.IsRemote == true)
            {
                if (this.Height <= mMinSupportedHeight)
                {
                    this.Minimize();
                }
            }

            if (this != null)
            {
                // The handle exists here because SourceInitialized has already run; the window is
                // activated and its handle given to the application as the main window.
                IntPtr WindowHandle = new WindowInteropHelper(this).Handle;
                Utilities.ActivateWindow(WindowHandle);
                BaseWindow.EdwApp.SetMainHWND(WindowHandle);
            }

            try
            {
                if (BaseWindow.IsRemote == true)
                {
                    // The host process is looked up by the id handed over at startup; its
                    // lower-cased name is what the monitor compares against.
                    parentProcessName = System.Diagnostics.Process.GetProcessById(EntryPoint.remoteProcessId).ProcessName.ToLower();
                }
            }
            catch (Exception exc)
            {
                if (BaseWindow.IsRemote == false)
                {
                    System.Diagnostics.EventLog.WriteEntry("edRemoteWindow", exc.ToString(), EventLogEntryType.Error);
                }
                else
                {
                    // The host could not be read, e.g. it has already exited: with no host name
                    // the monitor ends its loop at once and closes this window.
                    Trace.WriteLine(exc.ToString(), "edRemoteWindow");
                }
            }

            // The monitor runs on its own thread because it blocks in a sleep loop.
            if (BaseWindow.IsRemote == true)
            {
                Thread monitorExe = new Thread(new ThreadStart(MonitorRemoteWindowExe));
                monitorExe.Start();
            }
        }
        /// <summary>
        /// Polls every two seconds while the process with the host's id still has the recorded
        /// name. The loop ends when the name differs, for instance when the id now belongs to
        /// another process, or when GetProcessById throws because no process has that id. It then
        /// closes the self host, tears down the tab, closes the window and kills the current
        /// process, all on the window's dispatcher.
        /// </summary>
        static void MonitorRemoteWindowExe()
        {
            try
            {
                do
                {
                    System.Threading.Thread.Sleep(2000);
                } while (
                    !string.IsNullOrEmpty(parentProcessName) &&
                    System.Diagnostics.Process.GetProcessById(
                        EntryPoint.remoteProcessId).ProcessName.ToLower().CompareTo(parentProcessName) == 0);
            }
            catch (Exception exc)
            {
                if (BaseWindow.IsRemote == false)
                {
                    System.Diagnostics.EventLog.WriteEntry("edRemoteWindow", exc.ToString(),
                        EventLogEntryType.Error);
                }
            }

            // If no window was ever constructed there is nothing to close, and the process is left
            // running.
            if (MainWindow.Instance == null)
            {
                Trace.WriteLine("RemoteWindow not yet created.", "edRemoteWindow");
                return;
            }
            // BeginInvoke moves the shutdown onto the window's UI thread, where the window and its
            // tab must be touched.
            MainWindow.Instance.Dispatcher.BeginInvoke(((Action)(() =>
            {
                try
                {
                    if (EntryPoint.selfHost != null)
                        EntryPoint.selfHost.Close();
                    MainWindow.Instance.CloseTab();
                    MainWindow.Instance.Close();
                    // Kill ends the process even if closing left other windows or threads alive.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch (Exception e)
                {
                    if (BaseWindow.IsRemote == false)
                    {
                        System.Diagnostics.EventLog.WriteEntry("edRemoteWindow", e.ToString(),
                            EventLogEntryType.Error);
                    }
                }
            })), null);
        }
        /// <summary>
        /// Reads the saved rectangle from the current user's General key for this version. Each
        /// value is kept only within its range: Left and Top in (0, 4096], Width in (1024, 8192],
        /// Height in (768, 8192]; a stored Width of 900 keeps the default 1024. A missing key or
        /// value throws on the cast and is swallowed, keeping the values read so far. A
        /// ShowMaximized of 1 sets mShowMaximized as a side effect.
        /// </summary>
        Rect GetWindowPositionFromRegistry()
        {
            Rect windowRect = new Rect(0, 0, 1024, 768);
            try
            {
                RegistryKey regKey = null;
                using (regKey = Registry.CurrentUser.OpenSubKey("Software\\eDrawings\\" + eModelUtilities.GetVersion() + "\\General"))
                {
                    int value = (int)regKey.GetValue("Left");
                    if (value > 0 && value <= 4096)
                    {
                        windowRect.X = value;
                    }
                    value = (int)regKey.GetValue("Top");
                    if (value > 0 && value <= 4096)
                    {
                        windowRect.Y = value;
                    }
                    value = (int)regKey.GetValue("Width");
                    if (value > 1024 && value <= 8192)
                    {
                        windowRect.Width = value;
                    }
                    value = (int)regKey.GetValue("Height");
                    if (value > 768 && value <= 8192)
                    {
                        windowRect.Height = value;
                    }
                    value = (int)regKey.GetValue("ShowMaximized");
                    if (value == 1)
                    {
                        mShowMaximized = true;
                    }
                }
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            catch (Exception)
            {
            }
            return windowRect;
        }
        /// <summary>
        /// The HWND exists only from SourceInitialized on, so the hook is added here and the handle
        /// kept for its removal.
        /// </summary>
        public void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            mHandle = new WindowInteropHelper(this).Handle;
            System.Windows.Interop.HwndSource.FromHwnd(mHandle).AddHook(WindowProc);
        }

        /// <summary>
        /// Static hook shared by every MainWindow; it finds the window from hwnd through
        /// HwndSource.RootVisual or by matching the handles of the scene windows' main windows. It
        /// always returns zero, and handled decides whether WPF and the default procedure still see
        /// the message.
        /// </summary>
        static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_SIZE = 0x0005;
            const int WM_GETMINMAXINFO = 0x0024;
            const int WM_KEYDOWN = 0x0100;
            const int WM_KEYUP = 0x0101;
            const int WM_SYSCOMMAND = 0x0112;
            const int WM_LBUTTONUP = 0x0202;
            const int WM_MOUSEWHEEL = 0x020A;
            const int WM_EXITSIZEMOVE = 0x0232;
            const int SIZE_MINIMIZED = 1;
            const int SC_CLOSE = 0xF060;
            int VK_LWIN = 0x5B;
            int VK_UP = 0x26;
            int VK_DOWN = 0x28;
            switch (msg)
            {
                // A minimize hides the window entirely; RestoreIfMinimized shows it again.
                case WM_SIZE:
                    MainWindow main_window = (MainWindow)System.Windows.Interop.HwndSource.FromHwnd(hwnd).RootVisual;
                    if (wParam.ToInt32() == SIZE_MINIMIZED && main_window != null)
                    {
                        main_window.Hide();
                    }
                    break;
                // A left-button release anywhere in a window that has markup and a visible markup
                // panel ends markup edit mode.
                case WM_LBUTTONUP:
                    BaseWindow base_window = ((Window)System.Windows.Interop.HwndSource.FromHwnd(hwnd).RootVisual) as BaseWindow;
                    if (base_window != null && base_window.DocProps.has_markup && base_window.BtbControl.Markup != null &&
                        base_window.BtbControl.Markup.Visibility == System.Windows.Visibility.Visible)
                    {
                        base_window.BtbControl.Markup.MarkupVM.MarkupSVC.ExitEditMode();
                    }
                    break;
                // WindowsMinMaxHelper sets the maximized size and position, and the message is
                // marked handled so WPF does not override them.
                case WM_GETMINMAXINFO:
                    WindowsMinMaxHelper.SetMaximalRectangleForWindow(hwnd, lParam);
                    handled = true;
                    break;
                // A system close (title-bar close, system menu or Alt+F4) posts a quit message
                // instead of closing the window; other system commands go on to default handling.
                case WM_SYSCOMMAND:
                    if (wParam.ToInt32() == SC_CLOSE)
                    {
                        DllImports.PostQuitMessage(0);
                        handled = true;
                    }
                    else
                    {
                        handled = false;
                    }
                    break;
                // At the end of a user move or resize the current rectangle is stored as the
                // normal bounds, and a maximized window has MaximiseCoreCode(false) applied again.
                // With no scenes open anywhere the window from hwnd is used; otherwise the scene
                // whose main window has this hwnd is found.
                case WM_EXITSIZEMOVE:
                    MainWindow main_wind = (MainWindow)System.Windows.Interop.HwndSource.FromHwnd(hwnd).RootVisual;
                    if (main_wind != null)
                    {
                        main_wind.mMainWindowXYPos.X = main_wind.Left;
                        main_wind.mMainWindowXYPos.Y = main_wind.Top;
                        main_wind.mMainWindowWidthHeight.X = main_wind.Width;
                        main_wind.mMainWindowWidthHeight.Y = main_wind.Height;
                    }
                    if (main_wind != null && SceneMain.SceneCollection.Count == 0)
                    {
                        if (main_wind.WindowState == WindowState.Maximized)
                        {
                            main_wind.MaximiseCoreCode(false);
                        }
                    }
                    else
                    {
                        foreach (SceneMain scenewindow in SceneMain.SceneCollection)
                        {
                            IntPtr sceneHandle = new WindowInteropHelper(scenewindow.GetMainWindow).Handle;
                            if (sceneHandle == hwnd)
                            {
                                if (scenewindow.GetMainWindow.WindowState == WindowState.Maximized)
                                {
                                    ((MainWindow)scenewindow.GetMainWindow).MaximiseCoreCode(false);
                                }
                            }
                        }
                    }
                    handled = true;
                    break;
                // Pressing the left Windows key marks the matching window, so the arrow key-ups
                // below act as Win+Up and Win+Down.
                case WM_KEYDOWN:
                    if (wParam.ToInt32() == VK_LWIN)
                    {
                        foreach (SceneMain scenewindow in SceneMain.SceneCollection)
                        {
                            IntPtr sceneHandle = new WindowInteropHelper(scenewindow.GetMainWindow).Handle;
                            if (sceneHandle == hwnd)
                                scenewindow.GetMainWindow.mIsWindowsKeyPressed = true;
                        }
                        handled = false;
                        break;
                    }
                    break;
                // With the flag set, Up maximizes and Down un-maximizes the window, and releasing
                // the Windows key clears the flag; only the key-ups that act are marked handled.
                case WM_KEYUP:
                    handled = false;
                    if ((wParam.ToInt32() == VK_LWIN) || (wParam.ToInt32() == VK_UP) || (wParam.ToInt32() == VK_DOWN))
                    {
                        foreach (SceneMain scenewindow in SceneMain.SceneCollection)
                        {
                            IntPtr sceneHandle = new WindowInteropHelper(scenewindow.GetMainWindow).Handle;
                            if (sceneHandle == hwnd && scenewindow.GetMainWindow.mIsWindowsKeyPressed)
                            {
                                if (wParam.ToInt32() == VK_UP)
                                {
                                    ((MainWindow)scenewindow.GetMainWindow).MaximiseCoreCode(false);
                                }
                                else if (wParam.ToInt32() == VK_DOWN)
                                {
                                    ((MainWindow)scenewindow.GetMainWindow).UnMaximizeCoreCode();
                                }
                                else
                                {
                                    scenewindow.GetMainWindow.mIsWindowsKeyPressed = false;
                                }
                                handled = true;
                            }
                        }
                    }
                    break;
                // The wheel goes to the view manager only when the top window under the cursor is
                // this window's scene window; the low 32 bits of wParam (key state and wheel
                // delta) and lParam (cursor position) are passed on.
                case WM_MOUSEWHEEL:
                    foreach (SceneMain scenewindow in SceneMain.SceneCollection)
                    {
                        IntPtr sceneHandle = new WindowInteropHelper(scenewindow.GetMainWindow).Handle;
                        if (sceneHandle == hwnd)
                        {
                            IntPtr winhovered = GetHandleOfWindowMouseIsOver();
                            {
                                if (winhovered == new WindowInteropHelper(scenewindow).Handle)
                                {
                                    if (scenewindow.GetMainWindow.mViewMgr != null)
                                    {
                                        scenewindow.GetMainWindow.mViewMgr.MouseWheel((ulong)(uint)wParam.ToInt64(), (int)lParam.ToInt64());
                                    }
                                    handled = true;
                                }
                            }
                        }
                    }
                    break;
                default:
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Returns the last non-zero handle reached by walking GetParent up from the window under
        /// the cursor, or zero when there is no window there.
        /// </summary>
        static public IntPtr GetHandleOfWindowMouseIsOver()
        {
            WindowsMinMaxHelper.POINT p;
            GetCursorPos(out p);

            IntPtr hwnd = WindowFromPoint(p);
            IntPtr hRoot = IntPtr.Zero;

            while (hwnd != IntPtr.Zero)
            {
                hRoot = hwnd;
                hwnd = GetParent(hwnd);
            }

            return hRoot;
        }
        /// <summary>
        /// Moving the window refits the scene windows so they stay over it.
        /// </summary>
        void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            FitIntoGraphicsArea(true);
        }

        /// <summary>
        /// Makes this window's document the application's active document when the window holds a
        /// scene.
        /// </summary>
        void MainWindow_OnActivated(object sender, EventArgs e)
        {
            if (ScenesPerMainWindow.Count >= 1)
            {
                EdwApp.SetActiveDocument(mDoc);
            }
        }
        void MainWindow_DeActivated(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.Hide();
            }
        }
        /// <summary>
        /// Tears a tab off into a new window: while a tab is dragged with the left button and the
        /// pointer leaves the tab strip, a new window is created at the pointer, its rectangle
        /// saved to the registry and the selected tab's scene moved into it. A window with a single
        /// tab never tears it off, and nothing happens while a Win32 modal dialog is open.
        /// </summary>
        void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (InWin32ModalDialog) { return; }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // handle the in between states of drawg tabs.
                if (IsInDrag == true)
                {
                    if (this.MainTabControl.Items.Count == 1)
                    {
                        return;
                    }
                    Point pt = e.GetPosition(MainTabControl);
                    if (IsMouseOverControl(this.MainTabControl, pt) == false)
                    {
                        e.Handled = true;
                        MainWindow newMainWindow = new MainWindow();
                        pt = this.MainTabControl.PointToScreen(pt);
                        // The new window is placed 30 left of and 50 above the pointer's screen
                        // point, with this window's size; a pointer at (500, 300) gives Left 470
                        // and Top 250.
                        newMainWindow.Left = pt.X - 30;
                        newMainWindow.Top = pt.Y - 50;
                        newMainWindow.Width = this.Width;
                        newMainWindow.Height = this.Height;
                        // Saved before the new window loads, because MainWindow_Loaded reads its
                        // rectangle from the registry when no startup rectangle is set.
                        newMainWindow.SetWindowPostionToRegistry();
                        edLib.eTabItem item = (edLib.eTabItem)this.MainTabControl.SelectedItem;
                        this.DetachFromWindow(item.mSceneWindow);
                        this.AttachTabToWindow(item.mSceneWindow, newMainWindow, false);
                    }
                }
            }
        }
        /// <summary>
        /// Swallows left clicks while a Win32 modal dialog is open.
        /// </summary>
        void MainWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (InWin32ModalDialog)
            {
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// Resizing the window refits the scene windows to the new size.
        /// </summary>
        void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FitIntoGraphicsArea(true);
        }

        /// <summary>
        /// Treats the point as over the tab strip when it lies between 0 and this window's Width
        /// horizontally and between 0 and the control's Height vertically; a null control counts as
        /// outside.
        /// </summary>
        public bool IsMouseOverControl(edLib.eTabControl control, Point pt)
        {
            if (control == null)
                return false;
            return (pt.X >= 0 && pt.Y >= 0 && pt.X <= this.Width && pt.Y <= control.Height);
        }

        /// <summary>
        /// Stores the window rectangle and maximized state in the current user's General key for
        /// this version; any failure is ignored, and the key is closed either way.
        /// </summary>
        private void SetWindowPostionToRegistry()
        {
            Rect rect = new Rect(Left, Top, Width, Height);
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.CurrentUser.CreateSubKey("Software\\eDrawings\\" + eModelUtilities.GetVersion() + "\\General");
                regKey.SetValue("Left", rect.Left, RegistryValueKind.DWord);
                regKey.SetValue("Top", rect.Top, RegistryValueKind.DWord);
                regKey.SetValue("Width", rect.Width, RegistryValueKind.DWord);
                regKey.SetValue("Height", rect.Height, RegistryValueKind.DWord);
                regKey.SetValue("ShowMaximized", (this.WindowState == WindowState.Maximized) ? 1 : 0, RegistryValueKind.DWord);
            }
            catch (Exception)
            {
            }
            if (regKey != null)
            {
                regKey.Close();
            }
        }

        /// <summary>
        /// The New entry shows the same open dialog as Open.
        /// </summary>
        private void FileNew_Click(object sender, RoutedEventArgs e)
        {
            FileOpen(sender, e);
        }

        /// <summary>
        /// Raised through OnPropertyChanged; CreateTopLevelWindow attaches window_PropertyChanged
        /// to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Mirrors the read_only text of the document properties into the eReadOnly TextBlock of
        /// the selected tab's template once the document is loaded and a tab is selected; a
        /// template without that element is ignored.
        /// </summary>
        void mDocProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DocumentProperties && e.PropertyName.Equals("read_only"))
            {
                if (this.DocProps.is_loaded && this.MainTabControl.SelectedItem != null)
                {
                    TextBlock readOnly = ((eTabItem)this.MainTabControl.SelectedItem).Template.FindName("eReadOnly", (eTabItem)this.MainTabControl.SelectedItem) as TextBlock;
                    if (readOnly == null) return;
                    readOnly.Text = this.DocProps.read_only;
                }
            }
        }
        static private void window_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Cleans up only when CloseTab set mIsClosing: it resets the window, detaches this
        /// handler, removes the Win32 hook and clears the command bindings.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            if (!this.mIsClosing)
                return;
            ResetMainWindow();
            this.Closed -= new EventHandler(MainWindow_Closed);
            HwndSource hWndSrc = System.Windows.Interop.HwndSource.FromHwnd(this.mHandle);
            hWndSrc?.RemoveHook(MainWindow.WindowProc);
            this.CommandBindings.Clear();
        }

        /// <summary>
        /// Unsubscribes the window from its own events, the view manager, the tab control and the
        /// document, then clears DocProps. Removal with a new delegate instance works because
        /// delegates compare by target and method. Code that runs later has to cope with a null
        /// DocProps, as the ?. calls in OpenFile and ShowButtonsButton_Click do.
        /// </summary>
        internal void ResetMainWindow()
        {
            this.SourceInitialized -= new EventHandler(MainWindow_SourceInitialized);
            this.Loaded -= new RoutedEventHandler(MainWindow_Loaded);

            if (mViewMgr != null)
            {
                mViewMgr.OnCameraChange -= new IEdw_ViewingMgr.CameraChangeDelegate(MainWindow_OnCameraChange);
                mViewMgr.OnCameraChangeFinished -= new IEdw_ViewingMgr.CameraChangeFinishedDelegate(MainWindow_OnCameraChangeFinished);
                mViewMgr.OnClickEmptySpace -= new IEdw_ViewingMgr.ClickEmptySpaceDelegate(MainWindow_OnClickEmptySpace);
                mViewMgr.OnFaceSelectionChanged -= new IEdw_ViewingMgr.FaceSelectionChangedDelegate(OnUpdateNormalSelection);
                mViewMgr.OnComponentSelectionChanged -= new IEdw_ViewingMgr.ComponentSelectionChangedDelegate(OnUpdateNormalSelection);
                mViewMgr.OnUpdateUI -= new IEdw_ViewingMgr.UpdateUIDelegate(MainWindow_UpdateUI);
                mViewMgr.OnModelModified -= new IEdw_ViewingMgr.ModelModifiedDelegate(OnModelModified);
            }

            if (this.MainTabControl != null)
            {
                this.MainTabControl.TabItemAdded -= new EventHandler<eTabItemEventArgs>(mainTabControl_TabItemAdded);
            }
            if (this.MainTabControl != null)
            {
                this.MainTabControl.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.mainTabControl_SelectionChanged);
            }
            if (this.TabCtrlControl.TabControlGrid != null)
            {
                this.TabCtrlControl.TabControlGrid.Drop -= new DragEventHandler(TabControl_Grid_Drop);
            }
            if (this.MainTabControl != null)
            {
                this.MainTabControl.PreviewDragEnter -= new DragEventHandler(mainTabControl_PreviewDragEnter);
            }
            if (this.MainTabControl != null)
            {
                this.MainTabControl.MouseMove -= new MouseEventHandler(mainTabControl_MouseMove);
            }
            if (this.MainTabControl != null)
            {
                this.MainTabControl.GiveFeedback -= new GiveFeedbackEventHandler(mainTabControl_GiveFeedback);
            }
            this.SizeChanged -= new SizeChangedEventHandler(MainWindow_SizeChanged);
            this.LocationChanged -= new EventHandler(MainWindow_LocationChanged);
            this.Activated -= new EventHandler(MainWindow_OnActivated);

            if (this.mDoc != null)
            {
                this.mDoc.OnDocFileLoadFinished -= new IEdw_Doc.DocFileLoadFinishedDelegate(OnDocFileLoadFinished);
                this.mDoc.OnDocFileLoading -= new IEdw_Doc.DocFileLoadingDelegate(OnDocFileLoading);
                this.mDoc.OnDocFileLoadStarted -= new IEdw_Doc.DocFileLoadStartedDelegate(OnDocFileLoadStarted);
                this.mDoc.OnDocStatus -= new IEdw_Doc.DocStatusDelegate(base.OnDocStatus);
            }

            // The base handlers go after the document's load and status handlers, and the
            // document's managers are disconnected before its remaining handlers are removed.
            this.RemoveAllEventHandlers();

            if (this.mDoc != null)
            {
                this.mDoc.DisconnectAllMgrs();
            }
            if (this.mDoc != null)
            {
                this.mDoc.OnDropFileDone -= new IEdw_Doc.DropFileDone(mDoc_OnDropFileDone);
            }
            if (this.mDoc != null)
            {
                this.mDoc.OnUndoMenuChange -= new IEdw_Doc.UndoMenuChange(ChangeUndoUIState);
            }
            if (this.mDoc != null)
            {
                this.mDoc.OnRedoMenuChange -= new IEdw_Doc.RedoMenuChange(ChangeRedoUIState);
            }
            if (this.mDoc != null)
            {
                this.mDoc.OnWin32ModalDialog -= new IEdw_Doc.Win32ModalDialog(mDoc_OnWin32ModalDialog);
            }
            if (this.mDoc != null)
            {
                this.mDoc.OnDocFileNameChanged -= new IEdw_Doc.DocFileNameChangedDelegate(mDoc_OnDocFileNameChanged);
            }
            // Cleared last, after every handler that could read it is gone.
            DocProps = null;
        }

        /// <summary>
        /// Exit closes the self host, if any, and kills the process, so the window's Closing and
        /// Closed handlers never run.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            EntryPoint.selfHost?.Close();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Persists the toggle as 1 or 0 (null counts as off), notifies the bar visibility binding
        /// and refits the scene windows with the bar shown or hidden.
        /// </summary>
        private void ShowButtonsButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = sender as ToggleButton;
            if (toggleButton == null)
                return;

            OptionsUtils.ShowButtons = toggleButton.IsChecked.GetValueOrDefault() ? 1 : 0;
            DocProps?.OnPropertyChanged("BtbButtonsVisibility");
			FitIntoGraphicsArea(toggleButton.IsChecked.GetValueOrDefault(), true);
        }
    }
}

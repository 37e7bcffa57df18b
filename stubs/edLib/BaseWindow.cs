// Stand-in for the outside viewer library edLib, which cannot be had here: the base of the program's
// window. It holds the slots, callbacks and state that MainWindow and Remote use, binds the window's
// commands, raises the window's events from plain buttons in the bottom toolbar, and keeps the scenes
// (tabs) of the window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using edLib.Views;
using IEdw;

namespace edLib
{
    public class BaseWindow : Window
    {
        public delegate BaseWindow CreateTopLevelWindowDelegate(string filename, bool read_only, bool IsfromCloud);
        public delegate void ToggleAll3DExpMenuStateDelegate(bool isloggedin);
        public delegate void OpRotateDelegate(object sender, RoutedEventArgs e);
        public delegate void CommentReplyDelegate(object sender, RoutedEventArgs e);
        public delegate void Test3DViewerDelegate(object sender, RoutedEventArgs e);
        public delegate void m3DExpDelegate(object sender, RoutedEventArgs e);
        public delegate void m3DExpOpenDelegate(object sender, RoutedEventArgs e);
        public delegate void m3DExpSaveDelegate(object sender, RoutedEventArgs e);
        public delegate void m3DExpSaveAsNewDelegate(object sender, RoutedEventArgs e);
        public delegate void m3DExpLaunchDBDelegate(object sender, RoutedEventArgs e);
        public delegate void m3DExpLogOffDelegate(object sender, RoutedEventArgs e);
        public delegate void m3DExpLogInDelegate(object sender, RoutedEventArgs e);
        public delegate void tSWYMDelegate(object sender, RoutedEventArgs e);
        public delegate void wireframeDelegate(object sender, RoutedEventArgs e);
        public delegate void CloseOrExitDelegate(SceneMain.ExitOrCloseDelegate iDel);
        public delegate void CreateNewTabDelegate(string filename, DocumentType icontype, SceneMain mSceneWindow);
        public delegate void CloseTabDelegate();
        public delegate void FitIntoGraphicsAreaDelegate(bool show, bool bForce);
        public delegate void OnCloseWindowClickDelegate(object sender, RoutedEventArgs e);
        public delegate void OnEscapeCmdExecutedDelegate(object sender, ExecutedRoutedEventArgs e);
        public delegate void SaveCmdExecutedDelegate(object sender, ExecutedRoutedEventArgs e);
        public delegate void OnFileOpenCmdExecutedDelegate(object sender, ExecutedRoutedEventArgs e);
        public delegate void OnPrintCmdExecutedDelegate(object sender, ExecutedRoutedEventArgs e);
        public delegate void OnFilePageSetupDelegate(object sender, RoutedEventArgs e);
        public delegate void OnFileSaveAsCmdExecutedDelegate(object sender, ExecutedRoutedEventArgs e);
        public delegate void OnUndoCmdExecutedDelegate(object sender, RoutedEventArgs e);
        public delegate void OnRedoCmdExecutedDelegate(object sender, RoutedEventArgs e);
        public delegate void RestoreIfMinimizedDelegate();
        public delegate SceneMain OpenFileDelegate(string ifilename, bool loadEdges, bool read_only, bool openInNewWindow, IntPtr remoteParent);
        public delegate void MainWindow_UpdateUIDelegate();
        public delegate void StopProgressBarDelegate();
        public delegate void ResetSWX3DPrintManagerDelegate();
        public delegate void ShowOrHide3DPrintMarketplaceDelegate();

        static readonly RoutedCommand EscapeCommand = new RoutedCommand("Escape", typeof(BaseWindow),
            new InputGestureCollection { new KeyGesture(Key.Escape) });
        static readonly RoutedCommand CloseWindowCommand = new RoutedCommand("CloseWindow", typeof(BaseWindow),
            new InputGestureCollection { new KeyGesture(Key.F4, ModifierKeys.Control) });

        public static bool IsRemote { get; set; }
        public static Type RemoteType { get; set; }
        public static Type MainWindowType { get; set; }
        public static CreateTopLevelWindowDelegate CreateTopLevelWindowCallback;
        public static ToggleAll3DExpMenuStateDelegate ToggleAll3DExpMenuStateCallback;
        public static BaseWindow Instance { get; internal set; }
        public static IEdw_App EdwApp { get; } = new IEdw_App();
        public static List<BaseWindow> mainWindowCollection = new List<BaseWindow>();

        public event OpRotateDelegate OpRotate;
        public event CommentReplyDelegate CommentReply;
        public event Test3DViewerDelegate Test3DViewer;
        public event m3DExpDelegate m3DExp;
        public event m3DExpOpenDelegate m3DExp_Open;
        public event m3DExpSaveDelegate m3DExp_Save;
        public event m3DExpSaveAsNewDelegate m3DExp_SaveAsNew;
        public event m3DExpLaunchDBDelegate m3DExp_LaunchDB;
        public event m3DExpLogOffDelegate m3DExp_LogOff;
        public event m3DExpLogInDelegate m3DExp_LogIn;
        public event tSWYMDelegate tSWYM;
        public event wireframeDelegate wireframe;

        public CloseOrExitDelegate CloseOrExitCallback;
        public SceneMain.ExitOrCloseDelegate iDel;
        public CreateNewTabDelegate CreateNewTabCallback;
        public CloseTabDelegate CloseTabCallback;
        public FitIntoGraphicsAreaDelegate FitIntoGraphicsAreaCallback;
        public OnCloseWindowClickDelegate OnCloseWindowClickCallback;
        public OnEscapeCmdExecutedDelegate OnEscapeCmdExecutedCallback;
        public SaveCmdExecutedDelegate SaveCmdExecutedCallback;
        public OnFileOpenCmdExecutedDelegate OnFileOpenCmdCallback;
        public OnPrintCmdExecutedDelegate OnPrintCmdExecutedCallback;
        public OnFilePageSetupDelegate OnFilePageSetupCallback;
        public OnFileSaveAsCmdExecutedDelegate OnFileSaveAsCmdExecutedCallback;
        public OnUndoCmdExecutedDelegate OnUndoCmdExecutedCallback;
        public OnRedoCmdExecutedDelegate OnRedoCmdExecutedCallback;
        public RestoreIfMinimizedDelegate RestoreIfMinimizedCallback;
        public OpenFileDelegate OpenFileCallback;
        public MainWindow_UpdateUIDelegate MainWindow_UpdateUICallback;
        public StopProgressBarDelegate StopProgressBarCallback;
        public ResetSWX3DPrintManagerDelegate ResetSWX3DPrintManagerCallback;
        public ShowOrHide3DPrintMarketplaceDelegate ShowOrHide3DPrintMarketplaceCallback;

        public HudControl HudControl { get; set; }
        public BottomToolBarControl BtbControl { get; set; }
        public TabCtrlControl TabCtrlControl { get; set; }
        public eTabControl MainTabControl { get; set; }
        public CircularProgressBar CircularProgressBar { get; set; }
        public MagnifierControl MagnifierCntrl { get; set; }
        public Grid LoadingGrid { get; set; }
        public Grid RenderingGrid { get; set; }
        public TextBlock RText { get; set; }

        public DocumentProperties DocProps { get; set; }
        public MultipleInstanceSDIApplication mApp;
        public IEdw_RecentDocs docs;
        public FrameworkElement RecentDocs { get; } = new ItemsControl();
        public SceneMain mSceneWindow;
        public List<SceneMain> ScenesPerMainWindow { get; } = new List<SceneMain>();
        public IEdw_Doc mDoc;
        public IEdw_ViewingMgr mViewMgr;
        public bool mIsClosing;
        public bool mIsWindowsKeyPressed;
        public bool Is_FileOpenDlg;
        public bool IsRenderSystem;
        public string mFileBeingOpened;
        public WindowState mStateBeforeMin;
        public Point mTB_MainWindowXYPos;
        public Point mTB_MainWindowWidthHeight;
        public bool IsInDrag;
        public bool IsViewPanelInUse;
        public bool InWin32ModalDialog;

        public BaseWindow()
        {
            mainWindowCollection.Add(this);
            RecentDocs.SetBinding(ItemsControl.ItemsSourceProperty, "RecentDocuments");
        }

        /// <summary>
        /// Binds the window's commands to the callbacks the window registered, and gives each of the
        /// window's events a button in the bottom toolbar.
        /// </summary>
        public void AddAllEventHandlers()
        {
            Bind(ApplicationCommands.Open, (s, e) => OnFileOpenCmdCallback?.Invoke(s, e));
            Bind(ApplicationCommands.Save, (s, e) => SaveCmdExecutedCallback?.Invoke(s, e));
            Bind(ApplicationCommands.SaveAs, (s, e) => OnFileSaveAsCmdExecutedCallback?.Invoke(s, e));
            Bind(ApplicationCommands.Print, (s, e) => OnPrintCmdExecutedCallback?.Invoke(s, e));
            Bind(ApplicationCommands.Undo, (s, e) => OnUndoCmdExecutedCallback?.Invoke(s, e));
            Bind(ApplicationCommands.Redo, (s, e) => OnRedoCmdExecutedCallback?.Invoke(s, e));
            InputBindings.Add(new KeyBinding(ApplicationCommands.SaveAs, Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            // These two act on the open document, so they wait for one.
            CommandBindings.Add(new CommandBinding(CloseWindowCommand, (s, e) => OnCloseWindowClickCallback?.Invoke(s, e), HasDocument));
            CommandBindings.Add(new CommandBinding(EscapeCommand, (s, e) => OnEscapeCmdExecutedCallback?.Invoke(s, e), HasDocument));

            BtbControl.AddButton(nameof(OpRotate), (s, e) => OpRotate?.Invoke(s, e));
            BtbControl.AddButton(nameof(wireframe), (s, e) => wireframe?.Invoke(s, e));
            BtbControl.AddButton(nameof(CommentReply), (s, e) => CommentReply?.Invoke(s, e));
            BtbControl.AddButton(nameof(Test3DViewer), (s, e) => Test3DViewer?.Invoke(s, e));
            BtbControl.AddButton(nameof(m3DExp), (s, e) => m3DExp?.Invoke(s, e));
            BtbControl.AddButton(nameof(m3DExp_LogIn), (s, e) => m3DExp_LogIn?.Invoke(s, e));
            BtbControl.AddButton(nameof(m3DExp_LogOff), (s, e) => m3DExp_LogOff?.Invoke(s, e));
            BtbControl.AddButton(nameof(m3DExp_Open), (s, e) => m3DExp_Open?.Invoke(s, e));
            BtbControl.AddButton(nameof(m3DExp_Save), (s, e) => m3DExp_Save?.Invoke(s, e));
            BtbControl.AddButton(nameof(m3DExp_SaveAsNew), (s, e) => m3DExp_SaveAsNew?.Invoke(s, e));
            BtbControl.AddButton(nameof(m3DExp_LaunchDB), (s, e) => m3DExp_LaunchDB?.Invoke(s, e));
            BtbControl.AddButton(nameof(tSWYM), (s, e) => tSWYM?.Invoke(s, e));
            BtbControl.AddButton(nameof(OnFilePageSetupCallback), (s, e) => OnFilePageSetupCallback?.Invoke(s, e));

            MainTabControl.SelectionChanged += mainTabControl_SelectionChanged;
            MainTabControl.MouseMove += mainTabControl_MouseMove;
        }

        void Bind(ICommand command, ExecutedRoutedEventHandler executed)
        {
            CommandBindings.Add(new CommandBinding(command, executed));
        }

        void HasDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mDoc != null;
        }

        public void RemoveAllEventHandlers()
        {
            CommandBindings.Clear();
            InputBindings.Clear();
            BtbControl.RemoveButtons();
        }

        /// <summary>
        /// Registers a scene with this window and makes it the current one; its tab comes from
        /// CreateNewTabCallback.
        /// </summary>
        internal void AddScene(SceneMain scene)
        {
            scene.GetMainWindow = this;
            ScenesPerMainWindow.Add(scene);
            DocProps.SceneCount += 1;
            DocProps.fileext = Path.GetExtension(scene.Doc.FileName);
            Select(scene);
            CreateNewTabCallback?.Invoke(Path.GetFileName(scene.Doc.FileName), scene.Doc.Type, scene);
        }

        /// <summary>
        /// Makes one of this window's scenes the current one. A loaded scene is shown beneath the
        /// window, as the window's owner.
        /// </summary>
        internal void Select(SceneMain scene)
        {
            if (mSceneWindow != null && mSceneWindow != scene)
            {
                mSceneWindow.Hide();
            }
            mSceneWindow = scene;
            mDoc = scene.Doc;
            mViewMgr = scene.ViewMgr;
            if (scene.LoadSuccess)
            {
                scene.Show();
                Owner = scene;
            }
        }

        public void DetachFromWindow(SceneMain scene)
        {
            ScenesPerMainWindow.Remove(scene);
            DocProps.SceneCount -= 1;
            MainTabControl.Items.Remove(MainTabControl.Items.OfType<eTabItem>().First(item => item.mSceneWindow == scene));
            // The drag ends with the tab it moved.
            IsInDrag = false;
        }

        public void AttachTabToWindow(SceneMain scene, BaseWindow window, bool activate)
        {
            window.AddScene(scene);
            window.Show();
        }

        /// <summary>
        /// Remembers the state and bounds that RestoreIfMinimized brings back.
        /// </summary>
        public void Minimize()
        {
            if (WindowState != WindowState.Minimized)
            {
                mStateBeforeMin = WindowState;
                mTB_MainWindowXYPos = new Point(Left, Top);
                mTB_MainWindowWidthHeight = new Point(Width, Height);
            }
            WindowState = WindowState.Minimized;
        }

        public void OnHome(object sender, RoutedEventArgs e)
        {
            mViewMgr?.Home();
        }

        public void TurnOffAllViewDialogs(object sender)
        {
        }

        public void RemoveDocument()
        {
            DocProps.is_loaded = false;
        }

        public void LastFileClosed()
        {
        }

        public void OnDocFileLoadStarted()
        {
            LoadingGrid.Visibility = Visibility.Visible;
            CircularProgressBar.Percentage = 0;
        }

        public void OnDocFileLoading(double percentage)
        {
            CircularProgressBar.Percentage = percentage;
        }

        public void OnDocFileLoadFinished(bool success)
        {
            DocProps.is_loaded = success;
            StopProgressBarCallback?.Invoke();
            ShowOrHide3DPrintMarketplaceCallback?.Invoke();
        }

        public void mainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MainTabControl.SelectedItem is eTabItem item && ScenesPerMainWindow.Contains(item.mSceneWindow))
            {
                Select(item.mSceneWindow);
            }
        }

        /// <summary>
        /// A tab dragged with the left button down; MainWindow moves it to a new window once the
        /// mouse leaves the tabs.
        /// </summary>
        public void mainTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            IsInDrag = e.LeftButton == MouseButtonState.Pressed && MainTabControl.SelectedItem != null;
        }

        public void OnDocStatus(string status)
        {
        }

        public void MainWindow_OnCameraChange()
        {
        }

        public void MainWindow_OnCameraChangeFinished()
        {
        }

        public void MainWindow_OnClickEmptySpace()
        {
        }

        public void OnUpdateNormalSelection()
        {
        }

        public void OnModelModified()
        {
        }

        public void mainTabControl_TabItemAdded(object sender, eTabItemEventArgs e)
        {
        }

        public void TabControl_Grid_Drop(object sender, DragEventArgs e)
        {
        }

        public void mainTabControl_PreviewDragEnter(object sender, DragEventArgs e)
        {
        }

        public void mainTabControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        public void mDoc_OnDropFileDone()
        {
        }

        public void ChangeUndoUIState()
        {
        }

        public void ChangeRedoUIState()
        {
        }

        public void mDoc_OnWin32ModalDialog()
        {
        }

        public void mDoc_OnDocFileNameChanged()
        {
        }
    }
}

// Stand-in for the outside viewer library edLib: the scene, the window the engine draws a document
// in. The stand-in draws nothing in it but the document's file name.
using System;
using System.Collections.Generic;
using System.Windows;
using IEdw;

namespace edLib
{
    public enum SceneMainWindowState
    {
        Main,
        MINIMIZED,
        NORMAL
    }

    public enum DocumentType
    {
        EDRW_PART,
        EDRW_ASSEMBLY,
        EDRW_DRAWING
    }

    public class SceneMain : Window
    {
        public delegate void ExitOrCloseDelegate();

        public static List<SceneMain> SceneCollection { get; } = new List<SceneMain>();

        public bool LoadSuccess { get; private set; }
        public SceneMainWindowState InternalState { get; set; }
        public BaseWindow GetMainWindow { get; internal set; }
        public IEdw_Doc Doc { get; }
        internal IEdw_ViewingMgr ViewMgr { get; } = new IEdw_ViewingMgr();

        SceneMain(IEdw_Doc doc)
        {
            Doc = doc;
            Content = doc.FileName;
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            // A change of view is shown by whichever window holds the scene now.
            ViewMgr.OnUpdateUI += () => GetMainWindow?.MainWindow_UpdateUICallback?.Invoke();
            SceneCollection.Add(this);
        }

        /// <summary>
        /// Opens a file in a new scene of the window, registered with it whether or not it loads. An
        /// attachment (attachmentId 0 or more) becomes a child of the window's current document.
        /// </summary>
        public static SceneMain OpenFileInNewTab(BaseWindow window, string filename, bool read_only, bool isFromCloud,
            int attachmentId = -1, bool loadEdges = false, IntPtr remoteParent = default(IntPtr))
        {
            SceneMain scene = new SceneMain(new IEdw_Doc(filename, read_only, attachmentId, attachmentId >= 0 ? window.mDoc : null));
            window.AddScene(scene);
            scene.Doc.OnDocFileLoadStarted += window.OnDocFileLoadStarted;
            scene.Doc.OnDocFileLoading += window.OnDocFileLoading;
            scene.Doc.OnDocFileLoadFinished += window.OnDocFileLoadFinished;
            scene.LoadSuccess = scene.Doc.Load();
            window.Select(scene);
            return scene;
        }

        public void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        public void DestroyViewAndDocument()
        {
            Content = null;
        }

        public void SceneMain_Closed(object sender, EventArgs e)
        {
            SceneCollection.Remove(this);
        }
    }
}

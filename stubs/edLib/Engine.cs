// Stand-in for the outside viewing engine IEdw, which cannot be had here: the engine application with
// its options and recent documents, a document and its viewing manager. It renders nothing: a document
// is its file's bytes, and the viewing manager keeps the render mode and operator in force.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using edLib;

namespace IEdw
{
    public class IEdw_App
    {
        readonly IEdw_RecentDocs mRecentDocs = new IEdw_RecentDocs();
        readonly IEdw_Options mOptions = new IEdw_Options();

        /// <summary>
        /// The edition check stays in force: no key or setting makes this the professional edition.
        /// </summary>
        public bool IsProfessionalVersion()
        {
            return false;
        }

        public IEdw_RecentDocs GetRecentDocs()
        {
            return mRecentDocs;
        }

        public IEdw_Options GetOptions()
        {
            return mOptions;
        }

        public void SetMainHWND(IntPtr hwnd)
        {
        }

        public void SetActiveDocument(IEdw_Doc doc)
        {
        }

        /// <summary>
        /// Hands the document's file to the 3D viewer that the system has for its type.
        /// </summary>
        public void Show3DViewer(IEdw_Doc doc)
        {
            Process.Start(doc.FileName);
        }

        /// <summary>
        /// The online platform is a sign-in service: its stand-in always refuses.
        /// </summary>
        public bool LogIn3DExp()
        {
            return false;
        }

        /// <summary>
        /// A request to the online platform. With no session ever signed in there is nothing to send
        /// it to.
        /// </summary>
        public void Open3DExp(string request, IEdw_Doc doc)
        {
        }
    }

    public class IEdw_Options
    {
        public int AlwaysShowWarningWatermark { get; private set; } = 1;

        public void SetAlwaysShowWarningWatermark(int value)
        {
            AlwaysShowWarningWatermark = value;
        }
    }

    /// <summary>
    /// The most recent file first, each file once.
    /// </summary>
    public class IEdw_RecentDocs
    {
        public List<string> RecentDocuments { get; } = new List<string>();

        public void AddFileToTheList(string fileName)
        {
            RecentDocuments.Remove(fileName);
            RecentDocuments.Insert(0, fileName);
        }

        public void RemoveFileFromList(string fileName)
        {
            RecentDocuments.Remove(fileName);
        }
    }

    public class IEdw_Doc
    {
        public delegate void DocFileLoadStartedDelegate();
        public delegate void DocFileLoadingDelegate(double percentage);
        public delegate void DocFileLoadFinishedDelegate(bool success);
        public delegate void DocStatusDelegate(string status);
        public delegate void DropFileDone();
        public delegate void UndoMenuChange();
        public delegate void RedoMenuChange();
        public delegate void Win32ModalDialog();
        public delegate void DocFileNameChangedDelegate();

        public event DocFileLoadStartedDelegate OnDocFileLoadStarted;
        public event DocFileLoadingDelegate OnDocFileLoading;
        public event DocFileLoadFinishedDelegate OnDocFileLoadFinished;
        public event DocStatusDelegate OnDocStatus;
        public event DropFileDone OnDropFileDone;
        public event UndoMenuChange OnUndoMenuChange;
        public event RedoMenuChange OnRedoMenuChange;
        public event Win32ModalDialog OnWin32ModalDialog;
        public event DocFileNameChangedDelegate OnDocFileNameChanged;

        readonly bool mReadOnly;
        readonly List<IEdw_Doc> mChildren = new List<IEdw_Doc>();
        IEdw_Doc mParent;
        byte[] mContents;
        readonly PrintDialog mPrintDialog = new PrintDialog();

        /// <summary>
        /// An attachment (attachmentId 0 or more) is a child of the document it is opened from.
        /// </summary>
        public IEdw_Doc(string fileName, bool readOnly, int attachmentId, IEdw_Doc parent)
        {
            FileName = fileName;
            mReadOnly = readOnly;
            AttachmentId = attachmentId;
            mParent = parent;
            parent?.mChildren.Add(this);
        }

        public string FileName { get; private set; }

        public int AttachmentId { get; }

        public DocumentType Type
        {
            get
            {
                switch (Path.GetExtension(FileName).ToLowerInvariant())
                {
                    case ".easm":
                    case ".sldasm":
                        return DocumentType.EDRW_ASSEMBLY;
                    case ".edrw":
                    case ".slddrw":
                        return DocumentType.EDRW_DRAWING;
                    default:
                        return DocumentType.EDRW_PART;
                }
            }
        }

        public bool isAssembly
        {
            get { return Type == DocumentType.EDRW_ASSEMBLY; }
        }

        /// <summary>
        /// Parts and assemblies have a solid to export; drawings do not.
        /// </summary>
        public bool IsExportSTLOkay()
        {
            return Type != DocumentType.EDRW_DRAWING;
        }

        /// <summary>
        /// Reads the file, reporting start, progress and end. It fails when the file does not exist.
        /// </summary>
        public bool Load()
        {
            OnDocFileLoadStarted?.Invoke();
            bool loaded = File.Exists(FileName);
            if (loaded)
            {
                mContents = File.ReadAllBytes(FileName);
                OnDocFileLoading?.Invoke(100);
            }
            OnDocFileLoadFinished?.Invoke(loaded);
            return loaded;
        }

        /// <summary>
        /// A document opened read-only is not written back.
        /// </summary>
        public void Save()
        {
            if (!mReadOnly)
            {
                File.WriteAllBytes(FileName, mContents);
            }
        }

        public void SaveAs(string fileName)
        {
            File.WriteAllBytes(fileName, mContents);
            FileName = fileName;
            OnDocFileNameChanged?.Invoke();
        }

        /// <summary>
        /// The printer and page chosen here are the ones Print offers next.
        /// </summary>
        public void PageSetup()
        {
            mPrintDialog.ShowDialog();
        }

        /// <summary>
        /// The stand-in draws no model, so the page it prints names the document's file.
        /// </summary>
        public void Print()
        {
            if (mPrintDialog.ShowDialog() == true)
            {
                IDocumentPaginatorSource page = new FlowDocument(new Paragraph(new Run(FileName)));
                mPrintDialog.PrintDocument(page.DocumentPaginator, FileName);
            }
        }

        public IEdw_Doc GetParentDoc()
        {
            return mParent;
        }

        public void RemoveChildReferrence(IEdw_Doc child)
        {
            mChildren.Remove(child);
            child.mParent = null;
        }

        public void DisconnectAllMgrs()
        {
        }
    }

    /// <summary>
    /// Keeps each render mode and operator in force as a step, so Undo and Redo move back and forth
    /// through the changes. Every step taken raises OnUpdateUI.
    /// </summary>
    public class IEdw_ViewingMgr
    {
        public enum RenderModes
        {
            Shaded,
            HiddenLinesRemoved,
            HiddenLinesVisible,
            ShadedWithEdges,
            WireFrame
        }

        public enum Operators
        {
            NoOperation,
            OP_Select,
            OP_Pan,
            OP_Rotate,
            OP_ZoomInOut,
            OP_ZoomWindow
        }

        public delegate void CameraChangeDelegate();
        public delegate void CameraChangeFinishedDelegate();
        public delegate void ClickEmptySpaceDelegate();
        public delegate void FaceSelectionChangedDelegate();
        public delegate void ComponentSelectionChangedDelegate();
        public delegate void UpdateUIDelegate();
        public delegate void ModelModifiedDelegate();

        public event CameraChangeDelegate OnCameraChange;
        public event CameraChangeFinishedDelegate OnCameraChangeFinished;
        public event ClickEmptySpaceDelegate OnClickEmptySpace;
        public event FaceSelectionChangedDelegate OnFaceSelectionChanged;
        public event ComponentSelectionChangedDelegate OnComponentSelectionChanged;
        public event UpdateUIDelegate OnUpdateUI;
        public event ModelModifiedDelegate OnModelModified;

        // Each step holds a render mode and an operator; the first is the home view.
        readonly List<int[]> mSteps = new List<int[]> { new[] { (int)RenderModes.Shaded, (int)Operators.NoOperation } };
        int mStep;

        public int CurrentRenderMode
        {
            get { return mSteps[mStep][0]; }
            set { Change(value, CurrentOperator); }
        }

        public int CurrentOperator
        {
            get { return mSteps[mStep][1]; }
            set { Change(CurrentRenderMode, value); }
        }

        public void Undo()
        {
            if (mStep > 0)
            {
                GoTo(mStep - 1);
            }
        }

        public void Redo()
        {
            if (mStep < mSteps.Count - 1)
            {
                GoTo(mStep + 1);
            }
        }

        /// <summary>
        /// Back to the home view's render mode and operator, as a step that can be undone.
        /// </summary>
        public void Home()
        {
            Change(mSteps[0][0], mSteps[0][1]);
        }

        public void MouseWheel(ulong wParam, int lParam)
        {
        }

        void Change(int renderMode, int op)
        {
            if (renderMode == CurrentRenderMode && op == CurrentOperator)
            {
                return;
            }
            // A change drops the steps that were undone.
            mSteps.RemoveRange(mStep + 1, mSteps.Count - mStep - 1);
            mSteps.Add(new[] { renderMode, op });
            GoTo(mSteps.Count - 1);
        }

        void GoTo(int step)
        {
            mStep = step;
            OnUpdateUI?.Invoke();
        }
    }
}

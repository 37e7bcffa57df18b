// Stand-in for the outside viewer library edLib: the document properties the window binds to, the
// options, and the helpers and dialogs the program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace edLib
{
    public class DocumentProperties : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsPro { get; set; }
        public int SceneCount { get; set; }
        public string fileext { get; set; }
        public bool IsMarketplaceUploadable { get; set; }
        public bool has_markup { get; set; }
        public bool is_loaded { get; set; }
        public string read_only { get; set; }
        public bool Is3DExpLoggedIn { get; set; }

        public Visibility BtbButtonsVisibility
        {
            get { return OptionsUtils.ShowButtons > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }
    }

    public static class OptionsUtils
    {
        public static int ShowButtons { get; set; } = 1;
        public static int AllowShowButtons { get; set; } = 1;
    }

    public enum ResourceStrings
    {
        STR_CANNOT_OPEN_MARKUP_DIRECTLY
    }

    public static class App
    {
        /// <summary>
        /// The stand-in has no string table: a string is named by its id.
        /// </summary>
        public static string GetResourceString(ResourceStrings id)
        {
            return id.ToString();
        }
    }

    public static class Utilities
    {
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void ActivateWindow(IntPtr hwnd)
        {
            SetForegroundWindow(hwnd);
        }
    }

    public static class eModelUtilities
    {
        public static string GetVersion()
        {
            return typeof(eModelUtilities).Assembly.GetName().Version.ToString();
        }
    }

    public static class DllImports
    {
        [DllImport("user32.dll")]
        public static extern void PostQuitMessage(int nExitCode);
    }

    public static class WindowsMinMaxHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Windows has filled the MINMAXINFO with its own maximised bounds; the stand-in keeps them.
        /// </summary>
        public static void SetMaximalRectangleForWindow(IntPtr hwnd, IntPtr lParam)
        {
        }
    }

    public static class EModelMessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image, Window owner)
        {
            if (owner == null)
            {
                return MessageBox.Show(text, caption, button, image);
            }
            return MessageBox.Show(owner, text, caption, button, image);
        }
    }

    public static class eOpenFileDialog
    {
        /// <summary>
        /// The chosen file, or an empty name when the dialog is cancelled. read_only is the dialog's
        /// read-only check box.
        /// </summary>
        public static string eOpenFile(out bool read_only, out bool loadEdges, bool isRenderSystem)
        {
            OpenFileDialog dlg = new OpenFileDialog { ShowReadOnly = true };
            bool chosen = dlg.ShowDialog() == true;
            read_only = chosen && dlg.ReadOnlyChecked;
            loadEdges = false;
            return chosen ? dlg.FileName : string.Empty;
        }
    }

    /// <summary>
    /// Picks several files; FileNames holds them separated by ';'.
    /// </summary>
    public class eMultiOpenFileDialog
    {
        public Window Owner { get; set; }
        public string FileNames { get; private set; }

        public bool? ShowDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog { Multiselect = true };
            bool? chosen = dlg.ShowDialog(Owner);
            FileNames = string.Join(";", dlg.FileNames);
            return chosen;
        }

        public bool GetLoadEdges()
        {
            return false;
        }
    }

    public class XROptions
    {
        public XROptions(BaseWindow window)
        {
        }
    }

    public class BusyCursor : IDisposable
    {
        public BusyCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// The recent documents as they are when the model is made.
    /// </summary>
    public class ApplicationDataModel
    {
        public ApplicationDataModel(BaseWindow window)
        {
            RecentDocuments = new List<string>(window.docs.RecentDocuments);
        }

        public List<string> RecentDocuments { get; }
    }
}

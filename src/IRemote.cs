/*
 * Declares the WCF service contract for the remote viewer window: placing, minimizing, restoring
 * and closing it, setting its owner window, opening and closing files, and reporting whether
 * loading is under way, how far it has got and whether it succeeded. Every method carries
 * OperationContract, so each one is offered as a service operation.
 */
using System;
using System.ServiceModel;
using System.Windows;

namespace edRemoteWindow
{
    /// <summary>
    /// The contract the host drives this window through, served by Remote at
    /// net.tcp://127.0.0.1:PORT/edRemoteWindowPORT/Remote.
    /// </summary>
    [ServiceContract]
    public interface IRemote
    {
        [OperationContract]
        bool SetWindowOwner(IntPtr parentPtr);

        [OperationContract]
        void CloseRemoteWindow();

        [OperationContract]
        void MinimizeRemoteWindow();

        [OperationContract]
        void MoveRemoteWindow(double x, double y, double width, double height);

        /// <summary>
        /// When a caller leaves out closePrevious and read_only here or in OpenFileAndResize, the
        /// C# compiler puts in true and false at that call site.
        /// </summary>
        [OperationContract]
        void OpenFile(string filePath, IntPtr parentPtr,
            bool closePrevious = true, bool read_only = false);

        [OperationContract]
        void OpenFileAndResize(string filePath, double x, double y,
            double width, double height, IntPtr parentPtr,
            bool closePrevious = true, bool read_only = false);

        [OperationContract]
        void CloseFile(IntPtr parentPtr);

        [OperationContract]
        void RestoreRemoteWindow();

        [OperationContract]
        bool Ping();

        [OperationContract]
        Point GetRemoteWindowOrigin();

        [OperationContract]
        void ShowFullUi(bool show);

        [OperationContract]
        bool LoadSuccess();

        [OperationContract]
        bool Loading();

        [OperationContract]
        double LoadingPercentage();

        [OperationContract]
        void ResetUI();
    }
}

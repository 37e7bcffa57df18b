// Stand-in for the outside viewer library edLib: the start. The single-instance manager runs the WPF
// application, whose first window comes from BaseWindow.CreateTopLevelWindowCallback.
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows;

namespace edLib
{
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        public SingleInstanceManager(bool isSingleInstance)
        {
            IsSingleInstance = isSingleInstance;
        }

        /// <summary>
        /// Runs the WPF application until it ends, in place of a Windows Forms main form.
        /// </summary>
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            new MultipleInstanceSDIApplication().Run();
            return false;
        }
    }

    public class MultipleInstanceSDIApplication : Application
    {
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            BaseWindow.Instance = BaseWindow.CreateTopLevelWindowCallback(string.Empty, false, false);
            BaseWindow.Instance.Show();
        }
    }
}

using MelveLor.View.Login;
using Selvania.Common;
using System.Windows;

namespace MelveLor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The application exists before OnStartup runs, so Global's first touch below (its
        /// DispatcherTimer) and DispatcherHelper (Application.Current.Dispatcher) find the UI
        /// thread's dispatcher.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The modules must be in the kernel before AppInit resolves IAppMain.
            AppStart.LoadModules(Global.Kernel, Global.IndustryType, Global.Setting);
            // AppInit upgrades the database, then makes AppMain the main window and closes itself.
            new AppInit().Show();
        }
    }
}

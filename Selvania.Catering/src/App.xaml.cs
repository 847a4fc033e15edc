using System.Windows;

namespace Selvania.Catering
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Does no startup work; App.xaml declares no StartupUri or resources.
        /// </summary>
        public App()
        {
        }
    }
}

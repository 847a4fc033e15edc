/*
 * Login panel built in online or offline mode; the parameterless constructor means online. It
 * exposes the password box's text to code.
 */
using MelveLor.ViewModel.Login;
using System.Windows.Controls;

namespace MelveLor.View.Login
{
    /// <summary>
    /// AppLogin.xaml 的交互逻辑
    /// </summary>
    public sealed partial class AppLogin : UserControl
    {
        public AppLogin() : this(false)
        {
        }

        public AppLogin(bool is_offline)
        {
            this.InitializeComponent();

            // The offline flag is passed only to the controller, which decides how login proceeds.
            AppLoginController controller = new AppLoginController(is_offline);
            controller.Attach(this);
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be data-bound, so callers
        /// read and write it here.
        /// </summary>
        public string Password
        {
            get { return this.pwd.Password; }
            set { this.pwd.Password = value; }
        }
    }
}

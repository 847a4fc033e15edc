/*
 * Backs the shop info view. On load it fills ShopLogo once: with a packaged default image when the
 * shop has no logo, or otherwise by loading the remote image on a worker thread. For catering
 * shops it also sets Mode to 0 for dinner or 1 otherwise. ModeCommand asks for confirmation, saves
 * the new mode as a user config value off the UI thread and, on success, starts the app again and
 * exits this process.
 */
using MelveLor.View.More;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using System.Drawing.Drawing2D;
using System.Printing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MelveLor.ViewModel.More
{
    /// <summary>
    /// 我的店铺控制器
    /// </summary>
    sealed class ShopInfoController : ViewModelBase<object>
    {


        /// <summary>
        /// 模式按钮命令
        /// </summary>
        public ICommand ModeCommand { private set; get; }

        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            ModeCommand = new DelegateCommand(obj => ModeExecute(obj));
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // ShopLogo is loaded only while it is still null, so later Loaded events reuse the
            // first result.
            if (ShopLogo == null)
            {
                if (string.IsNullOrEmpty(Global.Setting.User.Shop.Logo))
                    ShopLogo = ImageHelper.LoadImageFromCache(new System.Uri("/Selvania.WPF.Controls;component/Images/Shop/logo底.png", System.UriKind.Relative));
                else
                    LoadShopLogo();
            }
            if(Global.Setting.IsCatering)
            {
                if (Global.Setting.IsDinner)
                    Mode = 0;
                else
                    Mode = 1;
            }
        }
        /// <summary>
        /// The logo path is Global.ImagesUrl plus the shop's Logo, resized to 90 by 90 while it is
        /// read; on failure ShopLogo stays null, so the next Loaded event tries again.
        /// </summary>
        private void LoadShopLogo()
        {
            ThreadHelper.CreateThread(state =>
            {
                var path = state as string;
                var result = ImageHelper.LoadImage(Global.ImagesUrl + path, stream => ImageHelper.ResizeImage(stream, 90, 90));
                if (!result.IsSucc)
                    return;
                DispatcherHelper.Invoke(r =>
               {
                   // ShopLogo is assigned on the UI thread through DispatcherHelper.Invoke, with
                   // the load result passed in as r.
                   ShopLogo = ImageHelper.LoadImageFromCache(r.Data);
               }, result);
            }, Global.Setting.User.Shop.Logo);
        }

        private void ModeExecute(object obj)
        {
            var mode = obj.ToObject<int>();
            // Choosing the mode already in effect shows no dialog.
            if (mode == Mode)
                return;
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = $"是否切换为{(mode == 0 ? "正餐" : "快餐")}模式？";
            confirm.Confirmed = () => ModeChanged(mode);
            confirm.Show();
        }

        private void ModeChanged(int mode)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(state =>
            {
                // The mode integer is sent in its string form, 0 or 1, under the
                // Catering_Is_Ceremonial_Eat key.
                var result = LoginService.UpdateUserConfigValue(Global.Setting.Token, "Catering_Is_Ceremonial_Eat", "Catering_Is_Ceremonial_Eat", state.ToString());
                DispatcherHelper.Invoke(r =>
                {
                    // A cancelled loading indicator discards the result without closing it or
                    // prompting.
                    if (loading.IsCanceled)
                        return;
                    loading.Close();
                    if (!r.IsSucc)
                    {
                        PromptHelper.Show(r.Msg, 1000);
                    }
                    else
                    {
                        PromptHelper.Show("操作成功！", 1000);
                        // If StartApp reports success, the process exits with code 0; otherwise
                        // the user is asked to restart manually. Mode itself is not updated here.
                        if (!ProcessHelper.StartApp())
                            PromptHelper.Show("切换模式失败，请手动重启软件！", 1000);
                        else
                            System.Environment.Exit(0);
                    }
                }, result);
            },mode);
        }

        private BitmapImage shopLogo;

        /// <summary>
        /// 店铺Logo
        /// </summary>
        public BitmapImage ShopLogo
        {
            set
            {
                Set(ref shopLogo, value, () => ShopLogo);
            }
            get
            {
                return shopLogo;
            }
        }


        /// <summary>
        /// 0 stands for dinner and 1 for the other catering mode, as set in LoadedExecute and
        /// worded in the confirm text.
        /// </summary>
        private int mode;

        /// <summary>
        /// 模式
        /// </summary>
        public int Mode
        {
            set
            {
                Set(ref mode, value, () => Mode);
            }
            get
            {
                return mode;
            }
        }
    }
}

/*
 * Overlay for editing one hot key. The constructor binds the given HotKey to a new controller.
 * Verify and Confirmed are hooks the caller sets before Show, as HotKeySetting does. Show and
 * Close add the control to, and remove it from, the main window's overlay layer.
 */
using System;
using System.Windows.Controls;
using MelveLor.ViewModel.More.Keyboard;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.More.Keyboard
{
    /// <summary>
    /// HotKeyDetail.xaml 的交互逻辑：编辑一个快捷键
    /// </summary>
    public sealed partial class HotKeyDetail : UserControl
    {
        public HotKeyDetail(HotKey hotKey)
        {
            InitializeComponent();
            new HotKeyDetailController(hotKey).Attach<HotKeyDetail>(this);
        }

        /// <summary>
        /// 保存前的验证（如与其它快捷键冲突）
        /// </summary>
        public Func<HotKey, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// 保存回调
        /// </summary>
        public Action<HotKey> Confirmed { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }
    }
}

/*
 * A WPF overlay for global data synchronization; its behavior comes from a SyncMainController
 * attached in the constructor. Show and Close add and remove this control as a layer on the
 * IAppMain resolved from Global.Ioc. IsFirstTime, IsJustLogin and Completed carry caller-set
 * options and a callback.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using MelveLor.ViewModel.Synchronize;
using System;
using System.Windows.Controls;

namespace MelveLor.View.Synchronize
{
    /// <summary>
    /// 全局资料同步，【可用性、封装、解耦】
    /// </summary>
    public sealed partial class SyncMain : UserControl
    {
        public SyncMain()
        {
            InitializeComponent();
            new SyncMainController().Attach(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        /// <summary>
        /// 是否第一次同步数据（不是第一次就允许取消同步）
        /// </summary>
        public bool IsFirstTime { get; set; }

        /// <summary>
        /// 是否刚刚登录系统（刚刚登录系统将强制同步数据至最新）
        /// </summary>
        public bool IsJustLogin { get; set; }

        public Action Completed { get; set; }
    }
}

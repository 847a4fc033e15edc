/*
 * Overlay for buying a renewal, with its logic in the RenewalFeeController attached at
 * construction. This class only adds itself to and removes itself from the main window's overlay
 * layer, and it carries the Completed hook.
 */
using System;
using System.Windows.Controls;
using MelveLor.ViewModel.More;
using Selvania.Common;
using Selvania.Interfaces;

namespace MelveLor.View.More
{
    /// <summary>
    /// RenewalFee.xaml 的交互逻辑：续费（购买续期，支付由服务器确认，本地不标记已付）
    /// </summary>
    public sealed partial class RenewalFee : UserControl, IRenewalFeeModule
    {
        public RenewalFee()
        {
            InitializeComponent();
            new RenewalFeeController().Attach<RenewalFee>(this);
        }

        /// <summary>
        /// 支付二维码关闭后回调
        /// </summary>
        public Action Completed { get; set; }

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

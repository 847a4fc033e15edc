/*
 * Software update page; all of its behaviour comes from the UpdateMainController attached in the
 * constructor.
 */
using System.Windows.Controls;
using MelveLor.ViewModel.More.Update;
using Selvania.Interfaces;

namespace MelveLor.View.More.Update
{
    /// <summary>
    /// UpdateMain.xaml 的交互逻辑：软件更新
    /// </summary>
    public sealed partial class UpdateMain : UserControl, IUpdateModule
    {
        public UpdateMain()
        {
            InitializeComponent();
            new UpdateMainController().Attach<UpdateMain>(this);
        }
    }
}

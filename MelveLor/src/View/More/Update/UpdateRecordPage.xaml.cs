/*
 * Update history page that attaches its controller and then starts loading records, so loading
 * begins as soon as the page is built.
 */
using System.Windows.Controls;
using MelveLor.ViewModel.More.Update;

namespace MelveLor.View.More.Update
{
    /// <summary>
    /// UpdateRecordPage.xaml 的交互逻辑：更新记录
    /// </summary>
    public sealed partial class UpdateRecordPage : UserControl
    {
        public UpdateRecordPage()
        {
            InitializeComponent();
            var controller = new UpdateRecordPageController();
            controller.Attach<UpdateRecordPage>(this);
            controller.BeginLoadRecord();
        }
    }
}

/*
 * Shop information page whose bindings and commands come from the ShopInfoController attached when
 * the control is built.
 */
using System.Windows.Controls;
using MelveLor.ViewModel.More;
using Selvania.Interfaces;

namespace MelveLor.View.More
{
    /// <summary>
    /// ShopInfo.xaml 的交互逻辑：我的店铺
    /// </summary>
    public sealed partial class ShopInfo : UserControl, IShopInfoModule
    {
        public ShopInfo()
        {
            InitializeComponent();
            new ShopInfoController().Attach<ShopInfo>(this);
        }
    }
}

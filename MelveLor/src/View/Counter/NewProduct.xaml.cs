/*
 * New-product entry popup that delegates barcode lookup and the CanNoSave flag to a
 * NewProductController and stores a Completed callback taking a Product. Show and Close add or
 * remove it as a layer of the IAppMain from Global.Ioc.
 */
using System;
using System.Windows.Controls;

using MelveLor.ViewModel.Counter;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Counter
{
    /// <summary>
    /// NewProduct.xaml 的交互逻辑
    /// </summary>
    public sealed partial class NewProduct : UserControl, INewProduct
    {

        #region 私有成员
        private NewProductController controller;

        public NewProduct()
        {
            InitializeComponent();
            controller = new NewProductController();
            controller.Attach<NewProduct>(this);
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
        /// 根据条码查商品信息
        /// </summary>
        /// <param name="barCode"></param>
        public void GetProductInfoByBarCode(string barCode)
        {
            // The view passes the barcode through as given, with no empty or null check of its
            // own.
            controller.GetProductInfoByBarCode(barCode);
        }

        #endregion

        #region 公开属性
        /// <summary>
        /// 录入完毕回调
        /// </summary>
        public Action<Selvania.Model.Product> Completed { get; set; }

        /// <summary>
        /// 不能断货货款
        /// </summary>
        public bool CanNoSave
        {
            // The value is forwarded both ways, so the controller's value is the one in force.
            get { return controller.CanNoSave; }
            set { controller.CanNoSave = value; }
        }
        #endregion






    }
}

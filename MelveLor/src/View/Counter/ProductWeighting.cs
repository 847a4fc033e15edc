/*
 * A popup for weighing a settled product. The constructor creates and attaches a
 * ProductWeightingController, and Product reads and writes the controller's copy. Show and Close
 * add and remove the control as a layer on the app main window.
 */
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using MelveLor.ViewModel.Counter;
using System;
using System.Windows.Controls;

namespace MelveLor.View.Counter
{
    /// <summary>
    /// ProductWeighting.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ProductWeighting : UserControl, IProductWeighting
    {
        private ProductWeightingController controller;

        public ProductWeighting()
        {
            InitializeComponent();
            controller = new ProductWeightingController();
            controller.Attach(this);
        }
        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }
        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        public SettleOfProduct Product
        {
            get { return controller.Product; }
            set { controller.Product = value; }
        }

        public Action<SettleOfProduct> Confirmed { set; get; }
        /// <summary>
        /// Takes a double and returns a ResultInfo of nullable double; this class only stores the
        /// delegate for others to call.
        /// </summary>
        public Func<double, ResultInfo<double?>> Verify { set; get; }
    }
}

/*
 * A popup for creating a product category. The constructor creates a NewCategoryController and
 * attaches this view to it. Show and Close add and remove the control as a layer on the app main
 * window, which comes from the Ioc container. Depth and ParentId only forward to the controller,
 * so that state lives in the controller.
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
    /// NewCategory.xaml 的交互逻辑
    /// </summary>
    public sealed partial class NewCategory : UserControl, INewCategory
    {
        private NewCategoryController controller;

        public NewCategory()
        {
            InitializeComponent();
            controller = new NewCategoryController();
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

        /// <summary>
        /// Callback slot filled by the caller; this class only stores it and does not invoke it
        /// itself.
        /// </summary>
        public Action<ProductCategory> Confirmed { set; get; }
        public int Depth
        {
            get { return controller.Depth; }
            set { controller.Depth = value; }
        }
        public long ParentId
        {
            get { return controller.ParentId; }
            set { controller.ParentId = value; }
        }
    }
}

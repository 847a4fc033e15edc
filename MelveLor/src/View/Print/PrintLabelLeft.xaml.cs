/*
 * Left panel that keeps the products queued for label printing, with their copy counts, in its
 * controller's Products. Search and Print are delegates supplied by the owning screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Selvania.Model;
using MelveLor.ViewModel.Print;

namespace MelveLor.View.Print
{
    /// <summary>
    /// 待打印标签的商品与份数
    /// </summary>
    public sealed partial class PrintLabelLeft : UserControl
    {
        private readonly PrintLabelLeftContrller controller;

        public PrintLabelLeft()
        {
            InitializeComponent();
            controller = new PrintLabelLeftContrller();
            controller.Attach<PrintLabelLeft>(this);
        }

        /// <summary>
        /// 搜索商品(参数为搜索内容)
        /// </summary>
        public Action<string> Search { get; set; }

        /// <summary>
        /// 打印商品标签(商品, 份数)，成功返回true
        /// </summary>
        public Func<List<KeyValuePair<Product, int>>, bool> Print { get; set; }

        /// <summary>
        /// 加入商品，已在列表中时份数加一
        /// </summary>
        public void Add(Product product)
        {
            // Matching is by reference: selecting the same Product object twice raises Copies from
            // 1 to 2, while an equal but different object gets its own row.
            var info = controller.Products.FirstOrDefault(q => q.Product == product);
            if (info != null) info.Copies++;
            else controller.Products.Add(new ProductInfo { Product = product, Copies = 1 });
        }
    }
}

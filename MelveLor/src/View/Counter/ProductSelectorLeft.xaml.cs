/*
 * The left pane of the selector keeps the chosen products in a controller attached to this view.
 * AddProduct merges entries by OnlineId. The parent control assigns the four callbacks.
 */
using MelveLor.ViewModel.Counter;
using Selvania.Common.Extension;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MelveLor.View.Counter
{
    public sealed partial class ProductSelectorLeft : UserControl
    {
        private ProductSelectorLeftContrller contrller;
        public ProductSelectorLeft()
        {
            this.InitializeComponent();

            contrller = new ProductSelectorLeftContrller();
            contrller.Attach(this);
        }
        /// <summary>
        /// A linear scan finds an entry with the same OnlineId. For example, adding a product with
        /// OnlineId 5 twice with copies 1 leaves one entry with Copies 2 instead of two entries.
        /// </summary>
        public void AddProduct(Product product, int copies = 1)
        {
            int index = -1;
            for (int i = 0; i < contrller.Products.Count; i++)
            {
                if (contrller.Products[i].Product.OnlineId == product.OnlineId)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                contrller.Products.Add(new ProductInfo { Product = product, Copies = copies });
            }
            else
                contrller.Products[index].Copies += copies;
        }

        public Action<string> Search { get; set; }
        public Func<IList<ProductInfo>, ResultInfo<bool>> Verify { get; set; }
        public Action<IList<ProductInfo>> Confirmed { get; set; }
        public Action Canceled { get; set; }
    }
}

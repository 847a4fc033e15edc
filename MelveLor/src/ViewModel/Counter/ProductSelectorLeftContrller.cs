/*
 * Backs the left pane of a product selector. It holds the chosen ProductInfo entries with their
 * copy counts and forwards actions to the ProductSelectorLeft view. Search hands the text to the
 * view's Search callback and clears the box. Plus and Minus change Copies, and Minus removes an
 * entry once it reaches zero. Confirm refuses an empty selection, runs the view's optional Verify
 * on a snapshot list and passes that same list to Confirmed. This pane never closes itself, and
 * Cancel only calls Canceled.
 */
using MelveLor.View.Counter;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Model;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MelveLor.ViewModel.Counter
{
    /// <summary>
    /// 商品选择器左侧：已选商品与份数、搜索、确定/取消
    /// </summary>
    public sealed class ProductSelectorLeftContrller : ViewModelBase<object>
    {
        /// <summary>
        /// Get-only and created once, so the view binds to a single instance. Nothing in this class
        /// adds entries.
        /// </summary>
        public ObservableCollection<ProductInfo> Products { get; } = new ObservableCollection<ProductInfo>();

        private string search;
        public string Search { get { return search; } set { Set(ref search, value, () => Search); } }

        public ICommand SearchCommand { get; private set; }
        /// <summary>
        /// 份数加一/减一（参数为 ProductInfo；减到 0 时移除）
        /// </summary>
        public ICommand PlusCommand { get; private set; }
        public ICommand MinusCommand { get; private set; }
        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            SearchCommand = new DelegateCommand(obj =>
            {
                ((ProductSelectorLeft)AssociatedObject).Search?.Invoke(Search);
                Search = null;
            });
            // A parameter that is not a ProductInfo is ignored.
            PlusCommand = new DelegateCommand(obj => { var info = obj as ProductInfo; if (info != null) info.Copies++; });
            MinusCommand = new DelegateCommand(obj =>
            {
                var info = obj as ProductInfo;
                if (info == null) return;
                // Copies is decremented before the test, so an entry at 1 drops to 0 and is
                // removed.
                if (--info.Copies <= 0) Products.Remove(info);
            });
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (ProductSelectorLeft)AssociatedObject;
                if (Products.Count == 0)
                {
                    PromptHelper.Show("请选择商品", 1000);
                    return;
                }
                // A copy, so later changes to Products do not alter the list given to Verify and
                // Confirmed.
                var list = new System.Collections.Generic.List<ProductInfo>(Products);
                // Without Verify, the selection counts as valid.
                var result = view.Verify != null ? view.Verify(list) : new ResultInfo<bool> { IsSucc = true };
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
                view.Confirmed?.Invoke(list);
            });
            CancelCommand = new DelegateCommand(obj => ((ProductSelectorLeft)AssociatedObject).Canceled?.Invoke());
        }
    }
}

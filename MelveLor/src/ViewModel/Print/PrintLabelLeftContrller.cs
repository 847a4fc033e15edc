/*
 * Backs the left-hand label-printing panel. It holds the list of products queued for printing and
 * exposes commands that edit, remove, search and print them. The actual search and print are done
 * through the Search and Print delegates on the attached view. Editing copies goes through a
 * number keypad dialog that writes back into the chosen ProductInfo.
 */
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using MelveLor.View.Print;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Linq.Expressions;
using Selvania.Common;

namespace MelveLor.ViewModel.Print
{
    sealed class PrintLabelLeftContrller : ViewModelBase<PrintLabelLeft>
    {
        public ICommand ModifyCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand PrintCommand { get; private set; }
        protected override void InitCommand()
        {
            base.InitCommand();
            ModifyCommand = new DelegateCommand((obj) => ModifyExecute(obj));
            ClearCommand = new DelegateCommand((obj) => ClearExecute(obj));
            SearchCommand = new DelegateCommand((obj) => SearchExecute());
            // Print can run only while at least one product is queued.
            PrintCommand = new DelegateCommand((obj) => PrintExecute(), obj => Products.Count > 0);
        }

        private void ModifyExecute(Object obj)
        {
            var pro = obj as ProductInfo;
            var number = Global.Ioc<INumberKeypad>();
            number.Number = pro.Copies;
            number.Title = "打印份数";
            number.Tips = "请输入整数";
            // Accepts only whole numbers of 0 or more. For example, 3 passes, while 2.5 and -1
            // fail and show the message.
            number.Verify = (val) => new ResultInfo<bool>
            {
                IsSucc = val >= 0 && (int)val == val,
                Msg = "请输入正整数"
            };
            // The value already passed Verify, so the cast to int drops no fraction.
            number.Confirmed = val => { pro.Copies = (int)val; };
            number.Show();
        }
        private void ClearExecute(Object obj)
        {
            var pro = obj as ProductInfo;
            // A null parameter means clear everything; otherwise only the given item is removed.
            if (pro == null) Products.Clear();
            else Products.Remove(pro);
        }
        private String searchTxt;
        public String SearchTxt { get => searchTxt; set => Set(ref searchTxt, value, () => SearchTxt); }
        private void SearchExecute()
        {
            // The text is trimmed before it is passed on, and the search box is cleared afterwards
            // whatever the callback does.
            AssociatedObject.Search?.Invoke(SearchTxt?.Trim());
            SearchTxt = null;
        }
        private void PrintExecute()
        {
            if (AssociatedObject.Print == null) return;
            // Each queued product is flattened into a pair of Product and copy count. The queue is
            // cleared only when the view's Print returns true, so a failed print keeps it for a
            // retry.
            var res = AssociatedObject.Print(Products.Select(q => new System.Collections.Generic.KeyValuePair<Product, int>(q.Product, q.Copies)).ToList());
            if (res) Products.Clear();
        }

        public ObservableCollection<ProductInfo> Products { get; } = new ObservableCollection<ProductInfo>();
    }
}

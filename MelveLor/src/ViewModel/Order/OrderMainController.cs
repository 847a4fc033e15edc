/*
 * Switches the order page between shop orders and two app order lists. The command parameter names
 * the view, GetDisplay builds the control for that name, and ctrls keeps the controls keyed by
 * name through the GetOrAdd extension. The chosen control becomes Display, which the view binds
 * to.
 */
using MelveLor.View.Order;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MelveLor.ViewModel.Order
{
    /// <summary>
    /// 订单界面的控制器
    /// </summary>
    sealed class OrderMainController : ViewModelBase<object>
    {

        /// <summary>
        /// 显示命令
        /// </summary>
        public ICommand DisplayCommand { private set; get; }
        protected override void InitCommand()
        {
            base.InitCommand();
            DisplayCommand = new DelegateCommand(obj => DisplayExecute(obj));
        }


        private void DisplayExecute(object obj)
        {
            var display = obj as string;
            // The parameter string is both the cache key and the name GetDisplay switches on.
            Display = ctrls.GetOrAdd(display, GetDisplay);
        }

        private Dictionary<string, FrameworkElement> ctrls = new Dictionary<string, FrameworkElement>();
        /// <summary>
        /// Returns OrderOfApp built with 2 or 3 for the two app names, and null for any other key.
        /// </summary>
        private FrameworkElement GetDisplay(string key)
        {
            switch (key)
            {
                case "店内订单":
                    return new OrderOfShop();
                case "美团外卖":
                    return new OrderOfApp(2);
                case "饿了么":
                    return new OrderOfApp(3);
            }
            return null;
        }

        private FrameworkElement display;

        public FrameworkElement Display
        {
            set
            {
                Set(ref display, value, () => Display);
            }
            get

            {
                return display;
            }
        }
    }

}

/*
 * Backs a cancellable loading overlay. Text starts as the loading message. CancelCommand sets
 * IsCanceled and switches Text to a cancelling message. Its can-execute test turns false once
 * IsCanceled is set, so cancel can be requested only once. Because the setter is private, only
 * this command can set IsCanceled.
 */
using MelveLor.View.Controls;
using Selvania.Common.Command;
using Selvania.Common;
using Selvania.Model;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 加载中（可取消）
    /// </summary>
    public sealed class LoadingController : ViewModelBase<object>
    {
        private string text = "正在加载...";
        public string Text { get { return text; } set { Set(ref text, value, () => Text); } }

        private bool isCanceled;
        /// <summary>
        /// 是否取消操作
        /// </summary>
        public bool IsCanceled { get { return isCanceled; } private set { Set(ref isCanceled, value, () => IsCanceled); } }

        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            CancelCommand = new DelegateCommand(obj =>
            {
                IsCanceled = true;
                Text = "正在取消...";
            }, obj => !IsCanceled);
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // The border starts transparent; it fades in once shown.
            var view = (Loading)AssociatedObject;
            // No From value is given, so the animation runs from the border's current opacity to 1
            // over 0.3 seconds.
            view.border.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromSeconds(0.3)));
        }
    }
}

using Selvania.Frame.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Selvania.Common.Command
{
    /// <summary>
    /// 视图控制器基类
    /// T is the view (or view interface) the controller drives; it may be object.
    /// </summary>
    public abstract class ViewModelBase<T> : PropertyChangedBase
    {
        /// <summary>
        /// Commands are created here, so they exist before any view binds to them.
        /// </summary>
        protected ViewModelBase()
        {
            InitCommand();
        }

        /// <summary>
        /// 关联的视图
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// 系统设置
        /// </summary>
        protected Setting Setting
        {
            get { return Global.Setting; }
        }

        /// <summary>
        /// 关联视图：视图的 DataContext 设为当前控制器，视图加载后执行 LoadedExecute
        /// </summary>
        public void Attach<TView>(TView view) where TView : T
        {
            this.AssociatedObject = view;
            var element = view as FrameworkElement;
            if (element == null)
                return;

            element.DataContext = this;
            // Runs on every Loaded, so a view that is shown again reloads its data. The handler captures
            // a local, so it lives in a closure class: this class's own methods name no WPF type and a
            // controller loads where PresentationCore is absent.
            var self = this;
            element.Loaded += (sender, e) => self.LoadedExecute(null);
        }

        /// <summary>
        /// 初始化命令
        /// </summary>
        protected virtual void InitCommand()
        {
        }

        /// <summary>
        /// 视图加载完成
        /// </summary>
        protected virtual void LoadedExecute(object obj)
        {
        }

        /// <summary>
        /// 给字段赋值，值有变化时通知属性变更并返回 true
        /// </summary>
        protected bool Set<TProp>(ref TProp field, TProp value, Expression<Func<TProp>> property)
        {
            if (EqualityComparer<TProp>.Default.Equals(field, value))
                return false;
            field = value;
            this.OnPropertyChanged(GetPropertyName(property));
            return true;
        }

        /// <summary>
        /// 同上，属性名取调用的属性
        /// </summary>
        protected bool Set<TProp>(ref TProp field, TProp value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TProp>.Default.Equals(field, value))
                return false;
            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// 同上，属性表达式在前
        /// </summary>
        protected bool Set<TProp>(Expression<Func<TProp>> property, ref TProp field, TProp value)
        {
            return Set(ref field, value, property);
        }

        /// <summary>
        /// 取属性表达式 () => Prop 的属性名
        /// </summary>
        private static string GetPropertyName(LambdaExpression property)
        {
            var body = property.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("属性表达式必须是 () => 属性 的形式", nameof(property));
            return member.Member.Name;
        }
    }
}

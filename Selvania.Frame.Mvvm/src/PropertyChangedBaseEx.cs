/*
 * Assigns a backing field and raises PropertyChanged with a name read from a lambda, so callers
 * write Set(ref field, value, q => q.Name) instead of passing a string. Set compares the values
 * first and returns whether anything changed. GetPropertyName unwraps conversions and accepts only
 * a plain member access.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Selvania.Frame.Mvvm
{
    /// <summary>
    /// PropertyChangedBase 的属性赋值扩展
    /// </summary>
    public static class PropertyChangedBaseEx
    {
        /// <summary>
        /// 给字段赋值，值有变化时返回 true，并在 notify 为 true 时以属性名触发 PropertyChanged
        /// </summary>
        /// <param name="obj">属性所在对象</param>
        /// <param name="field">属性的后备字段</param>
        /// <param name="value">新值</param>
        /// <param name="property">属性表达式，如 q => q.Name</param>
        /// <param name="notify">是否通知</param>
        public static bool Set<TObj, TProp>(this TObj obj, ref TProp field, TProp value, Expression<Func<TObj, TProp>> property, bool notify = true)
            where TObj : PropertyChangedBase
        {
            // Equal values, judged by the default equality comparer for TProp, return false and
            // raise no event.
            if (EqualityComparer<TProp>.Default.Equals(field, value))
                return false;
            field = value;
            // The field is written even when obj is null or notify is false. Only the event is
            // skipped.
            if (notify && obj != null)
                obj.OnPropertyChanged(GetPropertyName(property));
            return true;
        }

        /// <summary>
        /// 取属性表达式的属性名（去掉装箱转换）
        /// </summary>
        private static string GetPropertyName(LambdaExpression property)
        {
            var body = property.Body;
            // Conversion nodes are stripped in a loop, so an expression such as q =>
            // (object)q.Count still resolves to Count.
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("属性表达式必须是 q => q.属性 的形式", nameof(property));
            return member.Member.Name;
        }
    }
}

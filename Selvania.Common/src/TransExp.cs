/*
 * Copies an object of type T into a new TResult through a delegate compiled once per type pair.
 * GetFunc builds the equivalent of new TResult { P = src.P, ... } for each public writable
 * instance property of TResult that has a readable, non-indexed public property on T with the same
 * name and type; other properties keep their defaults. The static cache field runs GetFunc on
 * first use of each closed type, and Trans only invokes it. The copy is shallow: values of
 * reference type are shared, not cloned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Selvania.Common
{
    public static class TransExp<T, TResult> where T : class,new() where TResult : class,new()
    {
        /// <summary>
        /// 获取委托
        /// </summary>
        private static Func<T, TResult> GetFunc()
        {
            Type t = typeof(T);
            Type tResult = typeof(TResult);

            ParameterExpression pe = Expression.Parameter(t);

            List<MemberBinding> memberBindingList = new List<MemberBinding>();

            foreach (var item in tResult.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!item.CanWrite)
                    continue;

                PropertyInfo source = t.GetProperty(item.Name, BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, item.PropertyType, new Type[0], new ParameterModifier[0]);
                if (source == null || !source.CanRead)
                    continue;

                MemberExpression property = Expression.Property(pe, source);
                MemberBinding memberBinding = Expression.Bind(item, property);
                memberBindingList.Add(memberBinding);
            }

            MemberInitExpression memberInitExpression = Expression.MemberInit(Expression.New(tResult), memberBindingList.ToArray());
            Expression<Func<T, TResult>> lambda = Expression.Lambda<Func<T, TResult>>(memberInitExpression, new ParameterExpression[] { pe });

            return lambda.Compile();
        }

        /// <summary>
        /// 转换实体
        /// </summary>
        public static TResult Trans(T t)
        {
            // With no matching properties this just returns a new TResult; otherwise a null t
            // throws when the first property is read.
            return cache(t);
        }
        /// <summary>
        /// 缓存委托
        /// </summary>
        private readonly static Func<T, TResult> cache = GetFunc();
    }
}

/*
 * Copies property values from an object of type T onto one of type TResult, pairing public
 * instance properties by name and type through reflection. The list of pairs is built once, on
 * first use, and cached in a static field. Because the class is generic, each T/TResult
 * combination keeps its own list. Trans(T, TResult) walks that list, reading each value from the
 * source and writing it onto the destination.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Selvania.Common
{
    /// <summary>
    /// 使用反射来孜孜此对象类型相互转型
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    public static class TransReflection<T, TResult> where T : class, new() where TResult : class, new()
    {

        private static List<Tuple<PropertyInfo, PropertyInfo>> propertys;
        private static List<Tuple<PropertyInfo, PropertyInfo>> Propertys
        {
            get
            {
                // The pair list is built on the first access and reused by every later call.
                return propertys ?? (propertys = GetPropertys());
            }
        }
        private static List<Tuple<PropertyInfo, PropertyInfo>> GetPropertys()
        {
             
                List<Tuple<PropertyInfo, PropertyInfo>> _temp = new List<Tuple<PropertyInfo, PropertyInfo>>();
                Type tOther = typeof(T);
                foreach (PropertyInfo p in typeof(TResult).GetProperties(BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!p.CanWrite) continue;
                    // The destination property's type is passed as the required return type,
                    // together with an empty index list. So only a non-indexed source property
                    // with the same name and exactly that type matches; for example, a string Name
                    // on TResult skips an int Name on T.
                    PropertyInfo _first = tOther.GetProperty(p.Name, BindingFlags.GetProperty| BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, Type.DefaultBinder, p.PropertyType, new Type[] { }, new ParameterModifier[] { });
                    // Pairs are kept only when the source property can be read and the destination
                    // property can be written.
                    if (_first == null || !_first.CanRead) continue;
                    _temp.Add(new Tuple<PropertyInfo, PropertyInfo>(_first, p));
                }
                return _temp;
              
        }
        /// <summary>
        /// 属性转型
        /// </summary>
        /// <param name="tIn"></param>
        /// <param name="tOut"></param>
        public static void Trans(T tIn, TResult tOut)
        {
                foreach (Tuple<PropertyInfo, PropertyInfo> p in Propertys)
                {
                    object value = p.Item1.GetValue(tIn, null);
                    p.Item2.SetValue(tOut, value, null);
                }
        }

     
        public static TResult Trans(T tIn)
        {
            return TransExp<T, TResult>.Trans(tIn);
        }

    }
}

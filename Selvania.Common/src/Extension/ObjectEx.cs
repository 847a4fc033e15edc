using System;
using System.Reflection;

namespace Selvania.Common.Extension{
    public static class ObjectEx {
        /// <summary>
        /// whatever inner type @this is,   ToObject<T> cast @this to type named T
        /// </summary>
        public static T ToObject<T>(this object obj) {
            Type type = typeof(T);
            // Nullable<X> is unwrapped to X because Convert.ChangeType cannot target a Nullable
            // type.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                type = type.GetGenericArguments()[0];
            }
            try {
                return (T)obj.ChangeType(type);
            }
            catch {
                return default(T);
            }
        }
        /// <summary>
        /// whatever inner type @this is, conver ToChangType cast @this to type named type
        /// </summary>
        public static object ChangeType(this object obj, Type type) {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                type = type.GetGenericArguments()[0];
            }
            // The source must implement IConvertible unless it already has the target type.
            // Failures are not caught here.
            return Convert.ChangeType(obj, type);
        }
        public static TResult Copy<T, TResult>(this T t)
            where TResult : class, new()
            where T : class,new() {
            // A null source yields a new empty TResult, never null.
            if (t == null) return new TResult();
            return TransExp<T, TResult>.Trans(t);
        }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="t"></param>
        /// <returns>返回属性类型及属性值都相同，但不是同一个引用的对象</returns>
        public static T Copy<T>(this T t) where T : class, new() {
            if (t == null) return new T();
            return TransExp<T, T>.Trans(t);
        }
        public static void CopyTo<T>(this T tIn, T tOut) where T : class, new() {
            // Does nothing if either side is null, so tOut keeps its values.
            if (tIn == null || tOut == null) return;
            TransReflection<T, T>.Trans(tIn, tOut);
        }
    }
}

using System;

namespace Selvania.Common
{
    public static class ObjectEx
    {
        /// <summary>
        /// Conversion of an object to T that never throws: any failure gives default(T).
        /// </summary>
        public static T ToObject<T>(this object obj)
        {
            try
            {
                // Nullable targets are unwrapped first, so ToObject<int?>("5") converts with int
                // and gives 5, while "abc" or a null input fails and returns default.
                return (T)Convert.ChangeType(obj, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch  
            {
                return default(T);
            }
        }

        /// <summary>
        /// Shallow, reflection-based copy of public properties from source to target by name.
        /// </summary>
        public static void CopyTo<T1, T2>(this T1 source, T2 target)
            where T1 : class,new()
            where T2 : class,new()
        {
            if (source == null)
                return;
            if (target == null)
                target = new T2();

            var sourcePropertyInfo = source.GetType().GetProperties();
            var targetType = target.GetType();
            foreach (var sp in sourcePropertyInfo)//拷贝对象
            {
                var value = sp.GetValue(source, null);

                var targetPropinfo = targetType.GetProperty(sp.Name);
                // A property is copied only when the target has one with the same name, the exact
                // same type and a setter; an int source and a long target are skipped. Reference
                // values are assigned, not cloned.
                if (targetPropinfo == null || targetPropinfo.PropertyType != sp.PropertyType || !targetPropinfo.CanWrite)
                    continue;
                targetPropinfo.SetValue(target, value, null);
            }
            return;

        }
    }
}

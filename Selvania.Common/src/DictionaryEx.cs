/*
 * Adds two dictionary helpers: an overwrite-or-add setter and a get-or-create getter.
 */
using System;
using System.Collections.Generic;

namespace Selvania.Common
{
    /// <summary>
    /// 字典扩展
    /// </summary>
    public static class DictionaryEx
    {
        /// <summary>
        /// 设置键值：已有则覆盖，没有则添加
        /// </summary>
        public static void Set<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue value)
        {
            // The indexer setter never throws on a duplicate key, unlike Add.
            dic[key] = value;
        }

        /// <summary>
        /// 取键值：没有时由 factory 创建并加入字典
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, Func<TKey, TValue> factory)
        {
            TValue value;
            if (dic.TryGetValue(key, out value))
                return value;
            // The factory runs only when the key is missing; if it throws, nothing is added.
            value = factory(key);
            dic.Add(key, value);
            return value;
        }
    }
}

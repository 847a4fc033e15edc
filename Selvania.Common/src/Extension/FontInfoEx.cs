/*
 * Resolves a font property by inheritance: returns the font's own value if check accepts it,
 * otherwise the first accepted value found walking up the Parent chain, or default(T) when no font
 * in the chain passes.
 */
using Selvania.Model;
using System;

namespace Selvania.Common.Extension
{
    public static class FontInfoEx
    {
        /// <summary>
        /// 取得指定属性的指定值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="font"></param>
        /// <param name="prop"></param>
        /// <param name="check"></param>
        /// <returns></returns>
        public static T GetValue<T>(this FontInfo font, Func<FontInfo, T> prop, Func<T, bool> check)
        {
            T v = prop(font);

            if (check(v))
                return v;

            for (FontInfo _f = font.Parent; _f != null; _f = _f.Parent)
            {
                v = prop(_f);

                if (check(v))
                    return v;
            }

            return default(T);
        }
    }
}

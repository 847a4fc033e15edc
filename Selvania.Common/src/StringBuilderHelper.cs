/*
 * Extension methods on StringBuilder that search for a character or a substring and copy character
 * ranges by index, so callers can work on a builder's contents without first turning them into a
 * string. Every search does a plain linear scan and returns -1 when nothing matches.
 */
using System;
using System.Text;

namespace Selvania.Common
{
    public static class StringBuilderHelper
    {
        /// <summary>
        /// 返回指定字符在此StringBuilder实例中第一个匹配项的索引
        /// 如果在此实例中没有找到指定字符，则为该索引-1。
        /// </summary>
        /// <param name="sBuilder">StringBuilder实例</param>
        /// <param name="letter">要匹配的字符</param>
        /// <returns></returns>
        public static int IndexOf(this StringBuilder sBuilder, char letter)
        {
            for (int i = 0; i < sBuilder.Length; i++)
            {
                // The static object.Equals boxes both chars and compares them by value.
                if (Equals(sBuilder[i], letter))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// 返回指定字符在此StringBuilder实例中最后一个匹配项的索引
        /// 如果未找到该字符，则为该索引-1
        /// </summary>
        /// <param name="sBuilder">StringBuilder实例</param>
        /// <param name="letter">要匹配的字符</param>
        /// <returns></returns>
        public static int LastIndexOf(this StringBuilder sBuilder, char letter)
        {
            // Scans from the end, so the first hit is the last occurrence.
            for (int i = sBuilder.Length - 1; i >= 0; i--)
            {
                if (Equals(sBuilder[i], letter))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// 报告指定字符串在此实例中的第一个匹配项的从零开始的索引。
        /// </summary>
        /// <param name="strMain">此StringBuilder实例。</param> 
        /// <param name="strExtre">要匹配的字符串</param>
        /// <returns>如存在strExtre中的任何内容,则为strExtre的索引号;否则显示为-1。</returns>
        public static int IndexOf(this StringBuilder strMain, string strExtre)
        {
            // A null pattern throws, an empty pattern matches at 0, and a pattern longer than the
            // builder cannot match.
            if (strExtre == null)
                throw new Exception("String cannot be null.");
            if (strExtre.Length == 0)
                return 0;
            if (strExtre.Length > strMain.Length)
                return -1;

            int returnIndex = -1;
            char firstLetter = strExtre[0];
            for (int i = 0; i < strMain.Length; i++)
            {
                if (strMain[i].Equals(firstLetter))
                {
                    int theCount = 1;
                    #region 第一个开始相等
                    // For example, "cab" in "abcab": the first letter 'c' matches at 2, then 'a'
                    // and 'b' match at 3 and 4, so theCount reaches 3 and 2 is returned.
                    for (int j = 1; j < strExtre.Length; j++)
                    {
                        // Stops a partial match that runs past the end of the builder.
                        if (((i + j) >= strMain.Length) || (!strMain[i + j].Equals(strExtre[j])))
                            break;
                        else
                            theCount += 1;
                    }
                    #endregion
                    if (theCount == strExtre.Length)
                    {
                        returnIndex = i;
                        break;
                    }
                }
            }
            return returnIndex;
        }

        /// <summary>
        /// 复制此实例中一部分到另明一个StringBuilder的实例中
        /// </summary>
        /// <param name="source">原始StringBuilder实例</param>
        /// <param name="sourceIndex">在实例中起始索引</param>
        /// <param name="target">被复制的StringBuilder实例</param>
        /// <param name="targetIndex">复制到实例中的索引</param>
        /// <param name="length">复制的长度</param>
        public static void CopyTo(this StringBuilder source, int sourceIndex, StringBuilder target, int targetIndex, int length)
        {
            // An empty source or a zero length copies nothing, even if the indexes are out of
            // range.
            if (source.Length == 0 || length == 0)
                return;
            if (source.Length < (sourceIndex + length) || target.MaxCapacity < (targetIndex + length))
                throw new IndexOutOfRangeException("索引超出范围");
            for (int i = 0; i < length; i++)
            {
                // Target positions that already exist are overwritten; once the copy runs past
                // target's end, characters are appended instead.
                if (target.Length > targetIndex + i)
                    target[targetIndex + i] = source[sourceIndex + i];
                else
                    target.Append(source[sourceIndex + i]);
            }
        }

        /// <summary>
        /// 复制指定位置和长度的字符到新的StringBuilder实例中。
        /// </summary>
        /// <param name="source">原始StringBuilder实例</param>
        /// <param name="index">原始实例的起始索引</param>
        /// <param name="length">复制的长度</param>
        /// <returns>返回新创建实例</returns>
        public static StringBuilder Copy(this StringBuilder source, int index, int length)
        {
            var target = new StringBuilder();
            // An empty source or a zero length gives an empty builder without checking index.
            if (source.Length == 0 || length == 0)
                return target;
            if (source.Length < index + length)
                throw new IndexOutOfRangeException("索引超出范围");

            // Copies characters index through index + length - 1; for example, index 2 and length
            // 3 take positions 2, 3 and 4.
            for (int i = index; i < index + length; i++)
            {
                target.Append(source[i]);
            }
            return target;
        }
    }
}

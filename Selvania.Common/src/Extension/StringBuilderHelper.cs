/*
 * String-search and copy helpers for StringBuilder that work character by character through its
 * indexer without converting the builder to a string. The searches return -1 when nothing is
 * found, and the copy helpers throw IndexOutOfRangeException when the requested range runs past
 * the source.
 */
using System;
using System.Linq;
using System.Text;

namespace Selvania.Common.Extension
{
    public static class StringBuilderHelper
    {
        //
        // 摘要:
        //     查找第一次索引，等同于string的IndexOf
        //
        // 参数:
        //   sBuilder:
        //
        //   letter:
        public static int IndexOf(this StringBuilder sBuilder, char letter)
        {
            // A linear scan from the front returns the first match; an empty builder gives -1.
            for (int i = 0; i < sBuilder.Length; i++)
            {
                if (Equals(sBuilder[i], letter))
                    return i;
            }
            return -1;
        }

        //
        // 摘要:
        //     查找最后一次索引,等同于string的LastIndexOf
        //
        // 参数:
        //   sBuilder:
        //
        //   letter:
        public static int LastIndexOf(this StringBuilder sBuilder, char letter)
        {
            // The scan runs backward, so the first hit found is the last occurrence.
            for (int i = sBuilder.Length - 1; i >= 0; i--)
            {
                if (Equals(sBuilder[i], letter))
                    return i;
            }
            return  -1;
        }

        //
        // 摘要:
        //     查找第一次索引,等同于string的IndexOf
        //
        // 参数:
        //   strMain:
        //
        //   strExtre:
        public static int IndexOf(this StringBuilder strMain, string strExtre)
        {
            if (strExtre == null)
            {
                // A null search string throws, an empty one matches at 0, and one longer than the
                // builder cannot match.
                throw new Exception("String cannot be null.");
            }

            if (strExtre.Length == 0)//参数串没有内容时直接返回0
            {
                return 0;
            }

            if (strExtre.Length > strMain.Length)//参数串比主体串内容还多，返回-1
            {
                return -1;
            }

            int index = -1;
            char headChar = strExtre[0];

            // A plain nested search: searching "abcabd" for "abd" fails at i = 0 after two
            // characters and matches at i = 3.
            for (int i = 0; i < strMain.Length; i++)
            {
                if (strMain[i] != headChar)
                    continue;

                int HappendCount = 1;

                for (int n = 1; n < strExtre.Length; n++)
                {
                    // Stops early at the end of the builder, so a partial match at the tail leaves
                    // HappendCount short and the scan continues.
                    if (i + n >= strMain.Length || strMain[i + n] != strExtre[n])
                    {
                        break;
                    }
                    HappendCount++;
                }
                if (HappendCount == strExtre.Length)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }


        //
        // 摘要:
        //     拷贝指定部分之后统一放到targetIndex位置
        //     当sourceIndex加上length大于source的长度时，抛出索引超出范围异常
        //     只有targetIndex小于target的长度时，会出现替换的情况，否则为添加到后面
        //
        // 参数:
        //   source:
        //     源
        //
        //   sourceIndex:
        //     源中开始拷贝的索引
        //
        //   target:
        //     目标
        //
        //   targetIndex:
        //     目标中拷贝之后存放的索引
        //
        //   length:
        //     拷贝长度
        public static void CopyTo(this StringBuilder source, int sourceIndex, StringBuilder target, int targetIndex, int length)
        {
            // An empty source or zero length returns before any bounds check.
            if (source.Length == 0 || length == 0) return;
            // The target side is checked against MaxCapacity, not the current Length.
            if (source.Length < sourceIndex + length || target.MaxCapacity < targetIndex + length)
                throw new IndexOutOfRangeException("索引超出范围");
            for (var i = 0; i < length; i++)
            {
                // Positions inside the target are overwritten and the rest is appended: target
                // "xyz", targetIndex 1, length 4 gives two overwrites and two appends, length 5.
                // If targetIndex is past the end, characters are appended at the end instead.
                if (target.Length > targetIndex + i)
                    target[targetIndex + i] = source[sourceIndex + i];
                else target.Append(source[sourceIndex + i]);
            }
        }

        public static StringBuilder Copy(this StringBuilder source, int index, int length)
        {
            StringBuilder target = new StringBuilder();
            // An empty source or zero length gives an empty builder without a range check.
            if (source.Length == 0 || length == 0) return target;
            if (source.Length < index + length) throw new IndexOutOfRangeException("索引超出范围");
            for (int i = index; i < index + length; i++)
            {
                target.Append(source[i]);
            }
            return target;
        }


        public static void PadLeft(this StringBuilder sb, int totalWidth, char paddingChar)
        {
            // Inserts at the front one character at a time until the width is reached; a builder
            // already that long is unchanged.
            while (sb.Length < totalWidth)
            {
                sb.Insert(0, paddingChar);
            }
        }
    }
}

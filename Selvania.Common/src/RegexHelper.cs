/*
 * Wraps Regex for three tasks: substituting placeholders, collecting all matches, and checking
 * input against fixed formats chosen by RegularType. IsMatch gets its pattern from GetPattern, and
 * a type with no pattern never matches.
 */
using Selvania.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selvania.Common
{
    /// <summary>
    /// 正则表达式帮助类
    /// </summary>
    public static class RegexHelper
    {
        /// <summary>
        /// 替换 text 中匹配 pattern 的内容：匹配到的文本是 dic 的键时换成对应的值，没有值时换成空
        /// 例：Replace("{Name}:{Age}", {"{Name}":"A"}, @"\{\w+\}") 得到 "A:"
        /// </summary>
        public static string Replace(string text, Dictionary<string, string> dic, string pattern)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // Every match is replaced, even one with no entry in dic or with a null value, so
            // unknown placeholders disappear instead of staying in the text. A null dic blanks all
            // of them.
            return Regex.Replace(text, pattern, m =>
            {
                string value;
                return dic != null && dic.TryGetValue(m.Value, out value) ? value ?? string.Empty : string.Empty;
            });
        }

        /// <summary>
        /// 查找 input 中所有匹配 pattern 的内容
        /// </summary>
        public static List<string> Search(string input, string pattern)
        {
            if (string.IsNullOrEmpty(input))
                return new List<string>();
            // ToList collects the matches at once, so the list holds every matched value in input
            // order.
            return Regex.Matches(input, pattern).Cast<Match>().Select(q => q.Value).ToList();
        }

        /// <summary>
        /// 校验 input 是否符合 type 规定的格式；空字符串不符合任何格式
        /// </summary>
        public static bool IsMatch(string input, RegularType type)
        {
            // None is checked before the empty test, so it accepts everything, including null or
            // empty input.
            if (type == RegularType.None)
                return true;
            if (string.IsNullOrEmpty(input))
                return false;
            string pattern = GetPattern(type);
            // The patterns are anchored with ^ and $, so the whole input must fit. For example,
            // ^1[3-9]\d{9}$ accepts exactly 11 digits, so a 12-digit string fails.
            return pattern != null && Regex.IsMatch(input, pattern);
        }

        private static string GetPattern(RegularType type)
        {
            switch (type)
            {
                case RegularType.电话号码: return @"^(0\d{2,3}-?)?\d{7,8}(-\d{1,6})?$";
                case RegularType.手机号码: return @"^1[3-9]\d{9}$";
                case RegularType.身份证: return @"^(\d{15}|\d{17}[\dXx])$";
                case RegularType.Email: return @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$";
                case RegularType.移动号码: return @"^1(3[4-9]|4[78]|5[0-27-9]|7[28]|8[2-478]|9[578])\d{8}$";
                case RegularType.联通号码: return @"^1(3[0-2]|4[56]|5[56]|6[67]|7[156]|8[56])\d{8}$";
                case RegularType.电信号码: return @"^1(33|49|53|7[0347]|8[019]|9[0139])\d{8}$";
                case RegularType.Url: return @"^(https?|ftp)://[^\s/$.?#].[^\s]*$";
                case RegularType.中文名: return @"^[\u4e00-\u9fa5]{2,}([·•][\u4e00-\u9fa5]+)*$";
                case RegularType.汉字: return @"^[\u4e00-\u9fa5]+$";
                case RegularType.微信付款码: return @"^1[0-5]\d{16}$";
                case RegularType.支付宝付款码: return @"^(2[5-9]|30)\d{14,22}$";
                default: return null;
            }
        }
    }
}

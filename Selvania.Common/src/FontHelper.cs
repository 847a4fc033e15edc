/*
 * Font queries backed by one snapshot of the installed font families, taken once in the static
 * constructor. Fonts installed while the program runs are therefore not seen. Also estimates the
 * width of a string by counting each non-ASCII character as two.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Text;

namespace Selvania.Common
{
    public static class FontHelper
    {
        public static readonly System.Drawing.FontFamily[] fontFamilys;
        static FontHelper()
        {
            System.Drawing.Text.InstalledFontCollection font = new InstalledFontCollection();
            fontFamilys = font.Families;
        }

        public static bool IsInstalled(string familyName)
        {
            if (string.IsNullOrEmpty(familyName)) return false;
            string[] arr = familyName.Split(new char[] { ',' });
            // familyName may be a comma-separated list, and the result is true if any piece
            // exactly matches an installed family name. Pieces are not trimmed, so in "Arial,
            // SimSun" the second piece is " SimSun" with its leading space.
            return arr.Any(q => fontFamilys.Any(s => s.Name == q));
        }
        /// <summary>
        /// 获得已安装的字体
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<string> GetFontNames()
        {
            return fontFamilys.Select(q => q.Name).OrderBy(q => q).ToList();
        }
        /// <summary>
        /// 获取字符长度
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int GetLength(string str)
        {
            if (str.Length == 0) return 0;
            int length = 0;
            byte[] buffer = Encoding.ASCII.GetBytes(str);
            for (int i = 0; i < buffer.Length; i++) {
                // ASCII encoding turns every non-ASCII character into '?' (0x3f), so such
                // characters count 2 and the others count 1. For example, "ab中" gives 1+1+2 = 4.
                // str must not be null.
                if (buffer[i] == 0x3f) length += 2;
                else length++; 
            }
            return length;
        }
    }
}

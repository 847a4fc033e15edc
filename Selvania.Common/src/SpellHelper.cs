/*
 * Builds an upper-case initial-letter string from text, one character at a time: GetFirstCode
 * walks the input and GetSpellCode classifies each character by its GB2312 bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace Selvania.Common
{
    public static class SpellHelper
    {
        public static string GetFirstCode(string cnStr)
        {
            // Null or empty input returns an empty string.
            if (string.IsNullOrEmpty(cnStr)) return string.Empty;

            StringBuilder strSpell = new StringBuilder();
            for (int i = 0; i < cnStr.Length; i++)
            {
                string cnChar = new string(new char[] { cnStr[i] });
                strSpell.Append(GetSpellCode(cnChar));
            }

            return strSpell.ToString();
        }
        static string GetSpellCode(string cnChar)
        {
            long iCnChar;
            byte[] ZW = Encoding.GetEncoding("GB2312").GetBytes(cnChar);
            // A single-byte encoding is returned upper-cased as it is.
            if (ZW.Length == 1)
            {
                cnChar = cnChar.ToUpper();
            }
            else
            {
                short i1 = (short)(ZW[0]);
                short i2 = (short)(ZW[1]);
                // The first byte is the high part: bytes 200 and 10 give 200*256+10 = 51210.
                iCnChar = i1 * 256 + i2;
                string localChars = "ABCDEFGHJKLMNOPQRSTWXYZ";
                int[] charCodes = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614
                            , 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906
                            , 51387, 51446, 52218, 52698, 52980, 53689, 54481 ,55290};

                bool isCnStr = false;
                // The 24 ascending bounds form 23 half-open ranges, one per letter of localChars;
                // a code in [charCodes[i], charCodes[i+1]) yields letter i, so 51210, between
                // entries 15 and 16, gives 'Q'.
                for (int i = 0; i < 23; i++)
                {
                    if (charCodes[i] <= iCnChar && iCnChar < charCodes[i + 1])
                    {
                        cnChar = localChars.Substring(i, 1);
                        isCnStr = true;
                        break;
                    }
                }

                // Codes below the first bound or at or above the last give '?'.
                if (!isCnStr) cnChar = "?";                        
            }

            return cnChar;
        }
    }
}

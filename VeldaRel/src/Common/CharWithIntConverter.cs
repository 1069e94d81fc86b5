/*
 * Converts between positive integers and spreadsheet-style column letters, where 1 is A, 26 is Z
 * and 27 is AA. IntToChar handles a single letter, and the other two methods handle letter strings
 * of any length.
 */
using System;
using System.Collections.Generic;

namespace VeldaRel.Common
{
    /// <summary>
    /// 将字符和整型数字相互转换。
    /// </summary>
    public class CharWithIntConverter
    {
        /// <summary>
        /// 将整型数字转换为字符 1-26 A-Z
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string IntToChar(int value)
        {
            if (value < 1 || value > 26)
            {
                return string.Empty;
            }

            // This is 64, one below the code of 'A', so value 3 gives 67, which is 'C'.
            int val = Convert.ToInt32(Convert.ToChar('A')) - 1;
            return Convert.ToChar(val + value).ToString();
        }

        /// <summary>
        /// 将大于26的整型数字转化为多个26进制的数字。如1--A 26--Z 27--AA 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string IntToMoreChar(int value)
        {
            string valChar = string.Empty;

            //将数字一次除以26，计算出单个字母组合的mod。
            var valIntList = new List<int>();
            // Splits the value into base-26 digits, least significant first; a value of 0 adds no
            // digits and returns an empty string below.
            while (value / 26 != 0 || value % 26 != 0)
            {
                valIntList.Add(value % 26);
                value /= 26;
            }

            if (valIntList.Count == 0)
            {
                return valChar;
            }

            //兼容excel的列组合方式 。
            for (int i = 0; i < valIntList.Count - 1; i++)
            {
                if (valIntList[i] <= 0)
                {
                    valIntList[i + 1] -= 1;
                    valIntList[i] += 26;
                }
            }

            //修正大于Ｚ的列标。
            if (valIntList[valIntList.Count - 1] == 0)
            {
                valIntList.Remove(valIntList[valIntList.Count - 1]);
            }

            //连接为字符串。
            for (int i = valIntList.Count - 1; i >= 0; i--)
            {
                // Adding 64 maps 1–26 to 'A'–'Z'.
                valChar += ((char)(valIntList[i] + 64)).ToString();
            }
            return valChar;
        }

        /// <summary>
        /// 将26进制的多个数字转换为整型数字。如A--1 Z--26 AA--27
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int MoreCharToInt(string value)
        {
            int valInt = 0;
            int digit = 0;
            for (int i = value.Length - 1; i >= 0; i--)
            {
                // Each character's code minus 64 is its digit, so only uppercase A–Z give 1–26; AA
                // is 1*26 + 1 = 27, and an empty string gives 0.
                int tempInt = value[i];
                tempInt -= 64;
                valInt += (int)Math.Pow(26, digit) * tempInt;
                digit++;
            }
            return valInt;
        }
    }
}

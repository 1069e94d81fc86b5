/*
 * Static helpers shared across the client: regex checks on user input (email, number, mobile
 * phone, Chinese text, plan or design names, IPv4 addresses, ID numbers), conversion between
 * comma-joined tag strings and lists, a course content type to number mapping, a password encoding
 * step, and a few window and process utilities. The methods are independent of each other and keep
 * no state between calls. IsValidEmail, IsNumber and IsPhone trim their input before matching; the
 * other validators match the string exactly as given. A null argument makes the trimming
 * validators throw at Trim.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Threading;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Log;

namespace VeldaRel.Common.Other
{
    class FunConst
    {
        /// <summary>
        /// 判断是否是有效的Email
        /// </summary>
        /// <param name="strIn">要判断的字符串</param>
        /// <returns></returns>
        public static bool IsValidEmail(string strIn)
        {
            // Return true if strIn is in valid e-mail format.
            string sTemp = strIn.Trim();
            bool bResult = System.Text.RegularExpressions.Regex.IsMatch(sTemp, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");

            return bResult;
        }



        /// <summary>
        /// 判断是否是数字
        /// </summary>
        /// <param name="strIn">要判断的字符串</param>
        /// <returns></returns>
        public static bool IsNumber(string strIn)
        {
            string sTemp = strIn.Trim();
            // This accepts digits, then at most one dot, then optional digits. So "12", "12." and
            // "12.5" match, while ".5", "-3" and "1e5" do not.
            bool bResult = System.Text.RegularExpressions.Regex.IsMatch(sTemp, @"^\d+(\.)?\d*$");
            return bResult;
        }

        /// <summary>
        /// 判断是否是有效的电话号码
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        public static bool IsPhone(string strIn)
        {
            string sTemp = strIn.Trim();
            // A three-character prefix from the listed sets plus 8 digits gives exactly 11 digits,
            // e.g. 13912345678. The 00852 branch is five characters long, so that form needs 13
            // digits in total.
            bool bResult = System.Text.RegularExpressions.Regex.IsMatch(sTemp, @"^(13[0-9]|15[012356789]|18[0-9]|14[57]|17[0678]|00852)[0-9]{8}$");
            return bResult;
        }

        /// <summary>
        /// 判断是否是中文
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        public static bool InChinese(string strIn)
        {
            // The pattern is unanchored. The result is true when at least one character in U+4E00
            // to U+9FA5 appears anywhere, so "abc中" returns true and "abc" returns false.
            bool bResult = System.Text.RegularExpressions.Regex.IsMatch(strIn, @"[\u4e00-\u9fa5]");
            return bResult;
        }

        /// <summary>
        /// This only delegates to GetDesString, so callers get the converted and encrypted form
        /// rather than the plain text.
        /// </summary>
        public static string GetPasswordConverterString(string str)
        {
            var tempStr = GetDesString(str);
            return tempStr;
        }

        private static string GetDesString(string str)
        {
            // The input goes through GetUrlUtf8String before EncryptHelper.Encrypt, and the
            // ciphertext goes through it once more before it is returned.
            string val = DradarelStringConverter.GetUrlUtf8String(str);
            string val2 = EncryptHelper.Encrypt(val);

            return DradarelStringConverter.GetUrlUtf8String(val2);
        }

        public static bool CheckPlanDesignNameValid(string str)
        {
            // The whole string must be one or more Chinese characters, ASCII letters, digits or
            // underscores. An empty string, spaces or punctuation fail: "语文_1" passes and "a b"
            // fails.
            bool bResult = System.Text.RegularExpressions.Regex.IsMatch(str, @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$");
            return bResult;
        }

        /// <summary>
        /// 验证IP地址
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool ValidateIpAddress(string str)
        {
            // The octet alternatives cover 0 to 99 (one or two digits, so "07" is accepted), 100
            // to 199, 200 to 249 and 250 to 255. "256" fails because no branch allows 25 followed
            // by a digit above 5.
            string num = @"(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])";
            string strReg = @"^" + num + @"\." + num + @"\." + num + @"\." + num + @"$";

            bool result =
                System.Text.RegularExpressions.Regex.IsMatch(str, strReg);
            return result;
        }

        /// <summary>
        /// 获取双字节字符串的个数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int GetDoubleByteCount(string str)
        {
            // This counts characters above code point 255. For example "ab中文" yields 2 and pure
            // ASCII yields 0. The IsMatch check only skips building the match collection when
            // nothing matches.
            var regex = new System.Text.RegularExpressions.Regex(@"[^\x00-\xff]");
            int count = 0;
            if (regex.IsMatch(str))
            {
                var collections = regex.Matches(str);
                count = collections.Count;
            }
            return count;
        }

        /// <summary>
        /// 判断是不是在桌面上
        /// </summary>
        /// <returns></returns>
        public static bool Islocked()
        {
            // Every running process is scanned, and the method returns true as soon as one is
            // named virtualdesktop, compared in lower case. FileFilterDialog and ProcessInstaller
            // choose their behaviour from this result.
            var processArray = Process.GetProcesses();

            foreach (Process p in processArray)
            {
                Console.WriteLine(p.ProcessName);
                if (p.ProcessName.ToLower() == "virtualdesktop")
                {
                    return true;
                }
            }
            return false;
        }

        public static string TagListToString(IList<string> list)
        {
            // Items are joined with commas and no escaping. StringToTagList splits on the same
            // character, so an item that contains a comma comes back as two items.
            var tagsString = string.Join(",", list);
            return tagsString;
        }

        public static IList<string> StringToTagList(string str)
        {
            // Null, empty or whitespace input yields an empty list rather than a list holding one
            // empty tag. Any other input keeps its empty entries, so "a,,b" gives three items.
            if (string.IsNullOrWhiteSpace(str))
            {
                return new List<string>();
            }
            var list = str.Split(',').ToList();
            return list;
        }

        public static int DradarelCourseTypeToEnum(DradarelCourseContentType type)
        {
            // The three listed content types map to 1, 2 and 4. Any other value falls through the
            // switch and returns 0.
            var typeEnum = 0;
            switch (type)
            {
                case DradarelCourseContentType.Dradarel:
                    typeEnum = 1;
                    break;
                case DradarelCourseContentType.Video:
                    typeEnum = 2;
                    break;
                case DradarelCourseContentType.Homework:
                    typeEnum = 4;
                    break;
            }
            return typeEnum;
        }

        public static string SecurePasswordToString(System.Security.SecureString password)
        {
            try
            {
                // SecureStringToBSTR copies the secret into unmanaged memory, and PtrToStringBSTR
                // reads it back as a managed string. Any exception, including one for a null
                // password, yields an empty string.
                var valuePtr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(password);
                var result = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(valuePtr);
                return result;
            }
            catch (Exception )
            {
                return string.Empty;
            }
        }

        public static void CloseOtherWindow()
        {
            try
            {
                // Every open application window that is not a MainWindow is closed. The first
                // exception is logged and ends the loop, so any windows after it stay open.
                var windows = Application.Current.Windows;
                foreach (var window in windows)
                {
                    var mainWindow = window as MainWindow;
                    if (mainWindow == null)
                    {
                        ((Window)window).Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public static string DateTime2String(DateTime time)
        {
            // A time from today shows only the clock, e.g. 14:05:09. A time from any other day
            // shows year, month and day with no time.
            var str = time.ToString(time.Date == DateTime.Today ? "HH:mm:ss" : "yyyy-MM-dd");
            return str;
        }

        public static bool IsIDcard(string strIdCard)
        {
            string sTemp = strIdCard;
            // There is no trimming here. The whole string must be exactly 18 or exactly 15 digits,
            // so an 18-character value ending in a letter fails.
            bool bResult = System.Text.RegularExpressions.Regex.IsMatch(sTemp, @"(^\d{18}$)|(^\d{15}$)");
            return bResult;
        }
    }
}

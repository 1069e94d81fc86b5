/*
 * Packs a list of option strings into one string with the separator {%} and splits such a string
 * back into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VeldaRel.Common
{
    public class ContentDecoder
    {
        /*忘记什么时候添加的这个解析类，为了在选择题中选项列表转化为字符串时方便。
         * 由于之前的选择题是一个所有选项组成的字符串，但是这样的字符串没有左右的空格。
         * 当某个选项存在多个空格时，就无法保证原数据是否真正。
         * 
         * 解析字符串则不会存在这样的事。
         */

        /// <summary>
        /// 将字符串列表转化为字符串的解析。
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string OptionListToString(IList<string> list)
        {
            // Null and empty lists both give an empty string.
            if (list == null || list.Count == 0)
            {
                return string.Empty;
            }

            return string.Join("{%}", list);
        }

        /// <summary>
        ///     将字符串解析为字符串列表。
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static List<string> StringToOptionList(string content)
        {
            if (!string.IsNullOrWhiteSpace(content))
            {
                // Empty entries are dropped, so an empty option does not survive a round trip.
                var list = content.Split(new[] { "{%}" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return list;
            }
            // Null, empty or whitespace-only content yields null rather than an empty list, so
            // callers must check for null.
            return null;
        }
    }
}

/*
 * Packs a list of option strings into one string joined by {%} and splits such a string back into
 * a list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace VeldaRel.Common.Other
{

    public class ContentDecoder
    {
        public static string OptionListToString(IList<string> list)
        {
            if (list == null || list.Count == 0)
            {
                return string.Empty;
            }

            return string.Join("{%}", list);
        }
        public static List<string> StringToOptionList(string content)
        {
            if (!string.IsNullOrWhiteSpace(content))
            {
                // Empty pieces are dropped, so "A{%}{%}B" gives [A, B]; blank input gives null, so
                // an empty list round-trips to null.
                var list = content.Split(new[] { "{%}" }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                return list;
            }
            return null;
        }
    }
}

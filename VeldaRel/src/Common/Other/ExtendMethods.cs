/*
 * Turns a list of course tags into one string by taking each tag's Tag text and passing the list
 * to FunConst.TagListToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using VeldaRel.ViewModel.Course;

namespace VeldaRel.Common.Other
{
    public static class ExtendMethods
    {

        public static string GetTagStr(this IList<CourseTag> tags)
        {

            List<string> dd = tags.Select(t => t.Tag).ToList();
            var str = FunConst.TagListToString(dd);
            return str;
        }
    }
}

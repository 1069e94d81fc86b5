using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Native form of DradarelCourseFilterParam: search is a UTF-8 pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInnerCourseFilterParam
    {
        public int flag;
        public IntPtr search;
        public DradarelCourseContentType content_type;
    }
}

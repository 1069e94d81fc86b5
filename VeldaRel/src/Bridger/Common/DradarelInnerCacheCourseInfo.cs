using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Native form of DradarelCacheCourseInfo: name and guid are UTF-8 pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInnerCacheCourseInfo
    {
        public int content_version;
        public IntPtr name;
        public IntPtr guid;
        public int course_id;
        public int class_id;
    }
}

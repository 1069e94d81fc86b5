/*
 * Four 32-bit version counters with 4-byte packing, 16 bytes in all, in the order native code
 * reads them.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DradarelCourseVersion
    {
        public UInt32 info_version;
        public UInt32 content_version;
        public UInt32 question_version;
        public UInt32 ext_info_version;
    }
}

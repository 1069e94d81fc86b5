using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Native course info record. guid, the two times and thumbnail_file_name are UTF-8 pointers,
    /// the other texts 260-byte UTF-8 buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInnerCourseInfo
    {
        /// <summary>
        /// Pack = 1 and this exact field order must match the native layout byte for byte. IntPtr
        /// is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the struct size differs per
        /// process.
        /// </summary>
        public IntPtr guid;
        public uint id;
        public IntPtr create_time;
        /// <summary>
        /// Each byte array must be exactly 260 long when the struct goes to native code, or
        /// marshalling throws. A Chinese character takes 3 bytes in UTF-8, so 86 of them fill 258
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] description;
        public int duration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] subject_name;
        public int subject_type;
        public IntPtr last_modify_time;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] name;
        public IntPtr thumbnail_file_name;
        public DradarelCourseContentType content_type;
        public int study_stage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] study_stage_name;
        public int grade;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] grade_name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] tag;
    }
}

/*
 * Holds the same three names as raw byte buffers in sequential, 1-byte-packed layout.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger {
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct DradarelInnerCourseCategoryName{
    /// <summary>
    /// SizeConst fixes each native block at 260 bytes, whatever the managed array's length.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray,SizeConst = 260)]
    public Byte[] study_stage_name;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
    public Byte[] grade_name;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
    public Byte[] subject_name;
  }
}

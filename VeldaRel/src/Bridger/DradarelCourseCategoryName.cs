/*
 * Carries stage, grade and subject names in sequential, 1-byte-packed layout for native interop.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger {
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct DradarelCourseCategoryName{
    /// <summary>
    /// Each of the three fields reserves the same 260-element by-value block.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
    public String study_stage_name;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
    public String grade_name;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
    public String subject_name;
  }
}

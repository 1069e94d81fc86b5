/*
 * Holds three 32-bit integer codes in sequential, 1-byte-packed layout for native interop.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger {
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct DradarelCourseCategory{
    public Int32 StudyStage;
    public Int32 Grade;
    public Int32 Subject;
  }
}

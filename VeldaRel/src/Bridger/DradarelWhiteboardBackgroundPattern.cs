/*
 * Packed with a pattern byte at offset 0, followed by two pointers that start at offset 1 with no
 * padding.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelWhiteboardBackgroundPattern
    {
        public Byte pattern;

        public IntPtr filename;

        public IntPtr thumbnail;
    }
}

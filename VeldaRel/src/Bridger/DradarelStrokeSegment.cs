/*
 * Packed stroke segment holding a 16-bit count (at most 65535), a point pointer, a flag and a
 * 16-bit time.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelStrokeSegment
    {
        public UInt16 count;

        public IntPtr points;

        /// <summary>
        /// I1 marshals the flag as one byte instead of the default four-byte BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public Boolean last_segment;

        public ushort time;
    }
}

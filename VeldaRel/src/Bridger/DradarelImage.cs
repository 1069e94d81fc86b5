/*
 * Packed image descriptor holding a format, a pixel pointer, width, height and pitch; with Pack=1
 * it spans 20 bytes in a 32-bit process and 24 in a 64-bit one.
 */
using System;
using System.Runtime.InteropServices;


namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelImage
    {
        public DradarelPixelFormat pixel_format;

        public IntPtr data;

        public int width;

        public int height;

        public int pitch;
    }
}

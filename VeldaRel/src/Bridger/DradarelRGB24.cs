/*
 * Three colour bytes packed into exactly 3 bytes, in r, g, b order.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelRGB24
    {
        public byte r;

        public byte g;

        public byte b;
    }
}

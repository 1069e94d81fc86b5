/*
 * Position and size as four 32-bit ints, packed into 16 bytes in X, Y, W, H order.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelRect
    {
        public int X;

        public int Y;

        public int W;

        public int H;
    }
}

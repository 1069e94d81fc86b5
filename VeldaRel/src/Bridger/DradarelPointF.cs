/*
 * Two single-precision coordinates packed into 8 bytes without padding.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelPointF
    {
        public float X;
        public float Y;
    }
}

/*
 * Two 16-bit coordinates packed into 4 bytes, each from -32768 to 32767.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelPoint
    {
        public short x;

        public short y;
    }
}

/*
 * Width and height as 32-bit ints, packed into 8 bytes.
 */
using System.Runtime.InteropServices;


namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelSize
    {
        public int w;
        public int h;
    }
}

/*
 * Packed 5-byte point made of two 16-bit coordinates and a pressure byte from 0 to 255.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelPressurePoint
    {
        public short x;
        public short y;
        public byte Pressure;
    }
}

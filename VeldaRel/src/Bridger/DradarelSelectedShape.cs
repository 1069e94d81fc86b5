/*
 * Packed shape record with id at offset 0, type at 2, the image pointer at 4, then the 12-byte
 * polygon.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelSelectedShape
    {
        public ushort id;
        public ushort type;

        public System.IntPtr image;

        public DradarelPolygon Pos;
    }
}

/*
 * Holds three points in a byte-packed layout so it can be exchanged directly with native
 * whiteboard code; with Pack=1 the struct is six bytes, two shorts per point.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// 三角形
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelPolygon
    {
        public DradarelPoint Pt0, Pt1, Pt2;
    }
}

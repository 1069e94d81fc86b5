using System.Runtime.InteropServices;


namespace VeldaRel.Bridger
{
    /// <summary>
    /// Three packed DradarelPoint values make a 12 byte layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelPolygon
    {
        public DradarelPoint Pt0;
        public DradarelPoint Pt1;
        public DradarelPoint Pt2;
    }
}

/*
 * Pixel formats with explicit numeric codes that must stay as declared; None is 0.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelPixelFormat
    {
        None = 0,
        Gray = 1,
        RGB24 = 10,
        BGR24 = 11,
        RGBA32 = 20,
        ARGB32 = 21,
        BGRA32 = 22
    }
}

/*
 * Whiteboard startup settings packed into 38 bytes with no padding. Each enum field takes 4 bytes;
 * the pen mode, pen size and background fields take 1 byte each.
 */
using System.Runtime.InteropServices;


namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelWhiteboardInitInfo
    {
        public DradarelSize display_resolution;

        public float lp2dp_scale_x, lp2dp_scale_y;

        public DradarelWhiteboardMode mode;

        public DradarelWhiteboardEditMode edit_mode;

        public byte default_pen_mode;

        public byte default_pen_size;

        public DradarelRGB24 default_pen_color;

        public byte default_background_pattern;

        /// <summary>
        /// Sits at offset 30, right after the 3-byte colour at 26 and the background byte at 29.
        /// </summary>
        public int max_screen_count;

        public DradarelWhiteboardResolutionStandard resolution_standard;
    }
}

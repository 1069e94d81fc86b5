/*
 * Static int properties named as whiteboard error codes, each returning a fixed negative number
 * from -20002 to -20004.
 */
using System.Diagnostics.CodeAnalysis;

namespace VeldaRel.Common.Const
{
    public class DradarelSiteConst
    {
        public static int DradarelErrorWhiteboardCantRemoveAllPage => -20002;

        public static int DradarelErrorWhiteboardCantRemoveTemplatePage => -20003;

        public static int DradarelErrorWhiteboardOnePageAllowOneGif => -20004;

    }
}

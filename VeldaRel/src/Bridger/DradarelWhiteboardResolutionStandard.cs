/*
 * Resolution standards numbered 0 to 3 in declaration order; None is the default.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelWhiteboardResolutionStandard
    {
        DradarelWhiteboardResolutionStandardNone,

        DradarelWhiteboardResolutionStandard16_9,

        DradarelWhiteboardResolutionStandard8_9,

        DradarelWhiteboardResolutionStandard32_9
    }
}

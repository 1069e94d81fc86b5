/*
 * Indicator icon choices numbered 0 to 2; None is the zero default.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelIndicatorIconType
    {
        IndicatorIconNone,

        IndicatorIconArrow,

        IndicatorIconLightCircle
    }
}

/*
 * Pen modes numbered 0 to 5; Chalk is the zero default.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelPenMode
    {
        Chalk,

        Pen,

        Fluorescence,

        Erase,

        Laser,

        IconIndicator
    }
}

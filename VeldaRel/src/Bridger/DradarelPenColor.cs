/*
 * Six pen colors numbered 0 to 5; Black is the default value.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelPenColor
    {
        Black,

        White,

        Red,

        Blue,

        Green,

        Yellow
    }
}

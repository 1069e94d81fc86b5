/*
 * Edit modes numbered 0 to 4; None is the zero default.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelWhiteboardEditMode
    {
        None,

        Select,

        Pen,

        Erase,

        Indicator
    }
}

/*
 * Whiteboard modes: None 0, Edit 1, Play 2.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelWhiteboardMode
    {
        None,

        Edit,

        Play
    }
}

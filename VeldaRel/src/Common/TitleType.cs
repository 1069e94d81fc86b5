/*
 * Title kinds: None 0, Image 1, Text 2, Whiteboard 3.
 */
namespace VeldaRel.Common
{
    public enum TitleType
    {
        None = 0,
        Image = 1,
        Text = 2,
        Whiteboard = 3
    }
}

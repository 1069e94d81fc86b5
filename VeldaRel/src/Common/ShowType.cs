/*
 * Show kinds numbered 0 to 4, including both orderings of image and text.
 */
namespace VeldaRel.Common
{
    public enum ShowType
    {
        None = 0,
        Image = 1,
        Text = 2,
        ImageText = 3,
        TextImage = 4
    }
}

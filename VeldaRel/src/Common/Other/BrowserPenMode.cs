/*
 * Pen modes for a browser surface; Erasing is 0, the default.
 */
namespace VeldaRel.Common.Other
{
    public enum BrowserPenMode
    {
        Erasing,
        Inking,
        Marking,
        Hand
    }
}

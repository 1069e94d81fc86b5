/*
 * Answer kinds numbered 0 to 3, with None pinned to 0.
 */
namespace VeldaRel.Common
{
    public enum AnswerType
    {
        None = 0,
        Image,
        Text,
        Whiteboard
    }
}

/*
 * Browser bar actions numbered 0 to 7; Photo is the default.
 */
namespace VeldaRel.Component.QuestionHtml
{
    public enum BrowserBarAction
    {
        Photo,
        Picture,
        Hand,
        Undo,
        Redo,
        PenMode,
        PenSize,
        PenColor
    }
}

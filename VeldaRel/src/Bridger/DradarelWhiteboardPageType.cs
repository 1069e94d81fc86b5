/*
 * Page kinds numbered 0 to 3: none, then template head, middle and tail.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelWhiteboardPageType
    {
        DradarelWhiteboardPageTypeNone,

        DradarelWhiteboardPageTypeTemplateHead,

        DradarelWhiteboardPageTypeTemplateMid,

        DradarelWhiteboardPageTypeTemplateTail
    }
}

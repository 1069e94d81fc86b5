/*
 * Callbacks for a background pattern change and for adding a head, middle or tail template page.
 */
using VeldaRel.Bridger;
using VeldaRel.Common;

namespace VeldaRel.Pages.RecordPlay
{
    public delegate void BackgroundPatternChangedEventHandle(BackgroundPattern pattern);

    public delegate void AddTemplatePartEventHandle(DradarelWhiteboardPageType type);
}

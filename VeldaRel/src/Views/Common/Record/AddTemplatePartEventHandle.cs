using VeldaRel.Bridger.Whiteboard;
namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// DradarelWhiteboardPageType has None (0) and three template kinds, 1 to 3.
    /// </summary>
    public delegate void AddTemplatePartEventHandle(DradarelWhiteboardPageType type);
}

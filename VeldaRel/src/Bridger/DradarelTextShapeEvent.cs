/*
 * Wraps the single text-shape preview callback, so native code receives it as a function pointer.
 */
using System.Runtime.InteropServices;
namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelTextShapeEvent
    {
        public TextShapePreviewChangedEventHandle TextShapePreviewChangedCallback;
    }
}

using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Field order must match the native student callback table; callbacks must stay referenced
    /// while registered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInClassStudentEvent
    {
        public InClassStateChangedEventHandle InClassStateChangedCallback;

        public InClassQuestionBeginEventHandle InClassQuestionBeginCallback;

        public InClassQuestionEndEventHandle InClassQuestionEndCallback;
    }
}

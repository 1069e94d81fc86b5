using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Callback table handed to CreateQuestionManager; field order must match the native table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelQuestionMangerEvent
    {
        public QuestionAppendedEventHandle QuestionAppendedCallback;

        public QuestionRemovedEventHandle QuestionRemovedCallback;

        public AllQuestionRemovedEventHandle AllQuestionRemovedCallback;

        public SequenceChangedEventHandle SequenceChanged;
    }
}

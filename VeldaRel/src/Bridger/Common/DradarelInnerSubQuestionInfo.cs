using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Native form of DradarelSubQuestionInfo; the texts are 260-byte UTF-8 buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInnerSubQuestionInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] guid;
        public int no;
        public int objective_answer;
        public int type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] listen_answer;
    }
}

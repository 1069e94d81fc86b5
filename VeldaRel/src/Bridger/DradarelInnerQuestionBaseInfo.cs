using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Native form of DradarelQuestionBaseInfo; the texts are 260-byte UTF-8 buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelInnerQuestionBaseInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] guid;
        public int id;
        public int version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] create_time;
    }
}

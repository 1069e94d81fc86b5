/*
 * Same two-string layout as DradarelRecorderInitInfo, but with path_prefix in place of path_name;
 * both fields marshal as ANSI pointers.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelRecorderPlugInitInfo
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string path_prefix;

        [MarshalAs(UnmanagedType.LPStr)]
        public string file_name;
    }
}

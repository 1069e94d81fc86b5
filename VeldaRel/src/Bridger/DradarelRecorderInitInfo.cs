/*
 * Two strings handed to native code; LPStr marshals each one as a pointer to a null-terminated
 * ANSI string.
 */
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelRecorderInitInfo
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string path_name;

        [MarshalAs(UnmanagedType.LPStr)]
        public string file_name;
    }
}

/*
 * Has no layout attribute, so it gets the C# default sequential layout; lpData marshals as an ANSI
 * string pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Common
{
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}

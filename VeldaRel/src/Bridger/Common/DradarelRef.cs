using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Base of every native wrapper. BasePtr holds the native object; the objects are reference
    /// counted by DradarelKernel.dll, so a wrapper of a borrowed pointer calls AddRef once and
    /// Release once.
    /// </summary>
    public class DradarelRef
    {
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DradarelAddRef")]
        protected static extern int DradarelAddRef(IntPtr ptr);
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DradarelRelease")]
        protected static extern int DradarelRelease(IntPtr ptr);

        protected IntPtr BasePtr = IntPtr.Zero;

        public IntPtr Ptr()
        {
            return BasePtr;
        }

        public static void AddRef(IntPtr ptr)
        {
            DradarelAddRef(ptr);
        }

        public static void Release(IntPtr ptr)
        {
            DradarelRelease(ptr);
        }
    }
}

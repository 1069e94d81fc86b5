using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    public static class IntPtrStructConverter
    {
        /// <summary>
        /// Copies the native struct at ptr into a boxed managed struct of the given type.
        /// </summary>
        public static object StructPtrToStruct(IntPtr ptr, Type type)
        {
            return Marshal.PtrToStructure(ptr, type);
        }
    }
}

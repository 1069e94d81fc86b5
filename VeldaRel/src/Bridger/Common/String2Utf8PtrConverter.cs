using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Copies a string into unmanaged memory as zero-terminated UTF-8. The memory lives as long as
    /// this object, so callers keep it in a local for the whole native call.
    /// </summary>
    public class String2Utf8PtrConverter
    {
        private IntPtr _ptr;

        public String2Utf8PtrConverter(string text)
        {
            if (text == null) return;
            var bytes = Encoding.UTF8.GetBytes(text);
            _ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, _ptr, bytes.Length);
            Marshal.WriteByte(_ptr, bytes.Length, 0);
        }

        ~String2Utf8PtrConverter()
        {
            if (_ptr == IntPtr.Zero) return;
            Marshal.FreeHGlobal(_ptr);
            _ptr = IntPtr.Zero;
        }

        /// <summary>
        /// Zero for a null string.
        /// </summary>
        public IntPtr Ptr()
        {
            return _ptr;
        }
    }
}

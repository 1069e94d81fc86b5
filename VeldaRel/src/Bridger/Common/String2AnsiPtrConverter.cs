using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Copies a string into unmanaged memory as zero-terminated ANSI text (system code page), freed
    /// on Dispose.
    /// </summary>
    public class String2AnsiPtrConverter : IDisposable
    {
        private IntPtr _ptr;

        public String2AnsiPtrConverter(string text)
        {
            _ptr = Marshal.StringToHGlobalAnsi(text);
        }

        ~String2AnsiPtrConverter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_ptr == IntPtr.Zero) return;
            Marshal.FreeHGlobal(_ptr);
            _ptr = IntPtr.Zero;
        }

        public IntPtr Ptr()
        {
            return _ptr;
        }
    }
}

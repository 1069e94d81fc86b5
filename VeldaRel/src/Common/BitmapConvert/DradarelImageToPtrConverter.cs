using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.BitmapConvert
{
    /// <summary>
    /// Copies a DradarelImage header into unmanaged memory, for native calls that take a pointer
    /// to it. The pixels are not copied: data must stay valid while Ptr is in use.
    /// </summary>
    internal class DradarelImageToPtrConverter : IDisposable
    {
        private bool _disposed;

        public DradarelImageToPtrConverter(DradarelImage image)
        {
            Ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DradarelImage)));
            Marshal.StructureToPtr(image, Ptr, false);
        }

        ~DradarelImageToPtrConverter()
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
            if (!_disposed)
            {
                Marshal.FreeHGlobal(Ptr);
                Ptr = IntPtr.Zero;
            }
            _disposed = true;
        }

        public IntPtr Ptr { get; private set; }
    }
}

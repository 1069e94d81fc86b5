using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.BitmapConvert;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Wraps a native audio/video shape of the whiteboard (a GIF or an animation). BasePtr holds
    /// one native reference, dropped on Dispose or by the finalizer.
    /// </summary>
    public class DradarelAvShape : DradarelRef, IDisposable
    {
        private bool _disposed;

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AvShapeThumbnail(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelSize AvShapeSize(IntPtr ptr);

        /// <summary>
        /// With addRef true an extra reference is taken for a borrowed pointer; with false the
        /// wrapper adopts the caller's reference.
        /// </summary>
        public DradarelAvShape(IntPtr ptr, bool addRef)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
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
                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        public DradarelSize Size()
        {
            return AvShapeSize(BasePtr);
        }

        ~DradarelAvShape()
        {
            Dispose(false);
        }

        /// <summary>
        /// The first frame as a Bgra32 image, or null when the engine has none.
        /// </summary>
        public BitmapImage AvShapeThumbnail()
        {
            var imgPtr = AvShapeThumbnail(BasePtr);
            if (imgPtr == IntPtr.Zero)
            {
                return null;
            }
            using (var converter = new RGBA32ToBGRA32ImageConverter(imgPtr, DradarelPixelFormat.Bgra32))
            {
                return converter.BitmapImage();
            }
        }
    }
}

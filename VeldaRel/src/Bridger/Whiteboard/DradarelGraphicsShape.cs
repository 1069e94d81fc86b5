/*
 * Wraps a native whiteboard graphics shape and exposes its fill colour, fill flag, border
 * thickness, size and thumbnail through fc_whiteboard.dll calls. The shape is held as the
 * reference-counted handle BasePtr, inherited from DradarelRef. Each accessor passes BasePtr
 * straight to one export and returns the export's result. Dispose and the finalizer share one
 * path, which drops this wrapper's reference once and clears BasePtr.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.BitmapConvert;

namespace VeldaRel.Bridger.Whiteboard
{
    public class DradarelGraphicsShape : DradarelRef, IDisposable
    {
        private bool _disposed;


        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void GraphicsShapeSetFillColor(IntPtr ptr, ref DradarelRgb24 color);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelRgb24 GraphicsShapeFillColor(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void GraphicsShapeSetBorderThickness(IntPtr ptr, float thickness);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern float GraphicsShapeBorderThickness(IntPtr ptr);

        /// <summary>
        /// The I1 attribute on bool parameters and returns marshals them as a single byte across
        /// the StdCall boundary.
        /// </summary>
        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void GraphicsShapeSetFill(IntPtr ptr,[MarshalAs(UnmanagedType.I1)] bool fill);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool GraphicsShapeFill(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int GraphicsShapeWidth(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int GraphicsShapeHeight(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GraphicsShapeThumbnail(IntPtr ptr);

        /// <summary>
        /// With addRef false, the wrapper takes over a reference the caller already holds. With
        /// addRef true, it adds its own reference, so the native shape stays alive while both sides
        /// hold it. A zero ptr is stored but is never AddRef'd.
        /// </summary>
        public DradarelGraphicsShape(IntPtr ptr, bool addRef = false)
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

        /// <summary>
        /// Only the native handle needs freeing, so the managed-disposing branch is empty and
        /// Release runs on both the Dispose path and the finalizer path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }

                Release();
            }

            _disposed = true;
        }

        /// <summary>
        /// Clearing BasePtr after Release makes a second call return early instead of releasing the
        /// same reference twice.
        /// </summary>
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelGraphicsShape()
        {
            Dispose(false);
        }

        public void SetFillColor(DradarelRgb24 color)
        {
            GraphicsShapeSetFillColor(BasePtr, ref color);
        }

        public DradarelRgb24 FillColor()
        {
            var color = GraphicsShapeFillColor(BasePtr);
            return color;
        }

        public void SetBorderThickness(float thickness)
        {
            GraphicsShapeSetBorderThickness(BasePtr, thickness);
        }

        public float BorderThickness()
        {
            var thickness = GraphicsShapeBorderThickness(BasePtr);
            return thickness;
        }

        public void SetFill(bool fill)
        {
            GraphicsShapeSetFill(BasePtr, fill);
        }

        public bool Fill()
        {
            var fill = GraphicsShapeFill(BasePtr);
            return fill;
        }

        /// <summary>
        /// The native int is widened to long, so every int value comes back unchanged.
        /// </summary>
        public long Width()
        {
            var width = GraphicsShapeWidth(BasePtr);
            return width;
        }

        public long Height()
        {
            var height = GraphicsShapeHeight(BasePtr);
            return height;
        }

        /// <summary>
        /// Returns null when the engine gives a zero image pointer. Otherwise the native image is
        /// converted into a WPF BitmapImage in Bgra32 pixel format.
        /// </summary>
        public BitmapImage Thumbnail()
        {
            var imgPtr = GraphicsShapeThumbnail(BasePtr);
            if (imgPtr == IntPtr.Zero)
            {
                return null;
            }
            var converter = new RGBA32ToBGRA32ImageConverter(imgPtr, DradarelPixelFormat.Bgra32);
            var bmp = converter.BitmapImage();
            return bmp;
        }
    }
}

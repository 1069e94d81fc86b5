/*
 * Wraps a native whiteboard shape pointer from fc_whiteboard.dll. It exposes getters and setters
 * for fill color, border thickness and the fill flag, plus the size and a thumbnail converted to a
 * WPF BitmapImage. These imports name no calling convention, so the platform default applies. The
 * constructor optionally adds a reference, and Dispose or the finalizer releases it once through
 * the DradarelRef Release.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using VeldaRel.Common;

namespace VeldaRel.Bridger
{
public class DradarelGraphicsShape : DradarelRef, IDisposable
{
    [DllImport("fc_whiteboard.dll")]
    private static extern void GraphicsShapeSetFillColor(IntPtr ptr, ref DradarelRGB24 color);

    [DllImport("fc_whiteboard.dll")]
    private static extern DradarelRGB24 GraphicsShapeFillColor(IntPtr ptr);

    [DllImport("fc_whiteboard.dll")]
    private static extern void GraphicsShapeSetBorderThickness(IntPtr ptr, float thickness);

    [DllImport("fc_whiteboard.dll")]
    private static extern float GraphicsShapeBorderThickness(IntPtr ptr);

    [DllImport("fc_whiteboard.dll")]
    private static extern void GraphicsShapeSetFill(IntPtr ptr, [MarshalAs(UnmanagedType.I1)]bool fill);

    [DllImport("fc_whiteboard.dll")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool GraphicsShapeFill(IntPtr ptr);

    [DllImport("fc_whiteboard.dll")]
    private static extern int GraphicsShapeWidth(IntPtr ptr);

    [DllImport("fc_whiteboard.dll")]
    private static extern int GraphicsShapeHeight(IntPtr ptr);

    [DllImport("fc_whiteboard.dll")]
    private static extern IntPtr GraphicsShapeThumbnail(IntPtr ptr);

    /// <summary>
    /// Set after the first disposal, but it does not stop Release from being reached again, because
    /// Release also checks BasePtr.
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// With addRef false (the default) the wrapper adopts the caller's reference. A zero pointer
    /// never gets AddRef.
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

    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                //Dispose managed
            }
            // Runs for both disposing and finalizing, so the native reference is dropped even when
            // Dispose is never called.
            Release();
        }
        _disposed = true;
    }

    private void Release()
    {
        if (BasePtr == IntPtr.Zero) return;
        Release(BasePtr);
        // Clearing the pointer makes any later Release return early.
        BasePtr = IntPtr.Zero;
    }

    ~DradarelGraphicsShape()
    {
        Dispose(false);
    }

    #region 接口

    public void SetFillColor(DradarelRGB24 color)
    {
        GraphicsShapeSetFillColor(BasePtr, ref color);
    }

    public DradarelRGB24 FillColor()
    {
        var ret = GraphicsShapeFillColor(BasePtr);
        return ret;
    }

    public void SetBorderThickness(float thickness)
    {
        GraphicsShapeSetBorderThickness(BasePtr, thickness);
    }

    public float BorderThickness()
    {
        var ret = GraphicsShapeBorderThickness(BasePtr);
        return ret;
    }

    public void SetFill(bool fill)
    {
        GraphicsShapeSetFill(BasePtr, fill);
    }

    public bool Fill()
    {
        var ret = GraphicsShapeFill(BasePtr);
        return ret;
    }

    public long Width()
    {
        // The int from native code is widened to the long return type.
        var ret = GraphicsShapeWidth(BasePtr);
        return ret;
    }

    public long Height()
    {
        var ret = GraphicsShapeHeight(BasePtr);
        return ret;
    }

    public BitmapImage Thumbnail()
    {
        var ptr = GraphicsShapeThumbnail(BasePtr);
        // A zero pixel pointer means no thumbnail, and null is returned without creating a
        // converter.
        if (ptr == IntPtr.Zero) return null;

        // The native buffer goes to RGBA32ToBGRA32ImageConverter with DradarelPixelFormat.BGRA32,
        // and its BitmapImage is the result.
        var converter = new RGBA32ToBGRA32ImageConverter(ptr, DradarelPixelFormat.BGRA32);
        var ret = converter.BitmapImage();
        return ret;
    }

    #endregion
}
}

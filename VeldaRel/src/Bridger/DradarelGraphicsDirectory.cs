/*
 * Wraps a native graphics directory handle, kept in BasePtr by the base class, and forwards calls
 * to fc_whiteboard.dll using the StdCall convention. Through these calls it gets a thumbnail path,
 * sets a polygon or circle outline, and creates shape objects. Each method passes BasePtr first
 * and returns the native result unchanged.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Common;
using VeldaRel.Bridger.ExtInfo;

namespace VeldaRel.Bridger.Whiteboard
{
/// <summary>
/// A folder of shapes handed out by DradarelGraphicsDirectoryManager. The finalizer only forwards to the
/// base Dispose(false).
/// </summary>
public class DradarelGraphicsDirectory : DradarelDirectoryItem
{
    #region dllimport

    [DllImport("fc_whiteboard.dll",CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr GraphicsDirectoryThumbnail(IntPtr ptr, ref DradarelRgb24 color, [MarshalAs(UnmanagedType.I1)]bool fill);

    [DllImport("fc_whiteboard.dll",CallingConvention = CallingConvention.StdCall)]
    private static extern int GraphicsDirectorySetPolygonGraphics(IntPtr ptr, int count, DradarelPointF[] vertexs);

    [DllImport("fc_whiteboard.dll",CallingConvention = CallingConvention.StdCall)]
    private static extern int GraphicsDirectorySetCircleGraphics(IntPtr ptr, float radius);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr GraphicsDirectoryCreateShape(IntPtr ptr);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern void GraphicsDirectoryDradarelSaveImage(IntPtr ptr, ref DradarelImage image, IntPtr name);
    #endregion

    /// <summary>
    /// addRef goes to the base constructor. Callers that hold a pointer they do not own pass true.
    /// </summary>
    public DradarelGraphicsDirectory(IntPtr ptr, bool addRef = false)
        : base(ptr, addRef)
    {
    }

    ~DradarelGraphicsDirectory()
    {
        Dispose(false);
    }
    #region 公共接口

    public string Thumbnail(DradarelRgb24 color, bool fill)
    {
        var ptrString = GraphicsDirectoryThumbnail(BasePtr, ref color, fill);
        // The native pointer is read as a null-terminated ANSI string. A zero pointer gives null
        // rather than an empty path.
        var path = Marshal.PtrToStringAnsi(ptrString);
        return path;
    }

    public int SetPolygonGraphics(int count, DradarelPointF[] vertexs)
    {
        var ret = GraphicsDirectorySetPolygonGraphics(BasePtr, count, vertexs);
        return ret;
    }

    public int SetCircleGraphics(float radius)
    {
        var ret = GraphicsDirectorySetCircleGraphics(BasePtr, radius);
        return ret;
    }

    public DradarelGraphicsShape CreateShape()
    {
        var ptr = GraphicsDirectoryCreateShape(BasePtr);
        // The wrapper is built with addRef false, so it adopts the reference the native call
        // returns and releases it on Dispose. A zero pointer is not checked; it gives a shape
        // whose Release returns early.
        var ret = new DradarelGraphicsShape(ptr);
        return ret;
    }

    #endregion
}
}

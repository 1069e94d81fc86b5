/*
 * Manages a native library of graphics directories. The manager is created and released through
 * DradarelKernel.dll, and every other call goes to fc_whiteboard.dll. Construction creates the
 * native object, initializes it with a folder path and a maximum count, then calls Clean, in that
 * order. Lookups wrap returned pointers in DradarelGraphicsDirectory: Item and Find add a
 * reference, while CreateItem and CreateItemFromZip adopt the one returned. GetShapeListViewModel
 * walks the items by index to build thumbnail list entries. Dispose and the finalizer share one
 * release path, made idempotent by _disposed and by zeroing BasePtr.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.ViewModel.Whiteboard;
using VeldaRel.Common.Const;
using VeldaRel.Views.Common;

namespace VeldaRel.Bridger.Whiteboard
{
/// <summary>
/// Owns a native manager that is created and released through DradarelKernel.dll, not through the DradarelRef
/// reference count.
/// </summary>
public class DradarelGraphicsDirectoryManager : DradarelRef, IDisposable
{
    #region dllimport
    [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int DradarelCreateGraphicsDirectoryManager(ref IntPtr ptr);

    [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int DradarelReleaseGraphicsDirectoryManager(ref IntPtr ptr);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int GraphicsDirectoryManagerInit(IntPtr ptr, IntPtr path, int maxCount);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int GraphicsDirectoryManagerItemCount(IntPtr ptr);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr GraphicsDirectoryManagerItem(IntPtr ptr, int index);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr GraphicsDirectoryManagerFind(IntPtr ptr, IntPtr guid);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr GraphicsDirectoryManagerCreateItem(IntPtr ptr, IntPtr guid);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr GraphicsDirectoryManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName, [MarshalAs(UnmanagedType.I1)]bool newGuid);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int GraphicsDirectoryManagerAppend(IntPtr ptr, IntPtr dir);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int GraphicsDirectoryManagerRemove(IntPtr ptr, IntPtr dir);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int GraphicsDirectoryManagerRemoveAll(IntPtr ptr);

    [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int GraphicsDirectoryManagerClean(IntPtr ptr);

    #endregion

    private static DradarelGraphicsDirectoryManager _manager;

    /// <summary>
    /// Set at the end of the first Dispose, so later calls return at once.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// The shape library under the graphics folder of the user's data, created on first use.
    /// </summary>
    public static DradarelGraphicsDirectoryManager Instance()
    {
        // Built on the first call from the configured path and maximum, then reused by every later
        // call.
        return _manager ?? (_manager = new DradarelGraphicsDirectoryManager(SitePathConst.GraphicsDirectoryManagerPath, SiteConst.GraphicsDirectoryMaxCount));
    }

    public DradarelGraphicsDirectoryManager(string path, int maxCount)
    {
        // Must run first, since Init and Clean both use the BasePtr it fills. Their return codes,
        // like this one, are discarded here.
        DradarelCreateGraphicsDirectoryManager(ref BasePtr);
        Init(path, maxCount);
        Clean();
    }
    #region Dispose
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;

        if (disposing)
        {
            // Dispose managed
        }
        // Runs for both explicit disposal and finalization, because the native manager has to be
        // freed either way.
        Release();
        _disposed = true;
    }

    private void  Release()
    {
        if (BasePtr == IntPtr.Zero) return;
        DradarelReleaseGraphicsDirectoryManager(ref BasePtr);
        // Zeroing after release turns a second Release into a no-op through the check above.
        BasePtr = IntPtr.Zero;
    }

    ~DradarelGraphicsDirectoryManager()
    {
        Dispose(false);
    }
    #endregion

    #region 公共接口

    public int Init(string path, int maxCount)
    {
        // The path goes to native code as an ANSI string. GUIDs in Find and CreateItem use UTF-8
        // instead.
        var pathPtr = Marshal.StringToHGlobalAnsi(path);
        var ret = GraphicsDirectoryManagerInit(BasePtr, pathPtr, maxCount);
        return ret;
    }

    public int ItemCount()
    {
        var count = GraphicsDirectoryManagerItemCount(BasePtr);
        return count;
    }

    public DradarelGraphicsDirectory Item(int index)
    {
        var ptr = GraphicsDirectoryManagerItem(BasePtr, index);
        // Wraps with addRef true, so the wrapper holds its own reference and can be disposed
        // independently of the manager's copy.
        var ret = ptr == IntPtr.Zero ? null : new DradarelGraphicsDirectory(ptr, true);
        return ret;
    }

    public DradarelGraphicsDirectory Find(string guid)
    {
        // The GUID is converted to a UTF-8 pointer through String2Utf8PtrConverter.
        var guidConvert = new String2Utf8PtrConverter(guid);
        var ptr = GraphicsDirectoryManagerFind(BasePtr, guidConvert.Ptr());
        var ret = ptr == IntPtr.Zero ? null : new DradarelGraphicsDirectory(ptr, true);
        return ret;
    }

    public DradarelGraphicsDirectory CreateItem(string guid)
    {
        var guidConvert = new String2Utf8PtrConverter(guid);
        var ptr = GraphicsDirectoryManagerCreateItem(BasePtr, guidConvert.Ptr());
        // addRef is false here, so the wrapper takes over the reference the native create returns.
        // Find and Item add one instead.
        var ret = ptr == IntPtr.Zero ? null : new DradarelGraphicsDirectory(ptr);
        return ret;
    }

    public DradarelGraphicsDirectory CreateItemFromZip(string fileName, bool newGuid)
    {
        // The zip file name is marshaled as ANSI, like the Init path.
        var fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
        var ptr = GraphicsDirectoryManagerCreateItemFromZip(BasePtr, fileNamePtr, newGuid);
        var ret = ptr == IntPtr.Zero ? null : new DradarelGraphicsDirectory(ptr);
        return ret;
    }

    /// <summary>
    /// Append and Remove pass only the native pointer of the directory. A null item throws before any
    /// native call.
    /// </summary>
    public int Append(DradarelGraphicsDirectory item)
    {
        var ret = GraphicsDirectoryManagerAppend(BasePtr, item.Ptr());
        return ret;
    }

    public int Remove(DradarelGraphicsDirectory item)
    {
        var ret = GraphicsDirectoryManagerRemove(BasePtr, item.Ptr());
        return ret;
    }

    public int RemoveAll()
    {
        var ret = GraphicsDirectoryManagerRemoveAll(BasePtr);
        return ret;
    }

    public int Clean()
    {
        var ret = GraphicsDirectoryManagerClean(BasePtr);
        return ret;
    }

    /// <summary>
    /// One list item per shape of the library, drawn in color, solid or hollow. Null when the
    /// library holds no shape.
    /// </summary>
    public WhiteboardShapeListViewModel GetShapeListViewModel(DradarelRgb24 color, bool fill)
    {
        var count = ItemCount();
        // Any count of zero or below returns null, not an empty view model.
        if (count <= 0) return null;
        var vm = new WhiteboardShapeListViewModel();
        for (var i = 0; i < count; i++)
        {
            var graphics = Item(i);
            // Indexes whose native item is zero are skipped. For example, with a count of 3 and
            // Item(1) null, the model holds 2 shapes.
            if (graphics == null) continue;
            // Fill, color and directory are set in the initializer, before UpdateThumbnail runs on
            // the shape.
            var shape = new WhiteboardShape { Fill = fill, Color = color, Graphics = graphics };
            shape.UpdateThumbnail();
            vm.Items.Add(shape);
        }
        return vm;
    }
    #endregion
}
}

using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Native list of the GIF and video shapes of the current whiteboard page. BasePtr holds one
    /// native reference, dropped on Dispose or by the finalizer.
    /// </summary>
    public class DradarelAvControlList : DradarelRef, IDisposable
    {
        private bool _disposed;

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int AvControlListCount(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AvControlListItem(IntPtr ptr, int index);

        public DradarelAvControlList(IntPtr ptr, bool addRef)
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

        ~DradarelAvControlList()
        {
            Dispose(false);
        }

        public int Count()
        {
            return AvControlListCount(BasePtr);
        }

        /// <summary>
        /// Each call returns a new wrapper holding its own reference, or null for a bad index.
        /// </summary>
        public DradarelAvShape Item(int index)
        {
            IntPtr ptr = AvControlListItem(BasePtr, index);
            return ptr == IntPtr.Zero ? null : new DradarelAvShape(ptr, true);
        }
    }
}

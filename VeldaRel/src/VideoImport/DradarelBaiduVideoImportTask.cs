/*
 * Wraps a reference-counted native video import task from fc_baidu_video.dll and exposes its file
 * name setter, its course and two byte counters. The wrapper holds one reference on BasePtr, which
 * Dispose or the finalizer gives back through DradarelRef.Release.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using VeldaRel.Bridger;

namespace VeldaRel.VideoImport
{
    public class DradarelBaiduVideoImportTask : DradarelRef, IDisposable
    {
        #region DllImport

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        protected static extern void SetFileName(IntPtr task, IntPtr fileName);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        protected static extern IntPtr Course(IntPtr task);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        protected static extern int UploadBytes(IntPtr task);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        protected static extern int StorageBytes(IntPtr task);

        #endregion

        /// <summary>
        /// With addRef false the wrapper adopts a reference the caller already owns. With true it
        /// takes its own reference, and the caller keeps and releases theirs.
        /// </summary>
        public DradarelBaiduVideoImportTask(IntPtr taskPtr, bool addRef = false)
        {
            BasePtr = taskPtr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs from Dispose with true and from the finalizer with false. _disposed and the zeroed
        /// BasePtr make repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
            }
            Release();
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            DradarelRef.Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelBaiduVideoImportTask()
        {
            Dispose(false);
        }

        public void SetFileName(string fileName)
        {
            // The converter is disposed as soon as the native call returns, so the pointer is
            // handed over only for that call.
            using (var name = new String2AnsiPtrConverter(fileName))
            {
                SetFileName(BasePtr, name.Ptr());
            }
        }

        public DradarelCourse Course()
        {
            var handle = Course(BasePtr);
            // The course wrapper takes its own reference, so the caller disposes it apart from
            // this task. A zero handle yields null.
            var re = handle == IntPtr.Zero ? null : new DradarelCourse(handle, true);
            return re;
        }

        public int UploadBytes()
        {
            var re = UploadBytes(BasePtr);
            return re;
        }

        public int StorageBytes()
        {
            var re = StorageBytes(BasePtr);
            return re;
        }
    }
}

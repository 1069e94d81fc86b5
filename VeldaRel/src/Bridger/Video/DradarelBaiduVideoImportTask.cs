using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Bridger.Video
{
    /// <summary>
    /// Wrapper over one native import task. It holds exactly one native reference, which Dispose or
    /// the finalizer gives back.
    /// </summary>
    public class DradarelBaiduVideoImportTask : DradarelRef, IDisposable
    {
        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void SetFileName(IntPtr task, IntPtr fileName);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr Course(IntPtr task);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int UploadBytes(IntPtr task);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int StorageBytes(IntPtr task);

        private bool _disposed = false;

        /// <summary>
        /// With addRef true, the wrapper takes its own reference to a borrowed pointer; the
        /// callbacks in DradarelBaiduVideo use that. With addRef false, as from CreateImportTask, the
        /// wrapper takes over the returned reference.
        /// </summary>
        public DradarelBaiduVideoImportTask(IntPtr taskPtr, bool addRef = false)
        {
            BasePtr = taskPtr;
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

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
            }
            Release();
            _disposed = true;
        }

        // 释放当前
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

        /// <summary>
        /// Unlike the setters on DradarelBaiduVideo, this has no null check. The ANSI copy is freed once
        /// the call returns.
        /// </summary>
        public void SetFileName(string fileName)
        {
            using (var filePtr = new String2AnsiPtrConverter(fileName))
            {
                SetFileName(BasePtr, filePtr.Ptr());
            }
        }

        /// <summary>
        /// The course is wrapped with its own reference, and null is returned when the task has
        /// none.
        /// </summary>
        public DradarelCourse Course()
        {
            IntPtr ptr = Course(BasePtr);
            DradarelCourse course = ptr == IntPtr.Zero ? null : new DradarelCourse(ptr, true);
            return course;
        }

        /// <summary>
        /// Both byte counts come back as 32-bit ints.
        /// </summary>
        public int UploadBytes()
        {
            int ret = UploadBytes(BasePtr);
            return ret;
        }

        public int StorageBytes()
        {
            int ret = StorageBytes(BasePtr);
            return ret;
        }
    }
}

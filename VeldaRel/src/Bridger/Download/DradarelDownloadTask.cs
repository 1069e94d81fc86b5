/*
 * Base wrapper for a native download task handle: it keeps the pointer in BasePtr, optionally adds
 * a reference to it, and releases that reference through Dispose or the finalizer. It also exposes
 * the two native calls used with any task here, reading the task type and setting the current
 * file's progress.
 */
using System;
using VeldaRel.Bridger.Common;
using System.Runtime.InteropServices;
using VeldaRel.Business.Model;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.ViewModel.Account;
using DradarelCourseExtInfoManager = VeldaRel.Bridger.ExtInfo.DradarelCourseExtInfoManager;

namespace VeldaRel.Bridger.Download
{
    public class DradarelDownloadTask : DradarelRef,IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool) so Release runs at most once, whether it is reached through
        /// Dispose, the finalizer, or both.
        /// </summary>
        private bool _disposed = false;
        public DradarelDownloadTask(IntPtr taskPtr, bool addRef = false)
        {
            BasePtr = taskPtr;
            // A zero pointer is stored but never gets AddRef; Release also skips it.
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void SetCurrentDownloadFileProgress(IntPtr downloader, float progress);

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern DradarelDownloadTaskType TaskType(IntPtr downloader);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Release managed
                }

                // Release unmanaged
                Release();
                // Set decontructed to true
                _disposed = true;
            }
        }
        private void Release()
        {
            if (BasePtr != IntPtr.Zero)
            {
                Release(BasePtr);
                // Zeroing BasePtr makes any later Release call do nothing.
                BasePtr = System.IntPtr.Zero;
            }
        }


        ~DradarelDownloadTask()
        {
            Dispose(false);
        }
        public DradarelDownloadTaskType TaskType()
        {
            var taskType = TaskType(BasePtr);
            return taskType;
        }

        public void SetProgress(float progress)
        {
            SetCurrentDownloadFileProgress(BasePtr, progress);
        }
    }
}

/*
 * Exports a native course to an MP4 file through fc_course_question.dll and relays the export's
 * progress and completion to managed event subscribers. A shared instance is obtained through
 * Instance and torn down with FinalRelease, and the constructor creates the native exporter with
 * two callbacks registered. ExportToMp4 starts a job and fills a task id by reference. The
 * callbacks carry that id, so handlers can match progress and completion to the job, and Cancel
 * takes the same id. Callbacks arriving off the WPF dispatcher thread are moved onto it before the
 * public events fire.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Bridger.Common;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Course
{
    public class DradarelCourseExportor : DradarelRef, IDisposable
    {
        #region Field
        /// <summary>
        /// Holds the lazily created shared exporter. FinalRelease resets it to null, so the next
        /// Instance call builds a new native exporter.
        /// </summary>
        private static DradarelCourseExportor _exportor = null;
        private bool _disposed;

        /// <summary>
        /// Kept as a field so the callback delegates handed to native code stay reachable for as
        /// long as this object lives, not just during CreateCourseExportor.
        /// </summary>
        private DradarelCourseExportorEvent _event;
        #endregion
        #region DLL

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExportorExportToMp4(
           IntPtr ptr, IntPtr coursePtr, DradarelCourseExportMp4Profile profile, IntPtr fileNamePtr, ref int taskId);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExportorCancel(IntPtr ptr, int taskId);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CreateCourseExportor(ref IntPtr ptr, DradarelCourseExportorEvent sender);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ReleaseCourseExportor(ref IntPtr ptr);
        #endregion

        public static DradarelCourseExportor Instance()
        {
            if (_exportor == null)
            {
                _exportor = new DradarelCourseExportor();
            }
            return _exportor;
        }

        public static void FinalRelease()
        {
            if (_exportor != null)
            {
                _exportor.Dispose();
                _exportor = null;
            }
        }
        public DradarelCourseExportor()
        {
            Create();
        }


        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // free managed resources
                }
                // free native resources if there are any
                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            ReleaseCourseExportor(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }
        ~DradarelCourseExportor()
        {
            Dispose(false);
        }

        private void Create()
        {
            try
            {
                _event = new DradarelCourseExportorEvent
                {
                    CourseExportorProgessChanged = OnCourseExportorProgessChangedCallback,
                    CourseExportorExportCompleted=OnCourseExportorExportCompletedCallback
                };
                // The returned status is discarded. Any exception, such as DllNotFoundException
                // when the library cannot be loaded, is only logged, so construction always
                // completes.
                CreateCourseExportor(ref BasePtr, _event);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }


        public event CourseExportorProgessChangedEventHandle CourseExportorProgessChanged;

        protected virtual void OnCourseExportorProgessChanged(int taskid, float progress)
        {
            if (CourseExportorProgessChanged != null) CourseExportorProgessChanged(taskid, progress);
        }

        private void OnCourseExportorProgessChangedCallback(int taskid, float progress)
        {
            // CheckAccess is true on the UI thread, where handlers run synchronously. Otherwise
            // BeginInvoke queues them and the native callback returns without waiting for them.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnCourseExportorProgessChanged(taskid, progress);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new CourseExportorProgessChangedEventHandle(OnCourseExportorProgessChanged), taskid, progress);
            }
        }


        public event CourseExportorExportCompletedEventHandle CourseExportorExportCompleted;
        public delegate void CourseExportorExportCompletedEventHandle(int taskid, bool suc, string errordescription);
        protected virtual void OnCourseExportorExportCompleted(int taskid, bool suc, string errordescription)
        {
            if (CourseExportorExportCompleted != null) CourseExportorExportCompleted(taskid, suc, errordescription);
        }
        private void OnCourseExportorExportCompletedCallback(int taskid, bool suc, IntPtr errordescription)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                var strDesc = Marshal.PtrToStringAnsi(errordescription);
                OnCourseExportorExportCompleted(taskid, suc, strDesc);
            }
            else
            {
                // In both branches the native message is copied into a managed string during the
                // callback itself, because the argument here is evaluated before BeginInvoke
                // queues the call. A zero pointer becomes null.
                Application.Current.Dispatcher.BeginInvoke(new CourseExportorExportCompletedEventHandle(OnCourseExportorExportCompleted), taskid, suc, Marshal.PtrToStringAnsi(errordescription));
            }
        }


        /// <summary>
        /// fileName is converted to an ANSI copy in unmanaged memory for the call, and course must
        /// be non-null. The return value is the native status, and taskId is filled by reference
        /// for use with Cancel and the two events.
        /// </summary>
        public int ExportToMp4(DradarelCourse course,string fileName, ref int taskId,DradarelCourseExportMp4Profile profile = DradarelCourseExportMp4Profile.Mp4Profile854X480800Kbps)
        {
            var fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            var ret = CourseExportorExportToMp4(BasePtr, course.Ptr(),profile,fileNamePtr, ref taskId);
            return ret;
        }

        public int Cancel(int taskId)
        {
            var ret = CourseExportorCancel(this.BasePtr, taskId);
            return ret;
        }
    }
}

/*
 * Bridges a native course exporter that renders a course to an MP4 file and reports progress and
 * completion through callbacks. Create builds a DradarelCourseExportorEvent whose delegates point
 * at private callback methods and hands it to the native constructor. Each callback moves to the
 * WPF application dispatcher thread, when not already on it, before raising the matching public
 * event. ExportToMp4 fills in a task id, which the events and Cancel use to identify the export.
 * Instance lazily creates one shared exporter, though the public constructor still allows others.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Log;
using System.Windows;

namespace VeldaRel.Bridger
{
    public class DradarelCourseExportor : DradarelRef, IDisposable
    {
        /// <summary>
        /// Created on the first Instance call and returned by every later one.
        /// </summary>
        private static DradarelCourseExportor _exportor;
        /// <summary>
        /// Held in a field so the event object and its delegates stay reachable by the garbage
        /// collector for as long as this exporter lives, after they are handed to
        /// CreateCourseExportor.
        /// </summary>
        private DradarelCourseExportorEvent _event;

        #region interface
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int CourseExportorExportToMp4(IntPtr ptr, IntPtr coursePtr, DradarelCourseExportMP4Profile profile, IntPtr fileNamePtr, ref int taskId);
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

        public DradarelCourseExportor()
        {
            Create();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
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

        private void Release()
        {
            if (BasePtr != System.IntPtr.Zero)
            {
                // Releases through the exporter's own native call, which takes the pointer by ref,
                // then zeroes BasePtr so a second Release does nothing.
                ReleaseCourseExportor(ref BasePtr);
                BasePtr = System.IntPtr.Zero;
            }
        }

        ~DradarelCourseExportor()
        {
            Dispose(false);
        }

        private void Create()
        {
            try
            {
                _event = new DradarelCourseExportorEvent();

                _event.CourseExportorProgessChanged = new CourseExportorProgessChangedEventHandle(OnCourseExportorProgessChangedCallback);
                // The fully qualified name picks the namespace-level delegate type, whose callback
                // takes the error text as an IntPtr; the nested delegate of the same name below
                // takes a string and is the one the public event uses.
                _event.CourseExportorExportCompleted = new VeldaRel.Bridger.CourseExportorExportCompletedEventHandle(OnCourseExportorExportCompletedCallback);
                CreateCourseExportor(ref BasePtr, _event);
            }
            catch (Exception e)
            {
                // Failures during creation are logged and swallowed, so a constructed exporter can
                // be left with a zero BasePtr.
                LogHelper.WriteException(e);
            }
        }

        #region event CourseExportorProgessChanged
        public event CourseExportorProgessChangedEventHandle CourseExportorProgessChanged;
        protected virtual void OnCourseExportorProgessChanged(int taskid, float progress)
        {
            if (CourseExportorProgessChanged != null)
            {
                CourseExportorProgessChanged(taskid, progress);
            }
        }
        private void OnCourseExportorProgessChangedCallback(int taskid, float progress)
        {
            // Raises the event directly when already on the dispatcher thread; otherwise
            // BeginInvoke queues it there and returns without waiting.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnCourseExportorProgessChanged(taskid, progress);
            }
            else
            {
                App.Current.Dispatcher.BeginInvoke(new CourseExportorProgessChangedEventHandle(OnCourseExportorProgessChanged), new object[] { taskid, progress });
            }
        }
        #endregion

        #region event CourseExportorExportCompleted
        public delegate void CourseExportorExportCompletedEventHandle(int taskid, bool suc, string errordescription);
        public event CourseExportorExportCompletedEventHandle CourseExportorExportCompleted;
        protected virtual void OnCourseExportorExportCompleted(int taskid, bool suc, string errordescription)
        {
            if (CourseExportorExportCompleted != null)
            {
                CourseExportorExportCompleted(taskid, suc, errordescription);
            }
        }
        private void OnCourseExportorExportCompletedCallback(int taskid, bool suc, IntPtr errordescription)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                string err = Marshal.PtrToStringAnsi(errordescription);
                OnCourseExportorExportCompleted(taskid, suc, err);
            }
            else
            {
                // The error text is copied out of the pointer on the calling thread, before
                // queuing, so the queued call carries a managed string rather than the pointer.
                Application.Current.Dispatcher.BeginInvoke(new CourseExportorExportCompletedEventHandle(OnCourseExportorExportCompleted), new object[] { taskid, suc, Marshal.PtrToStringAnsi(errordescription) });
            }
        }
        #endregion
        public int ExportToMp4(DradarelCourse course, string fileName, ref int taskId, DradarelCourseExportMP4Profile profile = DradarelCourseExportMP4Profile.MP4Profile854x480_800kbps)
        {
            // The file name reaches the native side as an ANSI string in unmanaged memory
            // allocated by StringToHGlobalAnsi; taskId is filled in by the native call through
            // ref.
            IntPtr fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            int ret = CourseExportorExportToMp4(BasePtr, course.Ptr(), profile, fileNamePtr, ref taskId);
            return ret;
        }
        public int Cancel(int taskId)
        {
            int ret = CourseExportorCancel(BasePtr, taskId);
            return ret;
        }
    }
}

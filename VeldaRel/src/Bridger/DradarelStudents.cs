/*
 * Wraps a native list of students, using the same handle, construction and release scheme as the
 * single-student wrapper. Count, indexing and lookup by id are forwarded to
 * fc_course_question.dll. Each element comes back as a new DradarelStudent wrapper that takes its
 * own reference, so it must be disposed independently of the list. Appending hands the native list
 * the handle of an existing student wrapper.
 */
using VeldaRel.Common;
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Wraps a native, reference-counted list of students. Its lifetime rules match DradarelStudent.
    /// </summary>
    public class DradarelStudents : DradarelRef, IDisposable
    {
        #region Extern Method
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int DradarelCreateStudents(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int StudentsCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr StudentsStudent(IntPtr ptr, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int StudentsAppendStudent(IntPtr ptr, IntPtr stu);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr StudentsFind(IntPtr ptr, int id);
        #endregion

        public DradarelStudents()
        {
            // The native factory fills BasePtr through the ref argument.
            DradarelCreateStudents(ref BasePtr);
        }

        /// <summary>
        /// Same adoption rules as DradarelStudent: addRef true takes a new reference, and a zero pointer
        /// is never released.
        /// </summary>
        public DradarelStudents(IntPtr ptr, bool addRef)
        {
            BasePtr = ptr;
            if (addRef && ptr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        private void Dispose(bool disposing)
        {
            // The flag, together with the zero check in Release, keeps the list's reference from
            // being released twice.
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                }

                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            // Returning early on zero means an adopted null handle, or a second call, releases
            // nothing.
            if (BasePtr == IntPtr.Zero) return;

            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelStudents()
        {
            Dispose(false);
        }
        #endregion

        public int Count()
        {
            int ret = StudentsCount(BasePtr);
            return ret;
        }

        /// <summary>
        /// A zero pointer from native code yields null. Otherwise the wrapper is built with addRef
        /// true, so disposing it drops only its own reference and leaves the list's reference
        /// intact.
        /// </summary>
        public DradarelStudent Student(int index)
        {
            IntPtr ret = StudentsStudent(BasePtr, index);
            DradarelStudent stu = ret == IntPtr.Zero ? null : new DradarelStudent(ret, true);
            return stu;
        }

        public int AppendStudent(DradarelStudent stu)
        {
            // This passes the student's native handle, so a null stu throws before the native call
            // is made. The native int result is returned unchanged.
            int ret = StudentsAppendStudent(BasePtr, stu.Ptr());
            return ret;
        }

        public DradarelStudent Find(int id)
        {
            // Same rule as Student: zero gives null, otherwise a new wrapper with its own
            // reference, looked up by id instead of by index.
            IntPtr ret = StudentsFind(BasePtr, id);
            DradarelStudent stu = ret == IntPtr.Zero ? null : new DradarelStudent(ret, true);
            return stu;
        }
    }
}

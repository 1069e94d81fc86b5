/*
 * Wraps a native teacher object with the same reference-counted handle scheme as the student
 * wrappers. It is either created by the DradarelKernel.dll factory or adopted from an existing
 * pointer. The id and name accessors forward to fc_course_question.dll. Dispose or the finalizer
 * releases the handle once and then zeroes it.
 */
using VeldaRel.Common;
using VeldaRel.Log;
using System;
using VeldaRel.Bridger.Common;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelTeacher : DradarelRef, IDisposable
    {
        #region Extern Method
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int DradarelCreateTeacher(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static void TeacherSetId(IntPtr ptr, int id);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int TeacherId(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static void TeacherSetName(IntPtr ptr, IntPtr name);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr TeacherName(IntPtr ptr);
        #endregion

        public DradarelTeacher()
        {
            // The factory writes the new handle into BasePtr through the ref argument.
            DradarelCreateTeacher(ref BasePtr);
        }

        /// <summary>
        /// The parameter named coursePtr is the teacher handle. addRef true takes a new reference,
        /// and false adopts the caller's reference. A zero pointer skips AddRef.
        /// </summary>
        public DradarelTeacher(IntPtr coursePtr, bool addRef)
        {
            BasePtr = coursePtr;
            if (addRef && coursePtr != IntPtr.Zero)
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
            // The flag, together with the zero check in Release, keeps the reference from being
            // released twice, even if Dispose is called again.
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
            // Returning early on zero makes Release a no-op for an adopted null handle.
            if (BasePtr == IntPtr.Zero) return;

            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelTeacher()
        {
            Dispose(false);
        }
        #endregion

        public void SetId(int id)
        {
            TeacherSetId(BasePtr, id);
        }

        public int Id()
        {
            int ret = TeacherId(BasePtr);
            return ret;
        }

        public void SetName(string name)
        {
            // The name is converted to UTF-8, and the buffer's pointer is passed to the native
            // setter.
            String2Utf8PtrConverter converter = new String2Utf8PtrConverter(name);

            TeacherSetName(BasePtr, converter.Ptr());
        }

        public string Name()
        {
            // The native getter returns a UTF-8 pointer, which is decoded into a .NET string.
            IntPtr ret = TeacherName(BasePtr);

            string retString = DradarelStringConverter.Utf8IntPtrToUnicodeString(ret);
            return retString;
        }
    }
}

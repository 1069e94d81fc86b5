/*
 * Wraps a native student object behind a reference-counted handle held in the inherited BasePtr.
 * An instance comes either from the native factory in DradarelKernel.dll or from adopting an
 * existing pointer. Property reads and writes go straight to fc_course_question.dll against that
 * handle. Dispose or the finalizer drops the reference once, after which BasePtr is zero.
 */
using VeldaRel.Common;
using VeldaRel.Log;
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelStudent : DradarelRef, IDisposable
    {
        #region Extern Method
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int DradarelCreateStudent(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static void StudentSetId(IntPtr ptr, int id);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int StudentId(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static void StudentSetName(IntPtr ptr, IntPtr name);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr StudentName(IntPtr ptr);

        /// <summary>
        /// The native bool is one byte wide, so the return is marshalled as I1.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected extern static bool StudentOnline(IntPtr ptr);
        #endregion

        public DradarelStudent()
        {
            // The native factory writes the new handle into BasePtr through the ref argument.
            DradarelCreateStudent(ref BasePtr);
        }

        /// <summary>
        /// With addRef false, the wrapper adopts a reference the caller already owns and releases
        /// it on Dispose. With true, it takes a reference of its own. A zero pointer skips AddRef,
        /// and Release later skips it too.
        /// </summary>
        public DradarelStudent(IntPtr ptr, bool addRef)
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
            // The flag makes a repeated Dispose call do nothing.
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                }

                // This runs on both the explicit and the finalizer path, because the native
                // reference is unmanaged and the garbage collector does not free it.
                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            // Returning early on zero covers an adopted null handle.
            if (BasePtr == IntPtr.Zero) return;

            Release(BasePtr);
            // Zeroing BasePtr after releasing keeps a later call from dropping the same reference
            // twice.
            BasePtr = IntPtr.Zero;
        }

        ~DradarelStudent()
        {
            Dispose(false);
        }
        #endregion

        public void SetId(int id)
        {
            StudentSetId(BasePtr, id);
        }

        public int Id()
        {
            int ret = StudentId(BasePtr);
            return ret;
        }

        public void SetName(string name)
        {
            // The string is converted to a UTF-8 buffer, and only that buffer's pointer crosses to
            // native code.
            String2Utf8PtrConverter converter = new String2Utf8PtrConverter(name);

            StudentSetName(BasePtr, converter.Ptr());
        }

        public string Name()
        {
            // The native side returns a UTF-8 string pointer, which is decoded here into a .NET
            // string.
            IntPtr ret = StudentName(BasePtr);

            string retString = DradarelStringConverter.Utf8IntPtrToUnicodeString(ret);
            return retString;
        }

        public bool Online()
        {
            bool ret = StudentOnline(BasePtr);
            return ret;
        }
    }
}

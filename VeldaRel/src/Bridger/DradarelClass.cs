/*
 * Wraps a reference-counted native class object, holding its pointer in the inherited BasePtr and
 * exposing its id, name and student list through native calls. The parameterless constructor asks
 * the native side to create a new object, while the other adopts an existing pointer and can add a
 * reference to it. Dispose or the finalizer then releases that reference once. GetStudentName
 * builds on Students to look up one student by id.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelClass : DradarelRef, IDisposable
    {
        #region interface
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelCreateClass(ref IntPtr ptr);
        #endregion

        #region warp
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ClassSetId(IntPtr ptr, int id);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ClassId(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ClassSetName(IntPtr ptr, IntPtr name);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ClassName(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void ClassSetStudents(IntPtr ptr, IntPtr stus);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr ClassStudents(IntPtr ptr);
        #endregion
        #region construction
        public DradarelClass()
        {
            // The native call writes the new object's pointer into BasePtr through the ref
            // argument.
            DradarelCreateClass(ref BasePtr);
        }
        public DradarelClass(IntPtr ptr, bool addRef)
        {
            BasePtr = ptr;
            // A zero pointer is stored as it is and gets no added reference, so Release later does
            // nothing for it.
            if (addRef && ptr != System.IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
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
            // Set even when already disposed; the check above means Release runs at most once,
            // whether Dispose or the finalizer comes first.
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr != System.IntPtr.Zero)
            {
                Release(BasePtr);
                // Zeroing the pointer turns any later Release call into a no-op.
                BasePtr = System.IntPtr.Zero;
            }
        }

        ~DradarelClass()
        {
            Dispose(false);
        }
        #endregion
        public void SetId(int id)
        {
            ClassSetId(BasePtr, id);
        }
        public int Id()
        {
            int ret = ClassId(BasePtr);
            return ret;
        }

        public void SetName(string name)
        {
            // The name is converted through String2Utf8PtrConverter, and the pointer it yields is
            // handed to the native setter.
            String2Utf8PtrConverter namePtr = new String2Utf8PtrConverter(name);
            ClassSetName(BasePtr, namePtr.Ptr());
        }

        public string Name()
        {
            IntPtr namePtr = ClassName(BasePtr);
            string name = DradarelStringConverter.Utf8IntPtrToUnicodeString(namePtr);
            return name;
        }

        public void SetStudents(DradarelStudents stus)
        {
            ClassSetStudents(BasePtr, stus.Ptr());
        }

        public DradarelStudents Students()
        {
            IntPtr stusPtr = ClassStudents(BasePtr);
            // Wrapped with addRef true so the returned DradarelStudents holds its own reference. A zero
            // pointer gives null instead of an empty wrapper.
            DradarelStudents ret = stusPtr == System.IntPtr.Zero ? null : new DradarelStudents(stusPtr, true);
            return ret;
        }

        /// <summary>
        /// Returns an empty string, not null, both when the class has no student list and when no
        /// student has the given id; otherwise it returns the found student's Name().
        /// </summary>
        public string GetStudentName(int studentId)
        {
            DradarelStudents stus = Students();
            if (stus == null)
            {
                return string.Empty;
            }
            else
            {
                DradarelStudent stu = stus.Find(studentId);
                if (stu == null)
                {
                    return string.Empty;
                }
                return stu.Name();
            }
        }
    }
}

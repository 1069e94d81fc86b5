/*
 * Wraps a native general file manager that is created and released through DradarelKernel.dll and
 * driven through fc_course_question.dll. The constructor creates the native object into BasePtr
 * and then runs Init and Clean on it, so both calls see the new pointer. Lookups and creations
 * return DradarelGeneralFile wrappers, or null when the native call returns a zero pointer. Find
 * builds its wrapper with addRef true, and the two create methods with false. The other methods
 * return the native int results unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Owns one native general file manager. Its lifetime handling matches DradarelCourseExtInfoManager.
    /// </summary>
    public class DradarelGeneralFileManager : DradarelRef, IDisposable
    {
        private bool _disposed = false;

        public DradarelGeneralFileManager(string path,int maxCount)
        {
            // The ref argument lets the native create call write the new pointer into BasePtr.
            // Init and Clean on the next lines depend on that pointer.
            DradarelCreateGeneralFileManager(ref BasePtr);
            Init(path, maxCount);
            Clean();
        }
     

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            else
            {
                if (disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
        /// <summary>
        /// Releases through DradarelKernel.dll, the library that created the object, then zeroes
        /// BasePtr so a second call returns early.
        /// </summary>
        private void Release()
        {
            if (BasePtr == System.IntPtr.Zero)
                return;
            DradarelReleaseGeneralFileManager(ref BasePtr);
            BasePtr = System.IntPtr.Zero;
        }
        ~DradarelGeneralFileManager()
        {
            Dispose(false);
        }

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelCreateGeneralFileManager(ref IntPtr ptr);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelReleaseGeneralFileManager(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GeneralFileManagerInit(IntPtr ptr, IntPtr path, int maxCount);

        public int Init(string path, int maxCount)
        {
            // path is marshaled as ANSI, while Find sends its string as UTF-8.
            IntPtr pathPtr = Marshal.StringToHGlobalAnsi(path);
            int erroCode = GeneralFileManagerInit(BasePtr, pathPtr, maxCount);
            return erroCode;
        }
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GeneralFileManagerFind(IntPtr ptr, IntPtr md5);
        /// <summary>
        /// The parameter is named guid while the extern's is md5; either way the text is sent as
        /// UTF-8. A zero result yields null. The wrapper gets addRef true, unlike CreateFile and
        /// CreateItemFromZip.
        /// </summary>
        public DradarelGeneralFile Find(string guid)
        {
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(guid);
            IntPtr itemPtr = GeneralFileManagerFind(BasePtr, guidPtr.Ptr());
            DradarelGeneralFile info = (itemPtr == IntPtr.Zero ? null : new DradarelGeneralFile(itemPtr, true));
            return info;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GeneralFileManagerCreateGeneralFile(IntPtr ptr, IntPtr fileName);
        public DradarelGeneralFile CreateFile(string fileName)
        {
            // fileName is marshaled as ANSI. The resulting wrapper is built with addRef false.
            IntPtr filePtr = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr itemPtr = GeneralFileManagerCreateGeneralFile(BasePtr, filePtr);
            DradarelGeneralFile info = (itemPtr == IntPtr.Zero ? null : new DradarelGeneralFile(itemPtr, false));
            return info;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GeneralFileManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName,
           [MarshalAs(UnmanagedType.I1)]bool newGuid);
        /// <summary>
        /// newGuid crosses as a one-byte bool because of UnmanagedType.I1 on the extern, and the
        /// file name goes as ANSI.
        /// </summary>
        public DradarelGeneralFile CreateItemFromZip(string fileName, bool newGuid)
        {
            IntPtr filePtr = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr itemPtr = GeneralFileManagerCreateItemFromZip(BasePtr, filePtr, newGuid);
            DradarelGeneralFile info = (itemPtr == IntPtr.Zero ? null : new DradarelGeneralFile(itemPtr, false));
            return info;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GeneralFileManagerAppend(IntPtr ptr, IntPtr item);
        /// <summary>
        /// A null item throws NullReferenceException on item.Ptr() before the native call; Remove
        /// behaves the same way.
        /// </summary>
        public int Append(DradarelGeneralFile item)
        {
            int errorCode = GeneralFileManagerAppend(BasePtr, item.Ptr());
            return errorCode;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GeneralFileManagerRemove(IntPtr ptr, IntPtr item);
        public int Remove(DradarelGeneralFile item)
        {
            int errorCode = GeneralFileManagerRemove(BasePtr, item.Ptr());
            return errorCode;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GeneralFileManagerRemoveAll(IntPtr ptr);
        public int RemoveAll()
        {
            int errorCode = GeneralFileManagerRemoveAll(BasePtr);
            return errorCode;
        }

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int GeneralFileManagerClean(IntPtr ptr);
        /// <summary>
        /// Also run once by the constructor, right after Init.
        /// </summary>
        public int Clean()
        {
            int errorCode = GeneralFileManagerClean(BasePtr);
            return errorCode;
        }
    }
}

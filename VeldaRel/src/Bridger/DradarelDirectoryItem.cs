/*
 * Base wrapper for a native directory item that keeps a reference-counted pointer in BasePtr and
 * releases it once through Dispose or the finalizer. Init binds the native object to a path and
 * guid and can create it. The other methods read its guid, path, zip file name and version, set
 * the version, or save it. Paths cross as ANSI strings, while the guid goes through the project's
 * string converters.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelDirectoryItem : DradarelRef, IDisposable
    {
        #region interface

        /// <summary>
        /// The bool is marshalled as a single byte (UnmanagedType.I1) instead of the default
        /// four-byte Win32 BOOL.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 InitDirectoryItem(IntPtr ptr, IntPtr path, IntPtr guid, [MarshalAs(UnmanagedType.I1)] bool create);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr DirectoryItemGuid(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr DirectoryItemPath(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 DirectoryItemSave(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr DirectoryItemZipFile(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 DirectoryItemVersion(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern void SetDirectoryItemVersion(IntPtr ptr, Int32 version);

        #endregion

        #region construction

        public DradarelDirectoryItem(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != System.IntPtr.Zero)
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
        /// <summary>
        /// Virtual so derived wrappers can extend cleanup; the _disposed flag makes repeated calls,
        /// such as from a derived finalizer followed by this class's, release only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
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
                Release(BasePtr);
                BasePtr = System.IntPtr.Zero;
            }
        }

        ~DradarelDirectoryItem()
        {
            Dispose(false);
        }
        #endregion
        public int Init(string path, string guid, bool create)
        {
            // The path is sent as ANSI in memory from StringToHGlobalAnsi, and the guid goes
            // through String2Utf8PtrConverter, so the two strings are converted by different
            // means.
            IntPtr pathPtr = Marshal.StringToHGlobalAnsi(path);
            String2Utf8PtrConverter guidPtr = new String2Utf8PtrConverter(guid);
            int ret = InitDirectoryItem(BasePtr, pathPtr, guidPtr.Ptr(), create);
            return ret;
        }
        public string Guid()
        {
            IntPtr guidPtr = DirectoryItemGuid(BasePtr);
            string guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(guidPtr);
            return guid;
        }
        public string Path()
        {
            IntPtr pathPtr = DirectoryItemPath(BasePtr);
            // Read back as ANSI, matching how Init sends the path; PtrToStringAnsi returns null
            // for a zero pointer.
            string path = Marshal.PtrToStringAnsi(pathPtr);
            return path;
        }
        public int Save()
        {
            int ret = DirectoryItemSave(BasePtr);
            return ret;
        }
        public string ZipFile()
        {
            IntPtr pathPtr = DirectoryItemZipFile(BasePtr);
            string path = Marshal.PtrToStringAnsi(pathPtr);
            return path;
        }
        public int Version()
        {
            int ret = DirectoryItemVersion(BasePtr);
            return ret;
        }
        public void SetVersion(int version)
        {
            SetDirectoryItemVersion(BasePtr, version);
        }
    }
}

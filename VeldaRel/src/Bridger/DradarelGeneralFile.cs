/*
 * Extends the directory-item wrapper for a general file and adds an Md5 accessor that reads the
 * native checksum string through DradarelStringConverter.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelGeneralFile : DradarelDirectoryItem
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr GeneralFileMd5(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern Int32 GeneralFileCopyTo(IntPtr ptr, IntPtr path, IntPtr fileName);
        public DradarelGeneralFile(IntPtr ptr, bool addRef = false)
            : base(ptr, addRef) { }
        ~DradarelGeneralFile()
        {
            // The base finalizer also calls Dispose(false) afterwards, and the base _disposed flag
            // keeps the release to one.
            Dispose(false);
        }
        public string Md5()
        {
            IntPtr guidPtr = GeneralFileMd5(BasePtr);
            string guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(guidPtr);
            return guid;
        }
    }
}

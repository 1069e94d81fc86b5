using System;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.ExtInfo
{
    /// <summary>
    /// A single general file in a course package. Its reference handling and disposal come from
    /// DradarelDirectoryItem.
    /// </summary>
    public class DradarelGeneralFile : DradarelDirectoryItem
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr GeneralFileMd5(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int GeneralFileCopyTo(IntPtr ptr, IntPtr path, IntPtr fileName);

        public DradarelGeneralFile(IntPtr ptr, bool addRef = false) : base(ptr, addRef)
        {

        }
        /// <summary>
        /// The base finalizer runs after this one and calls Dispose(false) again. The _disposed
        /// flag in the base turns that second call into a no-op.
        /// </summary>
        ~DradarelGeneralFile()
        {
            Dispose(false);
        }

        /// <summary>
        /// 获取md5
        /// </summary>
        /// <returns>如果失败返回null</returns>
        public string Md5()
        {
            // Decoded as UTF-8, unlike the ANSI paths returned by the base class.
            var ptr = GeneralFileMd5(BasePtr);
            var md5 = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return md5;
        }
    }
}

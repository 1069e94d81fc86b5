using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// 白板目录项对象包装类
    /// </summary>
    public class DradarelWhiteboardDirectory : DradarelDirectoryItem
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardDirectoryThumbnail(IntPtr ptr);

        /// <summary>
        /// addRef defaults to false, so by default the wrapper adopts the pointer handed in rather
        /// than taking its own reference.
        /// </summary>
        public DradarelWhiteboardDirectory(IntPtr ptr, bool addRef = false) : base(ptr, addRef)
        {
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        ~DradarelWhiteboardDirectory()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// 目录项的缩略图
        /// </summary>
        /// <returns></returns>
        public String Thumbnail()
        {
            var ptr = WhiteboardDirectoryThumbnail(BasePtr);
            // The thumbnail path comes back as ANSI text; a zero pointer gives null.
            var ret = Marshal.PtrToStringAnsi(ptr);
            return ret;
        }
    }
}

/*
 * Adds thumbnail lookup to the native directory item wrapper, reusing the base class for handle
 * ownership and disposal.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.ExtInfo;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// 白板目录
    /// </summary>
    public class DradarelWhiteboardDirectory : DradarelDirectoryItem
    {
        /// <summary>
        /// addRef defaults to false; DradarelWhiteboardDirManager passes true for items it already
        /// holds.
        /// </summary>
        public DradarelWhiteboardDirectory(IntPtr ptr, bool addRef = false) : base(ptr, addRef)
        {

        }

        ~DradarelWhiteboardDirectory()
        {
            // Calls the inherited Dispose(false).
            Dispose(false);
        }

        #region interface
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardDirectoryThumbnail(IntPtr ptr);
        #endregion

        /// <summary>
        /// 获取缩略图的文件名
        /// </summary>
        /// <returns></returns>
        public string Thumbnail()
        {
            var ptr = WhiteboardDirectoryThumbnail(BasePtr);
            // Marshal.PtrToStringAnsi yields null for a zero pointer, so a zero result returns
            // null rather than an empty string.
            var thumbnail = Marshal.PtrToStringAnsi(ptr);
            return thumbnail;
        }
    }
}

/*
 * Controls the pages of one native whiteboard template through BasePtr, inherited from
 * DradarelDirectoryItem. Init passes a directory-manager handle and a whiteboard handle to native
 * code, after which the page calls test for, create, switch to or delete the page of a given
 * DradarelWhiteboardPageType, and GetCurrentPageType reports which one is active.
 * ThumbnailFilename reads the thumbnail path and SaveAs writes the template to an archive. Every
 * method forwards straight to fc_course_question.dll and returns the native result unchanged.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.ExtInfo;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// Wraps a native template: pages keyed by DradarelWhiteboardPageType, a thumbnail file and export
    /// to an archive.
    /// </summary>
    public class DradarelWhiteboardTemplate : DradarelDirectoryItem
    {
        /// <summary>
        /// addRef defaults to false; DradarelWhiteboardTemplateManager passes true from Item and
        /// Find and false from CreateItem and CreateItemFromZip.
        /// </summary>
        public DradarelWhiteboardTemplate(IntPtr ptr, bool addRef = false) : base(ptr, addRef)
        {
        }

        ~DradarelWhiteboardTemplate()
        {
            // Calls the inherited Dispose(false).
            Dispose(false);
        }

        #region interface
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateInit(IntPtr ptr, IntPtr dirManager, IntPtr whiteboard);

        /// <summary>
        /// The native bool is one byte, so the return is marshalled as I1 rather than the default
        /// four-byte BOOL.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool WhiteboardTemplateHasPage(IntPtr ptr, DradarelWhiteboardPageType pageType);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateCreatePage(IntPtr ptr, DradarelWhiteboardPageType pageType);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateSwitchPage(IntPtr ptr, DradarelWhiteboardPageType pageType);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateDeletePage(IntPtr ptr, DradarelWhiteboardPageType pageType);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardTemplateThumbnailFilename(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern DradarelWhiteboardPageType WhiteboardTemplateGetCurrentPageType(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateSaveAs(IntPtr ptr, IntPtr fileName);
        #endregion

        /// <summary>
        /// Takes raw handles, so callers pass pointers from other wrappers; the call is made on
        /// BasePtr and its status returned.
        /// </summary>
        public int Init(IntPtr dirManager,IntPtr whiteboard)
        {
            var ret = WhiteboardTemplateInit(BasePtr, dirManager, whiteboard);
            return ret;
        }

        /// <summary>
        /// 是否存在该类型的画布
        /// </summary>
        /// <param name="pageType"></param>
        /// <returns></returns>
        public bool HasPage(DradarelWhiteboardPageType pageType)
        {
            // True only when native code reports a page of this type.
            var ret = WhiteboardTemplateHasPage(BasePtr, pageType);
            return ret;
        }

        /// <summary>
        /// 创建画布
        /// </summary>
        /// <param name="pageType"></param>
        /// <returns></returns>
        public int CreatePage(DradarelWhiteboardPageType pageType)
        {
            // HasPage can be called first to learn whether a page of this type already exists.
            var ret = WhiteboardTemplateCreatePage(BasePtr, pageType);
            return ret;
        }

        /// <summary>
        /// 切换当前画布为指定类型
        /// </summary>
        /// <param name="pageType">画布类型</param>
        /// <returns></returns>
        public int SwitchPage(DradarelWhiteboardPageType pageType)
        {
            var ret = WhiteboardTemplateSwitchPage(BasePtr, pageType);
            return ret;
        }

        /// <summary>
        /// 删除画布
        /// </summary>
        /// <param name="pageType">画布类型</param>
        /// <returns></returns>
        public int DeletePage(DradarelWhiteboardPageType pageType)
        {
            var ret = WhiteboardTemplateDeletePage(BasePtr, pageType);
            return ret;
        }

        /// <summary>
        /// 缩略图的文件名
        /// </summary>
        /// <returns></returns>
        public string ThumbnailFilename()
        {
            var ptr = WhiteboardTemplateThumbnailFilename(BasePtr);
            // A zero pointer gives null rather than an empty string.
            var fileName = Marshal.PtrToStringAnsi(ptr);
            return fileName;
        }

        /// <summary>
        /// 获取当前画布的类型
        /// </summary>
        /// <returns></returns>
        public DradarelWhiteboardPageType GetCurrentPageType()
        {
            // Returned as the native library reports it with no range check, so the value may fall
            // outside the enum's named members.
            var pageType = WhiteboardTemplateGetCurrentPageType(BasePtr);
            return pageType;
        }

        /// <summary>
        /// 将模版另存为压缩包
        /// </summary>
        /// <param name="fileName">压缩包名字</param>
        /// <returns></returns>
        public int SaveAs(string fileName)
        {
            // The archive name is marshalled as ANSI.
            var fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            var ret = WhiteboardTemplateSaveAs(BasePtr, fileNamePtr);
            return ret;
        }
    }
}

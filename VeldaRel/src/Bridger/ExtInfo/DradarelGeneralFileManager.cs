/*
 * Wraps a native general-file manager that DradarelKernel.dll creates and fc_course_question.dll
 * operates on. It follows the same pattern as DradarelCourseExtInfoManager: a lazily built shared
 * instance, a constructor that creates the native object and then runs Init and Clean, and a
 * disposal that releases it once. Find and the two create methods return a DradarelGeneralFile
 * wrapper or null. Append, Remove, RemoveAll and Clean return the native integer status. The
 * storage path and file names are marshaled as ANSI, while the Find key goes through
 * String2Utf8PtrConverter.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using VeldaRel.Common.Const;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.ExtInfo
{
    public class DradarelGeneralFileManager : DradarelRef, System.IDisposable 
    {
        /// <summary>
        /// Shared instance built by Instance() from SitePathConst.GeneralFileManagerPath and
        /// SiteConst.GeneralFileMaxCount; FinalRelease disposes it and sets it back to null.
        /// </summary>
        private static DradarelGeneralFileManager _manager;
        private bool _disposed;
        #region from dll
        // namespace DradarelKernel;
        [DllImport("DradarelKernel.dll")]
        protected static extern int DradarelCreateGeneralFileManager(ref IntPtr ptr);
        [DllImport("DradarelKernel.dll")]
        protected static extern int DradarelReleaseGeneralFileManager(ref IntPtr ptr);

        // namespace fc_course_question
        [DllImport( "fc_course_question.dll" )]
        protected static extern Int32 GeneralFileManagerInit(IntPtr ptr, IntPtr path, Int32 maxCount);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr GeneralFileManagerFind(IntPtr ptr, IntPtr md5);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr GeneralFileManagerCreateGeneralFile(IntPtr ptr, IntPtr fileName);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr GeneralFileManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName, [MarshalAs(UnmanagedType.I1)]bool newGuid);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 GeneralFileManagerAppend(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 GeneralFileManagerRemove(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 GeneralFileManagerRemoveAll(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 GeneralFileManagerClean(IntPtr ptr);
        #endregion

        public static DradarelGeneralFileManager Instance()
        {
            return _manager ?? (_manager = new DradarelGeneralFileManager(SitePathConst.GeneralFileManagerPath, SiteConst.GeneralFileMaxCount));
        }

        /// <summary>
        /// Does nothing if Instance() was never called; otherwise the next Instance() call builds a
        /// new native manager.
        /// </summary>
        public static void FinalRelease()
        {
            if (_manager != null)
            {
                _manager.Dispose();
                _manager = null;
            }
        }
        public DradarelGeneralFileManager(string path, int maxCount)
        {
            // Creation fills BasePtr by reference before Init and Clean, which both pass it to
            // native code.
            DradarelCreateGeneralFileManager(ref BasePtr);
            Init(path, maxCount);
            Clean();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the native manager on both the Dispose and finalizer paths, and _disposed makes
        /// repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
            }

            Release();


            _disposed = true;
        }

        /// <summary>
        /// Zeroing BasePtr after the native release keeps a later call from releasing the same
        /// pointer.
        /// </summary>
        private void Release()
        {
            if (BasePtr == IntPtr.Zero)
                return;

            DradarelReleaseGeneralFileManager(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelGeneralFileManager()
        {
            Dispose(false);
        }

        /// <summary>初始化函数</summary>
        /// <param name="path">存储目录</param>
        /// <param name="maxCount">最大条目数</param>
        /// <returns>int</returns>
        public int Init(string path, int maxCount)
        {
            // The path is marshaled as ANSI in the system code page.
            IntPtr pPath =  Marshal.StringToHGlobalAnsi(path);
            int r = GeneralFileManagerInit(BasePtr, pPath, maxCount);
            return r;
        }

        /// <summary>查找课程文件信息，需与路径加文件名合并</summary>
        /// <param name="guid"></param>
        /// <returns>DradarelGeneralFile</returns>
        public DradarelGeneralFile Find(string guid)
        {
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(guid);
            // The argument goes to the native parameter declared as md5, after conversion by
            // String2Utf8PtrConverter. A zero result becomes null; otherwise the wrapper gets true
            // as its second argument.
            IntPtr ptr = GeneralFileManagerFind(BasePtr, c.Ptr());
            DradarelGeneralFile i = ptr == IntPtr.Zero ? null : new DradarelGeneralFile(ptr, true);
            return i;
        }

        /// <summary>创建新的课程文件</summary>
        /// <param name="fileName"></param>
        /// <returns>DradarelGeneralFile</returns>
        public DradarelGeneralFile CreateFile(string fileName)
        {
            // The file name goes as ANSI, and unlike Find, the wrapper gets false as its second
            // argument, as in the zip variant.
            IntPtr pFileName = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr ptr = GeneralFileManagerCreateGeneralFile(BasePtr, pFileName);
            DradarelGeneralFile i = ptr == IntPtr.Zero ? null : new DradarelGeneralFile(ptr, false);
            return i;
        }

        /// <summary>创建新的课程文件</summary>
        /// <param name="fileName"></param>
        /// <param name="newGuid"></param>
        /// <returns>DradarelGeneralFile</returns>
        public DradarelGeneralFile CreateItemFromZip(string fileName, bool newGuid)
        {
            IntPtr pFileName = Marshal.StringToHGlobalAnsi(fileName);
            // newGuid is marshaled as a one-byte boolean per the I1 attribute on the import.
            IntPtr ptr = GeneralFileManagerCreateItemFromZip(BasePtr, pFileName, newGuid);
            DradarelGeneralFile i = ptr == IntPtr.Zero ? null : new DradarelGeneralFile(ptr, false);
            return i;
        }

 

		/// <summary>添加至管理队列</summary>
		/// <param name="item"></param>
		/// <returns>int</returns>
		public int Append(DradarelGeneralFile item)
        {
            // A null item throws NullReferenceException at item.Ptr() before any native call.
            int r = GeneralFileManagerAppend(BasePtr, item.Ptr());
            return r;
        }

        /// <summary>移除管理队列</summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public int Remove(DradarelGeneralFile item)
        {
            int r = GeneralFileManagerRemove(BasePtr, item.Ptr());
            return r;
        }

        /// <summary>清除所有条目</summary>
        /// <returns>int</returns>
        public int RemoveAll()
        {
            int r = GeneralFileManagerRemoveAll(BasePtr);
            return r;
        }

        /// <summary>清理磁盘</summary>
        /// <returns>int</returns>
        public int Clean()
        {
            // The constructor also calls this right after Init.
            int r = GeneralFileManagerClean(BasePtr);
            return r;
        }
    }
}

/*
 * Wraps a native course extension-info manager that DradarelKernel.dll creates and that
 * fc_course_question.dll operates on, with one shared instance available through Instance() and
 * torn down by FinalRelease(). The constructor creates the native manager into BasePtr, then runs
 * Init with a storage path and item limit, then Clean; every later call passes that same BasePtr
 * to native code. Item and Find return a DradarelCourseExtInfo wrapper built with true as its
 * second argument, or null. CreateItem and CreateItemFromZip do the same but build the wrapper
 * with false. Append, Remove, RemoveAll and Clean return the native integer status unchanged.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using VeldaRel.Common.Const;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.ExtInfo
{
    public class DradarelCourseExtInfoManager : DradarelRef, System.IDisposable 
    {
        /// <summary>
        /// Lazily created shared instance; it is null before the first Instance() call and again
        /// after FinalRelease.
        /// </summary>
        private static DradarelCourseExtInfoManager _manager;
        /// <summary>
        /// Set once disposal has run, so a repeated Dispose does nothing.
        /// </summary>
        private bool _disposed;
        #region from dll
        // namespace DradarelKernel;
        [DllImport("DradarelKernel.dll")]
        protected static extern int DradarelCreateCourseExtInfoManager(ref IntPtr ptr);
        /// <summary>
        /// Takes the pointer by reference like the create call; Release still zeroes BasePtr itself
        /// afterwards.
        /// </summary>
        [DllImport("DradarelKernel.dll")]
        protected static extern int DradarelReleaseCourseExtInfoManager(ref IntPtr ptr);

        // namespace fc_course_question
        [DllImport( "fc_course_question.dll" )]
        protected static extern Int32 CourseExtInfoManagerInit(IntPtr ptr, IntPtr path, Int32 maxCount);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 CourseExtInfoManagerItemCount(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr CourseExtInfoManagerItem(IntPtr ptr, Int32 index);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr CourseExtInfoManagerFind(IntPtr ptr, IntPtr guid);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr CourseExtInfoManagerCreateItem(IntPtr ptr, IntPtr guid);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr CourseExtInfoManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName, [MarshalAs(UnmanagedType.I1)]bool newGuid);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 CourseExtInfoManagerAppend(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 CourseExtInfoManagerRemove(IntPtr ptr, IntPtr item);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 CourseExtInfoManagerRemoveAll(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern Int32 CourseExtInfoManagerClean(IntPtr ptr);
        #endregion

        /// <summary>
        /// The first call builds the manager from SitePathConst.ExtInfoManagerPath and
        /// SiteConst.ExtInfoMaxCount; later calls return that same object until FinalRelease clears
        /// it.
        /// </summary>
        public static DradarelCourseExtInfoManager Instance()
        {
            return _manager ?? (_manager = new DradarelCourseExtInfoManager(SitePathConst.ExtInfoManagerPath, SiteConst.ExtInfoMaxCount));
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
        public DradarelCourseExtInfoManager(string path, int maxCount)
        {
            // Creation fills BasePtr by reference and must come first, because Init and Clean both
            // pass BasePtr to the native side.
            DradarelCreateCourseExtInfoManager(ref BasePtr);
            Init(path, maxCount);
            // Clean runs only after Init has given the manager its storage directory and item
            // limit.
            Clean();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The native release runs on both the Dispose path and the finalizer path, since the
        /// native manager is unmanaged; the disposing branch has no managed members to free.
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
        /// Returning early on a zero pointer and zeroing BasePtr after the native release mean a
        /// pointer is released at most once through this method.
        /// </summary>
        private void Release()
        {
            if (BasePtr == IntPtr.Zero)
                return;

            DradarelReleaseCourseExtInfoManager(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelCourseExtInfoManager()
        {
            Dispose(false);
        }

        /// <summary>初始化函数</summary>
        /// <param name="path">存储目录</param>
        /// <param name="maxCount">最大条目数</param>
        /// <returns>int</returns>
        public int Init(string path, int maxCount)
        {
            // The path is marshaled as an ANSI string in the system code page, unlike the GUIDs
            // below, which go through String2Utf8PtrConverter.
            IntPtr pPath =  Marshal.StringToHGlobalAnsi(path);
            int r = CourseExtInfoManagerInit(BasePtr, pPath, maxCount);
            return r;
        }

        /// <summary>选项总数</summary>
        /// <returns>int</returns>
        public int ItemCount()
        {
            int r = CourseExtInfoManagerItemCount(BasePtr);
            return r;
        }

        /// <summary>定位选项</summary>
        /// <param name="index"></param>
        /// <returns>DradarelCourseExtInfo</returns>
        public DradarelCourseExtInfo Item(int index)
        {
            // A zero pointer from native becomes null; otherwise the wrapper gets true as its
            // second argument, as in Find, while the Create methods pass false.
            IntPtr ptr = CourseExtInfoManagerItem(BasePtr, index);
            DradarelCourseExtInfo i = ptr == IntPtr.Zero ? null : new DradarelCourseExtInfo(ptr, true);
            return i;
        }

        /// <summary>查找课程拓展信息</summary>
        /// <param name="guid"></param>
        /// <returns>DradarelCourseExtInfo</returns>
        public DradarelCourseExtInfo Find(string guid)
        {
            // The converter is held in a local, so it lives through the native call that uses its
            // pointer.
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(guid);
            IntPtr ptr = CourseExtInfoManagerFind(BasePtr, c.Ptr());
            DradarelCourseExtInfo i = ptr == IntPtr.Zero ? null : new DradarelCourseExtInfo(ptr, true);
            return i;
        }

        /// <summary>通过GUID创建课程拓展信息</summary>
        /// <param name="guid"></param>
        /// <returns>DradarelCourseExtInfo</returns>
        public DradarelCourseExtInfo CreateItem(string guid)
        {
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(guid);
            IntPtr ptr = CourseExtInfoManagerCreateItem(BasePtr, c.Ptr());
            DradarelCourseExtInfo i = ptr == IntPtr.Zero ? null : new DradarelCourseExtInfo(ptr, false);
            return i;
        }

        /// <summary>创建课程拓展信息</summary>
        /// <param name="fileName"></param>
        /// <param name="newGuid"></param>
        /// <returns>DradarelCourseExtInfo</returns>
        public DradarelCourseExtInfo CreateItemFromZip(string fileName, bool newGuid)
        {
            // The zip file name goes as ANSI, and newGuid is sent as a one-byte boolean per the I1
            // attribute on the import.
            IntPtr pFileName = Marshal.StringToHGlobalAnsi(fileName);
            IntPtr ptr = CourseExtInfoManagerCreateItemFromZip(BasePtr, pFileName, newGuid);
            DradarelCourseExtInfo i = ptr == IntPtr.Zero ? null : new DradarelCourseExtInfo(ptr, false);
            return i;
        }

 

		/// <summary>添加至管理队列</summary>
		/// <param name="item"></param>
		/// <returns>int</returns>
		public int Append(DradarelCourseExtInfo item)
        {
            // item.Ptr() is read before the native call, so a null item throws
            // NullReferenceException here.
            int r = CourseExtInfoManagerAppend(BasePtr, item.Ptr());
            return r;
        }

        /// <summary>移除管理队列</summary>
        /// <param name="item"></param>
        /// <returns>int</returns>
        public int Remove(DradarelCourseExtInfo item)
        {
            // The wrapper's pointer identifies the entry; the native status comes back unchanged,
            // as in Append.
            int r = CourseExtInfoManagerRemove(BasePtr, item.Ptr());
            return r;
        }

        /// <summary>清除所有条目</summary>
        /// <returns>int</returns>
        public int RemoveAll()
        {
            int r = CourseExtInfoManagerRemoveAll(BasePtr);
            return r;
        }

        /// <summary>清理磁盘</summary>
        /// <returns>int</returns>
        public int Clean()
        {
            // The constructor also calls this right after Init; it can be called again later.
            int r = CourseExtInfoManagerClean(BasePtr);
            return r;
        }
    }
}

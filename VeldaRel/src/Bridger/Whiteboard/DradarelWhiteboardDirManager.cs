/*
 * Manages whiteboard subdirectories held by a native manager, through one lazily created
 * process-wide instance. Instance builds it from SitePathConst.WhiteboardDirectoryManagerPath and
 * SiteConst.WhiteboardDirectoryMaxCount, and FinalRelease disposes it and clears the slot so a
 * later Instance call builds a fresh one. The native handle comes from DradarelKernel.dll while
 * all item operations go to fc_course_question.dll, each passing BasePtr. Item and Find wrap items
 * the manager already holds with addRef true, whereas CreateItem and CreateItemFromZip wrap new
 * items with addRef false, which stay outside the manager until passed to Append. Methods return
 * native status codes unchanged.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Const;
using static VeldaRel.Bridger.Common.DradarelStringConverter;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// 白板目录管理
    /// </summary>
    public class DradarelWhiteboardDirManager : DradarelRef, IDisposable
    {
        /// <summary>
        /// Null until the first Instance call, and null again after FinalRelease.
        /// </summary>
        private static DradarelWhiteboardDirManager _manager;
        private bool _disposed;

        public static DradarelWhiteboardDirManager Instance()
        {
            // The ?? with assignment constructs the manager only when the slot is null, so later
            // calls return the same object.
            return _manager ?? (_manager = new DradarelWhiteboardDirManager(SitePathConst.WhiteboardDirectoryManagerPath, SiteConst.WhiteboardDirectoryMaxCount));
        }

        public static void FinalRelease()
        {
            if (_manager != null)
            {
                // Disposing before clearing the slot frees the native handle now rather than
                // leaving it to the finalizer.
                _manager.Dispose();
                _manager = null;
            }
        }

        #region interface
        /// <summary>
        /// Creation and release live in DradarelKernel.dll; every other entry point below is in
        /// fc_course_question.dll.
        /// </summary>
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelCreateWhiteboardDirManager(ref IntPtr ptr);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelReleaseWhiteboardDirManager(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardDirManagerInit(IntPtr ptr, IntPtr path, int maxCount);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardDirManagerItemCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardDirManagerItem(IntPtr ptr, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardDirManagerFind(IntPtr ptr, IntPtr guid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardDirManagerCreateItem(IntPtr ptr, IntPtr guid);

        /// <summary>
        /// newGuid is marshalled as a single byte.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardDirManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName, [MarshalAs(UnmanagedType.I1)]bool newGuid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardDirManagerAppend(IntPtr ptr, IntPtr item);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardDirManagerRemove(IntPtr ptr, IntPtr item);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardDirManagerRemoveAll(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardDirManagerClean(IntPtr ptr); 
        #endregion

        public DradarelWhiteboardDirManager(string path, int maxCount)
        {
            // Order matters: the handle must exist before Init, and Clean runs on the initialized
            // manager to drop entries whose directories no longer exist. Status codes from all
            // three calls are discarded.
            DradarelCreateWhiteboardDirManager(ref BasePtr);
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
            // Repeat calls return at once, so Release runs at most once through Dispose.
            if(_disposed) return;
            if (disposing)
            {

            }
            Release();
            _disposed = true;
        }

        private void Release()
        {
            // A zero handle means nothing to free; zeroing after release keeps a later call from
            // releasing again.
            if(BasePtr == IntPtr.Zero) return;
            DradarelReleaseWhiteboardDirManager(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelWhiteboardDirManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// 初始化管理器
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="maxCount">允许创建的最大子目录个数</param>
        /// <returns></returns>
        public int Init(string path, int maxCount)
        {
            // The path is marshalled as ANSI, unlike guids, which go as UTF-8.
            var pathPtr = Marshal.StringToHGlobalAnsi(path);
            var ret = WhiteboardDirManagerInit(BasePtr, pathPtr, maxCount);
            return ret;
        }

        /// <summary>
        /// 获取子目录总个数
        /// </summary>
        /// <returns></returns>
        public int ItemCount()
        {
            var ret = WhiteboardDirManagerItemCount(BasePtr);
            return ret;
        }

        /// <summary>
        /// 获取指定索引的子目录
        /// </summary>
        /// <param name="index">索引值</param>
        /// <returns></returns>
        public DradarelWhiteboardDirectory Item(int index)
        {
            var ptr = WhiteboardDirManagerItem(BasePtr, index);
            // A zero pointer becomes null; otherwise the item, already held by the manager, is
            // wrapped with addRef true.
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardDirectory(ptr, true);
        }

        public DradarelWhiteboardDirectory Find(string guid)
        {
            // The guid is converted to a UTF-8 pointer through String2Utf8PtrConverter before the
            // search.
            var guidConvert = new String2Utf8PtrConverter(guid);
            var ptr = WhiteboardDirManagerFind(BasePtr, guidConvert.Ptr());
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardDirectory(ptr, true);
        }

        /// <summary>
        /// 创建子目录，但不会加入到管理器中，还要通过Append方法将其加入管理器
        /// </summary>
        /// <param name="guid">guid</param>
        /// <returns></returns>
        public DradarelWhiteboardDirectory CreateItem(string guid)
        {
            var guidConvert = new String2Utf8PtrConverter(guid);
            var ptr = WhiteboardDirManagerCreateItem(BasePtr, guidConvert.Ptr());
            // addRef is false here, in contrast to Item and Find; the new item stays outside the
            // manager until Append.
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardDirectory(ptr, false);
        }

        /// <summary>
        /// 将压缩包创建为目录，但不会加入到管理器中，还要通过Append方法将其加入管理器
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="newGuid"></param>
        /// <returns></returns>
        public DradarelWhiteboardDirectory CreateItemFromZip(string fileName, bool newGuid)
        {
            // The archive path goes as ANSI; newGuid is passed through unchanged.
            var filePtr = Marshal.StringToHGlobalAnsi(fileName);
            var ptr = WhiteboardDirManagerCreateItemFromZip(BasePtr, filePtr, newGuid);
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardDirectory(ptr, false);
        }

        /// <summary>
        /// 将子目录添加到管理器中
        /// </summary>
        /// <param name="item">子目录项</param>
        /// <returns></returns>
        public int Append(DradarelWhiteboardDirectory item)
        {
            // A null item throws NullReferenceException at item.Ptr() before native code is
            // reached.
            var ret = WhiteboardDirManagerAppend(BasePtr, item.Ptr());
            return ret;
        }

        /// <summary>
        /// 将子目录从管理器中删除
        /// </summary>
        /// <param name="item">子目录项</param>
        /// <returns></returns>
        public int Remove(DradarelWhiteboardDirectory item)
        {
            // As with Append, a null item fails at item.Ptr(); the managed wrapper is not disposed
            // here.
            var ret = WhiteboardDirManagerRemove(BasePtr, item.Ptr());
            return ret;
        }

        /// <summary>
        /// 删除所有子目录
        /// </summary>
        /// <returns></returns>
        public int RemoveAll()
        {
            var ret = WhiteboardDirManagerRemoveAll(BasePtr);
            return ret;
        }

        /// <summary>
        /// 清理不存在的目录
        /// </summary>
        /// <returns></returns>
        public int Clean()
        {
            // Also called by the constructor right after Init.
            var ret = WhiteboardDirManagerClean(BasePtr);
            return ret;
        }
    }
}

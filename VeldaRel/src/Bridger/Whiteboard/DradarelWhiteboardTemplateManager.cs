/*
 * Manages a native collection of whiteboard templates stored under a path, with a cap on their
 * number. Unlike DradarelWhiteboardDirManager it is not a singleton: each constructor call creates
 * its own native handle through DradarelKernel.dll, initializes it with the path and cap, and
 * cleans stale entries, while all later operations go to fc_course_question.dll with BasePtr. Item
 * and Find wrap templates already held with addRef true; CreateItem and CreateItemFromZip wrap
 * detached templates with addRef false that join only through Append, whereas Import takes an
 * archive file name directly. Release is public, so the handle can be freed before Dispose, which
 * then finds it zero.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using static VeldaRel.Bridger.Common.DradarelStringConverter;

namespace VeldaRel.Bridger.Whiteboard
{
    public class DradarelWhiteboardTemplateManager : DradarelRef, IDisposable
    {
        /// <summary>
        /// Guards Dispose so the second and later calls do nothing.
        /// </summary>
        private bool _disposed;
        #region interface
        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelCreateWhiteboardTemplateManager(ref IntPtr ptr);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int DradarelReleaseWhiteboardTemplateManager(ref IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateManagerInit(IntPtr ptr, IntPtr path, int maxCount);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateManagerItemCount(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardTemplateManagerItem(IntPtr ptr, int index);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardTemplateManagerFind(IntPtr ptr, IntPtr guid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardTemplateManagerCreateItem(IntPtr ptr, IntPtr guid);

        /// <summary>
        /// newGuid is marshalled as one byte.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr WhiteboardTemplateManagerCreateItemFromZip(IntPtr ptr, IntPtr fileName, [MarshalAs(UnmanagedType.I1)]bool newGuid);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateManagerAppend(IntPtr ptr, IntPtr item);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateManagerRemove(IntPtr ptr, IntPtr item);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateManagerRemoveAll(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateManagerClean(IntPtr ptr);

        /// <summary>
        /// Takes the file name as an ANSI pointer, like Init and CreateItemFromZip.
        /// </summary>
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int WhiteboardTemplateManagerImport(IntPtr ptr, IntPtr fileName);

        #endregion

        public DradarelWhiteboardTemplateManager(string path, int maxCount)
        {
            // Create first, then Init with the path and cap, then Clean; each later call needs the
            // handle written here, and the three status codes are dropped.
            DradarelCreateWhiteboardTemplateManager(ref BasePtr);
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
            if (_disposed) return;
            if (disposing)
            {
            }
            // Release runs on both disposing paths since the only resource is the native handle.
            Release();
            _disposed = true;
        }

        public void Release()
        {
            // Returns at once on a zero handle, so calling Release directly and then Dispose frees
            // the handle only once.
            if(BasePtr == IntPtr.Zero) return;
            DradarelReleaseWhiteboardTemplateManager(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelWhiteboardTemplateManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// 初始化管理器
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="maxCount">允许创建的最大模版个数</param>
        /// <returns></returns>
        public int Init(string path, int maxCount)
        {
            // The path is marshalled as ANSI before the native init.
            var pathPtr = Marshal.StringToHGlobalAnsi(path);
            var ret = WhiteboardTemplateManagerInit(BasePtr, pathPtr, maxCount);
            return ret;
        }

        /// <summary>
        /// 获取模版总个数
        /// </summary>
        /// <returns></returns>
        public int ItemCount()
        {
            var ret = WhiteboardTemplateManagerItemCount(BasePtr);
            return ret;
        }

        /// <summary>
        /// 获取指定索引的模版
        /// </summary>
        /// <param name="index">索引值</param>
        /// <returns></returns>
        public DradarelWhiteboardTemplate Item(int index)
        {
            var ptr = WhiteboardTemplateManagerItem(BasePtr, index);
            // A zero pointer becomes null; a found template is wrapped with addRef true.
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardTemplate(ptr, true);
        }

        public DradarelWhiteboardTemplate Find(string guid)
        {
            // The guid is passed as UTF-8, while file names and paths in this class go as ANSI.
            var guidConvert = new String2Utf8PtrConverter(guid);
            var ptr = WhiteboardTemplateManagerFind(BasePtr, guidConvert.Ptr());
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardTemplate(ptr, true);
        }

        /// <summary>
        /// 创建模版，但不会加入到管理器中，还要通过Append方法将其加入管理器
        /// </summary>
        /// <param name="guid">guid</param>
        /// <returns></returns>
        public DradarelWhiteboardTemplate CreateItem(string guid)
        {
            var guidConvert = new String2Utf8PtrConverter(guid);
            var ptr = WhiteboardTemplateManagerCreateItem(BasePtr, guidConvert.Ptr());
            // Wrapped with addRef false; the template stays outside the manager until Append.
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardTemplate(ptr,  false);
        }

        /// <summary>
        /// 将压缩包创建为模版，但不会加入到管理器中，还要通过Append方法将其加入管理器
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="newGuid"></param>
        /// <returns></returns>
        public DradarelWhiteboardTemplate CreateItemFromZip(string fileName, bool newGuid)
        {
            var filePtr = Marshal.StringToHGlobalAnsi(fileName);
            var ptr = WhiteboardTemplateManagerCreateItemFromZip(BasePtr, filePtr, newGuid);
            // Returns null when native code yields no template; SystemTemplateResourceManager
            // relies on this to skip such archives.
            return ptr == IntPtr.Zero ? null : new DradarelWhiteboardTemplate(ptr, false);
        }

        /// <summary>
        /// 将模版添加到管理器中
        /// </summary>
        /// <param name="item">模版项</param>
        /// <returns></returns>
        public int Append(DradarelWhiteboardTemplate item)
        {
            // A null item throws NullReferenceException at item.Ptr() before any native call.
            var ret = WhiteboardTemplateManagerAppend(BasePtr, item.Ptr());
            return ret;
        }

        /// <summary>
        /// 将模版从管理器中删除
        /// </summary>
        /// <param name="item">模版项</param>
        /// <returns></returns>
        public int Remove(DradarelWhiteboardTemplate item)
        {
            // Like Append, needs a non-null item.
            var ret = WhiteboardTemplateManagerRemove(BasePtr, item.Ptr());
            return ret;
        }

        /// <summary>
        /// 删除所有模版
        /// </summary>
        /// <returns></returns>
        public int RemoveAll()
        {
            var ret = WhiteboardTemplateManagerRemoveAll(BasePtr);
            return ret;
        }

        /// <summary>
        /// 清理不存在的目录
        /// </summary>
        /// <returns></returns>
        public int Clean()
        {
            // Also run by the constructor right after Init.
            var ret = WhiteboardTemplateManagerClean(BasePtr);
            return ret;
        }

        /// <summary>
        /// 导入模版
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public int Import(string fileName)
        {
            var pathPtr = Marshal.StringToHGlobalAnsi(fileName);
            // The file name goes as ANSI; the native status is returned unchanged.
            var ret = WhiteboardTemplateManagerImport(BasePtr, pathPtr);
            return ret;
        }
    }
}

/*
 * Base wrapper around a native directory item in fc_course_question.dll. It holds the item's
 * pointer in BasePtr and exposes path, guid, save, zip file and version calls, each of which
 * forwards that pointer to a native export. Ownership follows a reference-count pattern: the
 * constructor may call AddRef, and Dispose or the finalizer calls Release once and then clears
 * BasePtr. Subclasses reuse both the pointer and this disposal path through the virtual
 * Dispose(bool). Init sends the path as ANSI text and the guid as UTF-8, and the matching getters
 * decode them the same way.
 */
using System;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.ExtInfo
{
    public class DradarelDirectoryItem : DradarelRef, IDisposable
    {
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int InitDirectoryItem(IntPtr ptr, IntPtr path, IntPtr guid, [MarshalAs(UnmanagedType.I1)] bool create);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr DirectoryItemGuid(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr DirectoryItemPath(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int DirectoryItemSave(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static IntPtr DirectoryItemZipFile(IntPtr ptr);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int DirectoryItemVersion(IntPtr ptr);
        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static void SetDirectoryItemVersion(IntPtr ptr, int version);

        /// <summary>
        /// The pointer is stored even when it is IntPtr.Zero. AddRef is called only when addRef is
        /// true and the pointer is non-zero.
        /// </summary>
        public DradarelDirectoryItem(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }

        // 执行与释放或重置非托管资源关联的应用程序定义的任务。
        public void Dispose()
        {
            Dispose(true);
            // The native reference has already been released at this point, so SuppressFinalize
            // keeps the GC from running the finalizer later.
            GC.SuppressFinalize(this);
        }

        // 释放资源
        private bool _disposed;
        /// <summary>
        /// Will release unmanaged resource; and if the 'disposing'
        /// is true, will release managed resource too.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a double release. Dispose(), this class's finalizer and the subclass
            // finalizers all route here, and only the first call reaches Release.
            if (_disposed) return;

            if (disposing)
            {
                // Release managed resources
            }

            // Release unmanaged resources
            Release();

            _disposed = true;
        }

        // 释放智能指针
        void Release()
        {
            // A zero pointer means nothing was wrapped or it was already released, so the native
            // Release is skipped.
            if (BasePtr == IntPtr.Zero) return;

            Release(BasePtr);
            // Clearing BasePtr means any later call on this wrapper passes IntPtr.Zero to the
            // native side instead of a released pointer.
            BasePtr = IntPtr.Zero;
        }

        // 非托管资源清理
        ~DradarelDirectoryItem()
        {
            Dispose(false);
        }

        public int Init(string path, string guid, bool create)
        {
            // The path is copied to unmanaged memory as ANSI, and the guid is converted to UTF-8
            // through String2Utf8PtrConverter. create is marshaled as a one-byte bool to match the
            // native signature.
            var result = InitDirectoryItem(BasePtr, Marshal.StringToHGlobalAnsi(path), new String2Utf8PtrConverter(guid).Ptr(), create);
            return result;
        }
        public string Guid()
        {
            var ptr = DirectoryItemGuid(BasePtr);
            // The guid is decoded from UTF-8, which matches how Init sends it.
            var guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return guid;
        }
        public string Path()
        {
            var ptr = DirectoryItemPath(BasePtr);
            // PtrToStringAnsi returns null for a zero pointer, so a missing path comes back as
            // null.
            var path = Marshal.PtrToStringAnsi(ptr);
            return path;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public int Save()
        {
            var status = DirectoryItemSave(BasePtr);
            return status;
        }

        /// <summary>
        /// 保存后的压缩文件
        /// </summary>
        /// <returns>如果失败返回null</returns>
        public string ZipFile()
        {
            var ptr = DirectoryItemZipFile(BasePtr);
            var path = Marshal.PtrToStringAnsi(ptr);
            return path;
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public int Version()
        {
            var version = DirectoryItemVersion(BasePtr);
            return version;
        }
        public void SetVersion(int version)
        {
            SetDirectoryItemVersion(BasePtr, version);
        }
    }
}

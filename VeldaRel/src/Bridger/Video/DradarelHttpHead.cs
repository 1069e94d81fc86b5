/*
 * Wraps one native HTTP header from fc_http_client.dll and reads its key and value as ANSI
 * strings. DradarelHttpRequest.Head creates these wrappers for non-zero header pointers with
 * addRef true, and disposing one releases that reference once.
 */
using System;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Video
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Ansi, Pack = 4)]
    public class DradarelHttpHead : DradarelRef, IDisposable
    {
        [DllImport("fc_http_client.dll", EntryPoint = "Key"    , CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Key(IntPtr head);

        [DllImport("fc_http_client.dll", EntryPoint = "Value"    , CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Value(IntPtr head);

        public DradarelHttpHead(IntPtr ptr, bool addRef = false)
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
            GC.SuppressFinalize(this);
        }

        // 释放资源
        private bool _disposed;
        private void Dispose(bool disposing)
        {
            // _disposed is set on every call, but only the first call reaches Release. Repeated
            // Dispose calls plus the finalizer therefore release the pointer only once.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Release managed resources
                }

                // Release unmanaged resources
                Release();
            }
            _disposed = true;
        }

        // 释放智能指针
        void Release()
        {
            if (BasePtr == IntPtr.Zero) return;

            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        // 非托管资源清理
        ~DradarelHttpHead()
        {
            Dispose(false);
        }

        public string Key()
        {
            var ptr = Key(BasePtr);
            // A zero native pointer yields null rather than an empty string.
            var str = Marshal.PtrToStringAnsi(ptr);
            return str;
        }

        public string Value()
        {
            var ptr = Value(BasePtr);
            var str = Marshal.PtrToStringAnsi(ptr);
            return str;
        }
    }
}

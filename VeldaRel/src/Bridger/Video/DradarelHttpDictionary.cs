/*
 * Wraps a native key-value dictionary from fc_http_client.dll so that managed code can fill it
 * with string pairs, for example before passing it to DradarelHttpResponse.SetDictionary. It
 * follows the same pattern as the other HTTP wrappers: the pointer lives in BasePtr, AddRef is
 * optional at construction, and Dispose or the finalizer releases it once.
 */
using System;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Video
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Ansi, Pack = 4)]
    public class DradarelHttpDictionary : DradarelRef, IDisposable
    {
        [DllImport("fc_http_client.dll", EntryPoint = "Insert", CallingConvention = CallingConvention.StdCall)]
        static extern void Insert(IntPtr dict, IntPtr key, IntPtr value);

        public DradarelHttpDictionary(IntPtr ptr, bool addRef = false)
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
        ~DradarelHttpDictionary()
        {
            Dispose(false);
        }

        public void Insert(string key, string value)
        {
            // Both converters are disposed as soon as the native Insert returns, so their ANSI
            // buffers are valid only for the duration of that call.
            using (var converter1 = new String2AnsiPtrConverter(key))
            using (var converter2 = new String2AnsiPtrConverter(value))
            {
                Insert(BasePtr, converter1.Ptr(), converter2.Ptr());
            }
        }
    }
}

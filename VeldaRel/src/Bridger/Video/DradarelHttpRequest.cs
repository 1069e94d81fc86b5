/*
 * Read-only view of a native HTTP request from fc_http_client.dll. It exposes the method, the base
 * and relative addresses, the headers, the body's content type and content, and the response
 * content type and key array the request carries. Each getter passes BasePtr to the matching
 * export. String results are decoded as ANSI. Object results are wrapped as DradarelHttpHead or
 * DradarelHttpArray with addRef true, or returned as null when the native pointer is zero. Headers
 * are read through HeadCount and Head(index).
 */
using System;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Video
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Ansi, Pack = 4)]
    public class DradarelHttpRequest : DradarelRef, IDisposable
    {
        /// <summary>
        /// Enum results are taken directly from the native return value, so a value that matches no
        /// member of the managed enum passes through unchanged.
        /// </summary>
        [DllImport("fc_http_client.dll", EntryPoint = "Method", CallingConvention = CallingConvention.StdCall)]
        static extern DradarelHttpMethod Method(IntPtr request);

        [DllImport("fc_http_client.dll", EntryPoint = "ResponseContentType", CallingConvention = CallingConvention.StdCall)]
        static extern DradarelHttpContentType ResponseContentType(IntPtr request);

        [DllImport("fc_http_client.dll", EntryPoint = "ResponseKeyArray", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ResponseKeyArray(IntPtr request);

        // The URI base address of the request
        [DllImport("fc_http_client.dll", EntryPoint = "BaseAddress", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr BaseAddress(IntPtr request);
        // The relative address of the request
        [DllImport("fc_http_client.dll", EntryPoint = "RelativeAddress", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr RelativeAddress(IntPtr request);

        // The heads
        [DllImport("fc_http_client.dll", EntryPoint = "HeadCount", CallingConvention = CallingConvention.StdCall)]
        static extern int HeadCount(IntPtr request);
        [DllImport("fc_http_client.dll", EntryPoint = "Head", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Head(IntPtr request, int index);

        // The content type
        [DllImport("fc_http_client.dll", EntryPoint = "ContentType", CallingConvention = CallingConvention.StdCall)]
        static extern DradarelHttpContentType ContentType(IntPtr request);
        // The content data
        [DllImport("fc_http_client.dll", EntryPoint = "Content", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Content(IntPtr request);

        public DradarelHttpRequest(IntPtr ptr, bool addRef = false)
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

            // Hands the pointer to the Release overload inherited from DradarelRef. The zero check
            // above keeps a zero or already released pointer from reaching it.
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        // 非托管资源清理
        ~DradarelHttpRequest()
        {
            Dispose(false);
        }

        public DradarelHttpMethod Method()
        {
            var method = Method(BasePtr);
            return method;
        }
        public DradarelHttpContentType ResponseContentType()
        {
            var type = ResponseContentType(BasePtr);
            return type;
        }
        public DradarelHttpArray ResponseKeyArray()
        {
            var ptr = ResponseKeyArray(BasePtr);
            // A zero pointer becomes null rather than an empty wrapper. A non-zero pointer gets
            // its own AddRef, so the returned array must be disposed separately from this request.
            return ptr == IntPtr.Zero ? null : new DradarelHttpArray(ptr, true);
        }

        public string BaseAddress()
        {
            var ptr = BaseAddress(BasePtr);
            // Returns null when the native address pointer is zero.
            var str = Marshal.PtrToStringAnsi(ptr);
            return str;
        }
        public string RelativeAddress()
        {
            var ptr = RelativeAddress(BasePtr);
            var str = Marshal.PtrToStringAnsi(ptr);
            return str;
        }

        public int HeadCount()
        {
            var count = HeadCount(BasePtr);
            return count;
        }
        public DradarelHttpHead Head(int index)
        {
            var ptr = Head(BasePtr, index);
            // The index is forwarded without checks here. A zero result becomes null rather than a
            // wrapper.
            return ptr == IntPtr.Zero ? null : new DradarelHttpHead(ptr, true);
        }

        public DradarelHttpContentType ContentType()
        {
            var type = ContentType(BasePtr);
            return type;
        }
        public string Content()
        {
            // The content is decoded as ANSI whatever ContentType reports, so binary or UTF-8
            // bodies get no special decoding here.
            var ptr = Content(BasePtr);
            var str = Marshal.PtrToStringAnsi(ptr);
            return str;
        }
    }
}

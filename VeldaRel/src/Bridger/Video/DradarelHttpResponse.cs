/*
 * Lets managed code fill in a native HTTP response from fc_http_client.dll. The error code and
 * content are sent as ANSI strings, and an array or dictionary is passed as a native object by
 * pointer. The array and dictionary getters wrap non-zero pointers with addRef true and return
 * null for zero, so the caller disposes those wrappers separately from the response. Lifetime
 * follows the same AddRef and Release pattern as the other HTTP wrappers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Video
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Ansi, Pack = 4)]
    public class DradarelHttpResponse : DradarelRef, IDisposable
    {
        [DllImport("fc_http_client.dll", EntryPoint = "SetErrorCode", CallingConvention = CallingConvention.StdCall)]
        static extern void SetErrorCode(IntPtr response, IntPtr code);
        [DllImport("fc_http_client.dll", EntryPoint = "SetContent", CallingConvention = CallingConvention.StdCall)]
        static extern void SetContent(IntPtr response, IntPtr content);
        [DllImport("fc_http_client.dll", EntryPoint = "SetArray", CallingConvention = CallingConvention.StdCall)]
        static extern void SetArray(IntPtr response, IntPtr array);
        [DllImport("fc_http_client.dll", EntryPoint = "Array", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Array(IntPtr response);
        [DllImport("fc_http_client.dll", EntryPoint = "SetDictionary", CallingConvention = CallingConvention.StdCall)]
        static extern void SetDictionary(IntPtr response, IntPtr dict);
        [DllImport("fc_http_client.dll", EntryPoint = "Dictionary", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Dictionary(IntPtr response);

        public DradarelHttpResponse(IntPtr ptr, bool addRef = false)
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
        ~DradarelHttpResponse()
        {
            Dispose(false);
        }

        public void SetErrorCode(string code)
        {
            // The ANSI buffer is disposed when the call returns, so it is valid only during the
            // native call.
            using (var converter = new String2AnsiPtrConverter(code))
            {
                SetErrorCode(BasePtr, converter.Ptr());
            }
        }

        public void SetContent(string content)
        {
            using (var converter = new String2AnsiPtrConverter(content))
            {
                SetContent(BasePtr, converter.Ptr());
            }
        }

        public void SetArray(DradarelHttpArray array)
        {
            // array must not be null, because its Ptr() is read directly. The wrapper is neither
            // disposed nor taken over here, so the caller still owns its reference.
            SetArray(BasePtr, array.Ptr());
        }
        public DradarelHttpArray Array()
        {
            var ptr = Array(BasePtr);
            return ptr == IntPtr.Zero ? null : new DradarelHttpArray(ptr, true);
        }

        public void SetDictionary(DradarelHttpDictionary dict)
        {
            // Same rule as SetArray: dict must not be null, and the caller keeps owning it.
            SetDictionary(BasePtr, dict.Ptr());
        }
        public DradarelHttpDictionary Dictionary()
        {
            var ptr = Dictionary(BasePtr);
            // Each call creates a new wrapper with its own AddRef, so two calls give two wrappers,
            // and each one must be disposed.
            return ptr == IntPtr.Zero ? null : new DradarelHttpDictionary(ptr, true);
        }
    }
}

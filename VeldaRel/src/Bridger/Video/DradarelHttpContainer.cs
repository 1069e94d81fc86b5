/*
 * Wraps two native objects from the same library: a string array and an HTTP client. The client is
 * created with one callback, SendHttpRequestCallback. When native code passes a request to it, it
 * wraps the request, raises SendHttpRequest and returns the pointer of the response the handler
 * gives back. The client also creates JSON arrays, JSON dictionaries and responses, and their
 * wrappers take over the references the native calls return.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Video
{
    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpArray : DradarelRef, IDisposable
    {
        /// <summary>
        /// The string parameter is marshalled as LPStr, so the runtime passes a temporary ANSI copy
        /// for the duration of the call and no converter object is needed.
        /// </summary>
        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void Append(IntPtr array, [In, MarshalAs(UnmanagedType.LPStr)] string item);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int Count(IntPtr array);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Item(IntPtr array, int index);

        private bool _disposed = false;

        /// <summary>
        /// With addRef true the wrapper takes its own reference. With addRef false, as
        /// CreateJsonArray passes, it takes over the caller's reference, and Release later drops
        /// one reference through DradarelRef.Release.
        /// </summary>
        public DradarelHttpArray(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag lets the native reference be released at most once, whether Dispose()
        /// or the finalizer gets here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }
                Release();
            }
            _disposed = true;
        }

        // 释放当前
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            DradarelRef.Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelHttpArray()
        {
            Dispose(false);
        }

        public void Append(string item)
        {
            Append(BasePtr, item);
        }

        public int Count()
        {
            int ret = Count(BasePtr);
            return ret;
        }

        public string Item(int index)
        {
            IntPtr ptr = Item(BasePtr, index);
            // The item is copied into a managed string, and a zero pointer gives null.
            return Marshal.PtrToStringAnsi(ptr);
        }
    }

    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpClient : DradarelRef, IDisposable
    {
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct DradarelHttpClientEvent
        {
            public InnerSendHttpRequestEventHandle SendHttpRequestCallback;
        }

        public delegate IntPtr InnerSendHttpRequestEventHandle(IntPtr request);

        #region Dll
        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int CreateHttpClient(ref IntPtr client, DradarelHttpClientEvent sender);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int ReleaseHttpClient(ref IntPtr client);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CreateJsonArray(IntPtr client);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CreateJsonDictionary(IntPtr client);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CreateResponse(IntPtr client);
        #endregion

        private bool _disposed = false;

        /// <summary>
        /// Held in a field so the delegate behind SendHttpRequestCallback stays referenced as long
        /// as this client. Native code receives only a function pointer to that delegate.
        /// </summary>
        private DradarelHttpClientEvent _event;

        public DradarelHttpClient()
        {
            Create();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }
                Release();
            }
            _disposed = true;
        }

        // 释放当前
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            // Created through CreateHttpClient, so it is released through ReleaseHttpClient, not
            // DradarelRef.Release.
            ReleaseHttpClient(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelHttpClient()
        {
            Dispose(false);
        }

        private void Create()
        {
            try
            {
                _event = new DradarelHttpClientEvent
                {
                    SendHttpRequestCallback = SendHttpRequestCallback
                };
                // Exceptions from creation are logged and swallowed, leaving BasePtr as it was.
                // There is no constructor that wraps an existing pointer, so every client starts
                // here.
                CreateHttpClient(ref BasePtr, _event);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        #region 响应
        public new event SendHttpRequestEventHandle SendHttpRequest;

        protected virtual DradarelHttpResponse OnSendHttpRequest(DradarelHttpRequest request)
        {
            var handle = SendHttpRequest;
            // With no subscriber the result is null, which the callback turns into a zero pointer
            // for native code. With several subscribers, the last handler's response is used.
            return handle?.Invoke(request) ?? null;
        }

        private IntPtr SendHttpRequestCallback(IntPtr request)
        {
            // The request is wrapped with addRef true so the handler's wrapper holds its own
            // reference. Unlike the video callbacks, handlers run on whichever thread native code
            // calls from, with no dispatcher hop.
            DradarelHttpResponse response = OnSendHttpRequest(new DradarelHttpRequest(request, true));
            return response?.Ptr() ?? IntPtr.Zero;
        }
        #endregion

        public DradarelHttpArray CreateJsonArray()
        {
            IntPtr ptr = CreateJsonArray(BasePtr);
            // New objects are wrapped with addRef false, taking over the returned reference, and a
            // zero pointer gives null. CreateJsonDictionary and CreateResponse do the same.
            return ptr == IntPtr.Zero ? null : new DradarelHttpArray(ptr, false);
        }

        public DradarelHttpDictionary CreateJsonDictionary()
        {
            IntPtr ptr = CreateJsonDictionary(BasePtr);
            return ptr == IntPtr.Zero ? null : new DradarelHttpDictionary(ptr, false);
        }

        public DradarelHttpResponse CreateResponse()
        {
            IntPtr ptr = CreateResponse(BasePtr);
            return ptr == IntPtr.Zero ? null : new DradarelHttpResponse(ptr, false);
        }
    }
}

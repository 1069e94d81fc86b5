/*
 * Wraps the native objects of fc_http_client.dll: headers, requests, dictionaries, arrays,
 * responses and the client itself. Each wrapper holds a native pointer in BasePtr that Dispose or
 * the finalizer releases at most once. DradarelHttpClient registers a callback with the native
 * client. When native code calls it with a request, the request is wrapped and handed to
 * SendHttpRequest subscribers, and the pointer of the response they return goes back to native
 * code. Subscribers can build that response with CreateResponse, CreateJsonArray and
 * CreateJsonDictionary and fill it through the Set, Insert and Append methods. Strings cross the
 * boundary as ANSI.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security;

using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Log;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
namespace VeldaRel.VideoImport
{
    /// <summary>
    /// The header, request, dictionary, array and response wrappers share one lifetime pattern. The
    /// constructor adopts or adds a reference, and Release returns it through DradarelRef.Release
    /// and then zeroes BasePtr.
    /// </summary>
    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpHead : DradarelRef, IDisposable
    {
        #region DllImport

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr Key(IntPtr head);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr Value(IntPtr head);

        #endregion

        /// <summary>
        /// addRef true takes an extra reference for this wrapper, leaving the caller's own
        /// reference untouched. false adopts the caller's reference, and a zero pointer is stored
        /// without any call.
        /// </summary>
        public DradarelHttpHead(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }
        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Called with true from Dispose and with false from the finalizer. Both paths release the
        /// native reference, and _disposed stops a second call from releasing it again.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            DradarelRef.Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelHttpHead()
        {
            Dispose(false);
        }

        /// <summary>
        /// PtrToStringAnsi copies the native text into a managed string and returns null for a zero
        /// pointer.
        /// </summary>
        public string Key()
        {
            var key = Key(BasePtr);
            var re = Marshal.PtrToStringAnsi(key);
            return re;
        }

        public string Value()
        {
            var value = Value(BasePtr);
            var re = Marshal.PtrToStringAnsi(value);
            return re;
        }
    }

    /// <summary>
    /// View over a request that the native client hands to SendHttpRequestCallback. Every getter
    /// forwards straight to the native object.
    /// </summary>
    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpRequest : DradarelRef, IDisposable
    {
        #region DllImport

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern DradarelHttpMethod Method(IntPtr request);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern DradarelHttpContentType ResponseContentType(IntPtr request);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr ResponseKeyArray(IntPtr request);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr BaseAddress(IntPtr request);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr RelativeAddress(IntPtr request);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern int HeadCount(IntPtr request);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr Head(IntPtr request, int index);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern DradarelHttpContentType ContentType(IntPtr request);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr Content(IntPtr request);


        #endregion

        public DradarelHttpRequest(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }
        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            DradarelRef.Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelHttpRequest()
        {
            Dispose(false);
        }

        public DradarelHttpMethod Method()
        {
            var re = Method(BasePtr);
            return re;
        }
        public DradarelHttpContentType ResponseContentType()
        {
            var re = ResponseContentType(BasePtr);
            return re;
        }
        public DradarelHttpArray ResponseKeyArray()
        {
            var handle = ResponseKeyArray(BasePtr);
            // Wrapped with an added reference, so the returned array must be disposed by the
            // caller.
            var re = handle == IntPtr.Zero ? null : new DradarelHttpArray(handle, true);
            return re;
        }
        public string BaseAddress()
        {
            var re = BaseAddress(BasePtr);
            var re2 = Marshal.PtrToStringAnsi(re);
            return re2;
        }
        public string RelativeAddress()
        {
            var re = RelativeAddress(BasePtr);
            var re2 = Marshal.PtrToStringAnsi(re);
            return re2;
        }
        public int HeadCount()
        {
            var re = HeadCount(BasePtr);
            return re;
        }

        /// <summary>
        /// index is passed to native code without a check. A zero handle becomes null; otherwise
        /// the header wrapper holds its own reference.
        /// </summary>
        public DradarelHttpHead Head(int index)
        {
            var handle = Head(BasePtr, index);
            var re = handle == IntPtr.Zero ? null : new DradarelHttpHead(handle, true);
            return re;
        }
        public DradarelHttpContentType ContentType()
        {
            var re = ContentType(BasePtr);
            return re;
        }

        public string Content()
        {
            var re = Content(BasePtr);
            // Copied into a managed string, or null when native code returns a zero pointer.
            var re2 = Marshal.PtrToStringAnsi(re);
            return re2;
        }
    }

    /// <summary>
    /// Dictionary built up through Insert and then attached to a response with SetDictionary.
    /// </summary>
    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpDictionary : DradarelRef, IDisposable
    {
        #region DllImport

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern void Insert(IntPtr dict, IntPtr key, IntPtr value);

        #endregion

        public DradarelHttpDictionary(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }
        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            DradarelRef.Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelHttpDictionary()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both converters stay alive until the native Insert returns and are then disposed in
        /// reverse order.
        /// </summary>
        public void Insert(string key, string value)
        {
            using (var key2 = new String2AnsiPtrConverter(key))
            using (var value2 = new String2AnsiPtrConverter(value))
            {
                Insert(BasePtr, key2.Ptr(), value2.Ptr());
            }
        }
    }

    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpArray : DradarelRef, IDisposable
    {
        #region DllImport

        /// <summary>
        /// Unlike the other string parameters in this file, item is converted by the marshaler as
        /// LPStr, which passes an ANSI copy for the length of the call.
        /// </summary>
        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        static extern void Append(IntPtr array, [In, MarshalAs(UnmanagedType.LPStr)] string item);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern int Count(IntPtr array);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr Item(IntPtr array, int index);
        #endregion

        public DradarelHttpArray(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }
        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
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
            var re = Count(BasePtr);
            return re;
        }

        public string Item(int index)
        {
            var re = Item(BasePtr, index);
            // Same conversion as the other getters: a managed copy, or null for a zero pointer.
            var re2 = Marshal.PtrToStringAnsi(re);
            return re2;
        }
    }

    /// <summary>
    /// Response returned from a SendHttpRequest handler. Its error code, content, array and
    /// dictionary are set through the wrapper before it is handed back.
    /// </summary>
    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpResponse : DradarelRef, IDisposable
    {
        #region DllImport

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern void SetErrorCode(IntPtr response, IntPtr code);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern void SetContent(IntPtr response, IntPtr content);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern void SetArray(IntPtr response, IntPtr array);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr Array(IntPtr response);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern void SetDictionary(IntPtr response, IntPtr dict);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr Dictionary(IntPtr response);

        #endregion

        public DradarelHttpResponse(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }
        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            DradarelRef.Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelHttpResponse()
        {
            Dispose(false);
        }

        public void SetErrorCode(string code)
        {
            // The ANSI buffer is freed when the call returns, as it is in SetContent below.
            using (var code2 = new String2AnsiPtrConverter(code))
            {
                SetErrorCode(BasePtr, code2.Ptr());
            }
        }

        public void SetContent(string content)
        {
            using (var content2 = new String2AnsiPtrConverter(content))
            {
                SetContent(BasePtr, content2.Ptr());
            }

        }

        public void SetArray(DradarelHttpArray array)
        {
            // Only the handle is passed, and this wrapper keeps its own reference, so the caller
            // still disposes the array. A null argument throws NullReferenceException before any
            // native call.
            SetArray(BasePtr, array.Ptr());
        }

        public DradarelHttpArray Array()
        {
            var re = Array(BasePtr);
            // Wrapped with an added reference, unlike the arrays made by
            // DradarelHttpClient.CreateJsonArray, which adopt theirs.
            return re == IntPtr.Zero ? null : new DradarelHttpArray(re, true);
        }

        public void SetDictionary(DradarelHttpDictionary dict)
        {
            SetDictionary(BasePtr, dict.Ptr());
        }

        public DradarelHttpDictionary Dictionary()
        {
            var re = Dictionary(BasePtr);
            return re == IntPtr.Zero ? null : new DradarelHttpDictionary(re, true);
        }
    }

    [StructLayout(LayoutKind.Auto, Pack = 4)]
    public class DradarelHttpClient : DradarelRef, IDisposable
    {
        #region DllImport

        #region DradarelHttpClient

        /// <summary>
        /// Passed by value to CreateHttpClient, so this sequential layout must match the native
        /// struct. The delegate field is marshaled as a function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct DradarelHttpClientEvent
        {
            public InnerSendHttpRequestEventHandle SendHttpRequestCallback;
        }
        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern int CreateHttpClient(ref IntPtr client, DradarelHttpClientEvent sender);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern int ReleaseHttpClient(ref IntPtr client);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr CreateJsonArray(IntPtr client);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr CreateJsonDictionary(IntPtr client);

        [DllImport("fc_http_client.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr CreateResponse(IntPtr client);

        #endregion

        #endregion

        /// <summary>
        /// Creates the native client straight away. Subscribers added to SendHttpRequest later are
        /// still reached, because the callback reads the event each time it runs.
        /// </summary>
        public DradarelHttpClient()
        {
            Create();
        }
        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {

                }
                Release();
            }
            _disposed = true;
        }
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            // The client came from CreateHttpClient, so it is freed through ReleaseHttpClient
            // rather than DradarelRef.Release. BasePtr is zeroed afterwards whatever the native call
            // did to it.
            ReleaseHttpClient(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelHttpClient()
        {
            Dispose(false);
        }
        public delegate IntPtr InnerSendHttpRequestEventHandle(IntPtr request);
        /// <summary>
        /// Held as a field so the delegate passed to native code stays referenced for the life of
        /// this object. A delegate reachable only from native code could be collected by the GC.
        /// </summary>
        DradarelHttpClientEvent _event;
        void Create()
        {
            try
            {

                _event = new DradarelHttpClientEvent();
                _event.SendHttpRequestCallback = SendHttpRequestCallback;

                // The native call writes the new client handle into BasePtr through ref. Its int
                // result is not read.
                CreateHttpClient(ref BasePtr, _event);
            }
            catch (Exception ex)
            {
                // Failures such as a missing DLL are logged and swallowed, so the constructor does
                // not throw for them and the object is left without a native client.
                LogHelper.WriteException(ex);
            }
        }
        public event SendHttpRequestEventHandle SendHttpRequest;
        protected virtual DradarelHttpResponse OnSendHttpRequest(DradarelHttpRequest request)
        {
            // With several subscribers the multicast invoke returns only the last handler's
            // response. With none, null is returned.
            return SendHttpRequest?.Invoke(request);
        }
        IntPtr SendHttpRequestCallback(IntPtr request)
        {
            // The request is wrapped with its own reference and is not disposed here. A handler
            // may dispose it; otherwise its finalizer releases it.
            var r = OnSendHttpRequest(new DradarelHttpRequest(request, true));
            // A null response goes back as a zero pointer. Otherwise the response's handle is
            // returned without adding a reference.
            return (r == null ? IntPtr.Zero : r.Ptr());
        }

        public DradarelHttpArray CreateJsonArray()
        {
            var handle = CreateJsonArray(BasePtr);
            // Wrapped without AddRef, so the wrapper adopts the reference from the create call,
            // and disposing it gives that reference back. CreateJsonDictionary and CreateResponse
            // below do the same.
            var re = handle == IntPtr.Zero ? null : new DradarelHttpArray(handle);
            return re;
        }
        public DradarelHttpDictionary CreateJsonDictionary()
        {
            var handle = CreateJsonDictionary(BasePtr);
            var re = handle == IntPtr.Zero ? null : new DradarelHttpDictionary(handle);
            return re;
        }
        public DradarelHttpResponse CreateResponse()
        {
            var handle = CreateResponse(BasePtr);
            var re = handle == IntPtr.Zero ? null : new DradarelHttpResponse(handle);
            return re;
        }
    }
}

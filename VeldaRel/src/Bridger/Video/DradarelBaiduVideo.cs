/*
 * Wraps a native video import object. The parameterless constructor creates it and registers three
 * callbacks, and the setters pass credentials, bucket, URLs and pipeline to it as temporary ANSI
 * strings. During an import, native code calls ImportStateChangedCallback,
 * ImportProgressChangedCallback and ImportCompletedCallback. Each converts its arguments, moves to
 * the WPF dispatcher thread when needed and raises a public event, and the event's int result goes
 * back to native code. Init hands over the native pointers of an HTTP client and a course manager,
 * and CreateImportTask makes the task objects that Import and CancelImport take. The native object
 * is freed through ReleaseBaiduVideo rather than the shared DradarelRef.Release.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Video
{
    public class DradarelBaiduVideo : DradarelRef, IDisposable
    {
        /// <summary>
        /// Sequential layout with 4-byte packing passes the three delegate fields to native code as
        /// function pointers in declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct DradarelBaiduVideoEvent
        {
            public InnerImportStateChangedEventHandle ImportStateChangedCallback;
            public InnerImportProgressChangedEventHandle ImportProgressChangedCallback;
            public InnerImportCompletedEventHandle ImportCompletedCallback;
        }

        /// <summary>
        /// These delegate types fix the native callback signatures. The I1 attribute marshals suc
        /// as a one-byte bool, and the string arguments arrive as raw pointers for the callbacks
        /// below to convert.
        /// </summary>
        public delegate int InnerImportCompletedEventHandle(IntPtr task, [MarshalAs(UnmanagedType.I1)]bool suc, IntPtr errorDescription);
        public delegate int InnerImportProgressChangedEventHandle(IntPtr task, float progress);
        public delegate int InnerImportStateChangedEventHandle(IntPtr task, IntPtr stateDescription);

        #region Dll
        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int CreateBaiduVideo(ref IntPtr video, DradarelBaiduVideoEvent sender);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int ReleaseBaiduVideo(ref IntPtr video);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int Init(IntPtr video, IntPtr httpClient, IntPtr localCourseManager);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CreateImportTask(IntPtr video);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int Import(IntPtr video, IntPtr task);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int CancelImport(IntPtr video, IntPtr task);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void SetAppId(IntPtr video, IntPtr appId);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr AppId(IntPtr video);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void SetAccessKey(IntPtr video, IntPtr key);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr AccessKey(IntPtr video);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void SetSecretKey(IntPtr video, IntPtr key);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr SecretKey(IntPtr video);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void SetBucket(IntPtr video, IntPtr bucket);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr Bucket(IntPtr video);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void SetMediaCloudApiUrl(IntPtr video, IntPtr urlPtr);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern void SetBosUrl(IntPtr video, IntPtr urlPtr);

        [DllImport("fc_baidu_video.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void SetTranscodePipeline(IntPtr video, IntPtr pipelinePtr);
        #endregion

        private bool _disposed = false;

        /// <summary>
        /// Keeping the struct in a field keeps its three delegates referenced for this object's
        /// lifetime. The function pointers given to native code stay valid only while those
        /// delegates are alive.
        /// </summary>
        private DradarelBaiduVideoEvent _event;

        public DradarelBaiduVideo()
        {
            Create();
        }

        /// <summary>
        /// Wraps an existing pointer without adding a reference. Disposal still frees it through
        /// ReleaseBaiduVideo, so the wrapper takes over that pointer.
        /// </summary>
        public DradarelBaiduVideo(IntPtr ptr)
        {
            BasePtr = ptr;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both Dispose() and the finalizer reach this method, and the _disposed check means
        /// ReleaseBaiduVideo runs at most once.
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
            // Objects created here are released through ReleaseBaiduVideo rather than
            // DradarelRef.Release. The native call takes BasePtr by reference.
            ReleaseBaiduVideo(ref BasePtr);
            // The native release receives BasePtr by reference and may change it itself, so
            // zeroing here sets a known state either way.
            BasePtr = IntPtr.Zero;
        }

        ~DradarelBaiduVideo()
        {
            Dispose(false);
        }

        private void Create()
        {
            try
            {
                // The callbacks are method groups, so each becomes a delegate bound to this
                // instance, and native calls reach this object's events.
                _event = new DradarelBaiduVideoEvent
                {
                    ImportStateChangedCallback = ImportStateChangedCallback,
                    ImportProgressChangedCallback = ImportProgressChangedCallback,
                    ImportCompletedCallback = ImportCompletedCallback
                };
                // Any exception thrown here, such as DllNotFoundException when the library cannot
                // be loaded, is logged and swallowed, and BasePtr keeps whatever value it had.
                CreateBaiduVideo(ref BasePtr, _event);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        #region 响应
        public new event ImportStateChangedEventHandle ImportStateChanged;

        /// <summary>
        /// With no subscribers the result is 0. With several, the multicast delegate returns the
        /// last handler's value, and the other two On methods behave the same way.
        /// </summary>
        protected virtual int OnImportStateChanged(DradarelBaiduVideoImportTask task, string stateDescription)
        {
            var handle = ImportStateChanged;
            return handle?.Invoke(task, stateDescription) ?? 0;
        }

        /// <summary>
        /// Requires a running WPF Application, because Application.Current.Dispatcher is read on
        /// every call. The state string is copied out of native memory with PtrToStringAnsi before
        /// any thread hop. The task is wrapped with addRef true so the handler's wrapper holds its
        /// own reference. On the UI thread the handler runs directly. Otherwise Dispatcher.Invoke
        /// runs it there synchronously, blocking the native thread until it finishes, and the boxed
        /// int is unboxed for the native caller.
        /// </summary>
        private int ImportStateChangedCallback(IntPtr task, IntPtr stateDescriptionPtr)
        {
            if(Application.Current.Dispatcher.CheckAccess())
            {
                string stateDescription = Marshal.PtrToStringAnsi(stateDescriptionPtr);
                var ret = OnImportStateChanged(new DradarelBaiduVideoImportTask(task, true), stateDescription);
                return ret;
            }
            else
            {
                string stateDescription = Marshal.PtrToStringAnsi(stateDescriptionPtr);
                int ret = (int)Application.Current.Dispatcher.Invoke(new ImportStateChangedEventHandle(OnImportStateChanged), new DradarelBaiduVideoImportTask(task, true), stateDescription);
                return ret;
            }
        }
        
        public new event ImportProgressChangedEventHandle ImportProgressChanged;

        protected virtual int OnImportProgressChanged(DradarelBaiduVideoImportTask task, float progress)
        {
            var handle = ImportProgressChanged;
            return handle?.Invoke(task, progress) ?? 0;
        }

        /// <summary>
        /// Uses the same dispatch as the state callback, and the float progress needs no
        /// conversion, so it is passed on as received.
        /// </summary>
        private int ImportProgressChangedCallback(IntPtr task, float progress)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                int ret = OnImportProgressChanged(new DradarelBaiduVideoImportTask(task, true), progress);
                return ret;
            }
            else
            {
                int ret = (int)Application.Current.Dispatcher.Invoke(new ImportProgressChangedEventHandle(OnImportProgressChanged), new DradarelBaiduVideoImportTask(task, true), progress);
                return ret;
            }
        }

        public new event ImportCompletedEventHandle ImportCompleted;

        protected virtual int OnImportCompleted(DradarelBaiduVideoImportTask task, bool suc, string errordescription)
        {
            var handle = ImportCompleted;
            return handle?.Invoke(task, suc, errordescription) ?? 0;
        }

        /// <summary>
        /// The error description is copied with PtrToStringAnsi, which gives null for a zero
        /// pointer, and the call is then dispatched like the other two callbacks.
        /// </summary>
        private int ImportCompletedCallback(IntPtr task, bool suc, IntPtr errordescriptionPtr)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                string errordescription = Marshal.PtrToStringAnsi(errordescriptionPtr);
                var ret = OnImportCompleted(new DradarelBaiduVideoImportTask(task, true), suc, errordescription);
                return ret;
            }
            else
            {
                string errordescription = Marshal.PtrToStringAnsi(errordescriptionPtr);
                int ret = (int)Application.Current.Dispatcher.Invoke(new ImportCompletedEventHandle(OnImportCompleted), new DradarelBaiduVideoImportTask(task, true), suc, errordescription);
                return ret;
            }
        }
        #endregion

        /// <summary>
        /// Both arguments must be non-null because Ptr() is called on each. Only their native
        /// pointers are passed, and the native status is returned as is.
        /// </summary>
        public int Init(DradarelHttpClient httpClient, DradarelCourseManager localCourseManager)
        {
            int ret = Init(this.BasePtr, httpClient.Ptr(), localCourseManager.Ptr());
            return ret;
        }

        public DradarelBaiduVideoImportTask CreateImportTask()
        {
            IntPtr ptr = CreateImportTask(this.BasePtr);
            // The task is wrapped with addRef false, taking over the reference CreateImportTask
            // returned, and a zero pointer gives null.
            return ptr == IntPtr.Zero ? null : new DradarelBaiduVideoImportTask(ptr);
        }

        public int Import(DradarelBaiduVideoImportTask task)
        {
            // task must be non-null because its Ptr() is read, and CancelImport has the same
            // requirement.
            int ret = Import(BasePtr, task.Ptr());
            return ret;
        }

        public int CancelImport(DradarelBaiduVideoImportTask task)
        {
            int ret = CancelImport(this.BasePtr, task.Ptr());
            return ret;
        }

        public void SetAppId(string appId)
        {
            // A null value returns without a native call and leaves the stored value unchanged,
            // and every setter below follows the same rule.
            if (appId == null)
            {
                return;
            }

            // The converter holds an ANSI copy of the string that is disposed when the using block
            // ends, so its pointer is valid only during the native call.
            using (var ptr = new Common.String2AnsiPtrConverter(appId))
            {
                SetAppId(this.BasePtr, ptr.Ptr());
            }
        }

        public string AppId()
        {
            IntPtr ptr = AppId(this.BasePtr);
            // PtrToStringAnsi copies the native string into a managed one and returns null when
            // the pointer is zero, and the other getters work the same way.
            return Marshal.PtrToStringAnsi(ptr);
        }

        public void SetAccessKey([MarshalAs(UnmanagedType.LPStr), In] string key)
        {
            if (key == null)
            {
                return;
            }

            using (var ptr = new Common.String2AnsiPtrConverter(key))
            {
                SetAccessKey(this.BasePtr, ptr.Ptr());
            }
        }

        public string AccessKey()
        {
            IntPtr ptr = AccessKey(this.BasePtr);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public void SetSecretKey([MarshalAs(UnmanagedType.LPStr), In] string key)
        {
            if (key == null)
            {
                return;
            }

            using (var ptr = new Common.String2AnsiPtrConverter(key))
            {
                SetSecretKey(this.BasePtr, ptr.Ptr());
            }
        }

        public string SecretKey()
        {
            IntPtr ptr = SecretKey(this.BasePtr);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public void SetBucket([MarshalAs(UnmanagedType.LPStr), In] string bucket)
        {
            if (bucket == null)
            {
                return;
            }

            using (var ptr = new Common.String2AnsiPtrConverter(bucket))
            {
                SetBucket(this.BasePtr, ptr.Ptr());
            }
        }

        public string Bucket()
        {
            IntPtr ptr = Bucket(this.BasePtr);
            return Marshal.PtrToStringAnsi(ptr);
        }

        public void SetMediaCloudApiUrl(string url)
        {
            if (url == null)
            {
                return;
            }

            using (var ptr = new Common.String2AnsiPtrConverter(url))
            {
                SetMediaCloudApiUrl(this.BasePtr, ptr.Ptr());
            }
        }

        public void SetBosUrl(string url)
        {
            if (url == null)
            {
                return;
            }

            using (var ptr = new Common.String2AnsiPtrConverter(url))
            {
                SetBosUrl(this.BasePtr, ptr.Ptr());
            }
        }

        public void SetTranscodePipeline(string pipeline)
        {
            if (pipeline == null)
            {
                return;
            }

            using (var ptr = new Common.String2AnsiPtrConverter(pipeline))
            {
                SetTranscodePipeline(this.BasePtr, ptr.Ptr());
            }
        }
    }
}

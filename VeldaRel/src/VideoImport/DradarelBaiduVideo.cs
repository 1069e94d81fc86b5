/*
 * Wraps a native video-import object from fc_baidu_video.dll behind a managed class that owns the
 * native handle in BasePtr. The default constructor registers three callbacks, through which
 * native code reports import state, progress and completion. Each callback copies native strings,
 * moves to the UI thread if needed and raises the matching public event. Callers configure the
 * object through Init and the string setters, create a task with CreateImportTask and start or
 * cancel it with Import and CancelImport. Dispose or the finalizer frees the native handle once.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger;
using VeldaRel.Log;
using System.Windows;

namespace VeldaRel.VideoImport
{
    public class DradarelBaiduVideo : DradarelRef, IDisposable
    {
        #region Import

        /// <summary>
        /// Sequential layout with 4-byte packing keeps the three delegate fields in declaration
        /// order for CreateBaiduVideo; each delegate is marshaled as a function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct DradarelBaiduVideoEvent
        {
            public InnerImportStateChangedEventHandle ImportStateChangedCallback;
            public InnerImportProgressChangedEventHandle ImportProgressChangedCallback;
            public InnerImportCompletedEventHandle ImportCompletedCallback;
        }

        public delegate int InnerImportStateChangedEventHandle(IntPtr task, IntPtr stateDescription);

        public delegate int InnerImportProgressChangedEventHandle(IntPtr task, float progress);

        /// <summary>
        /// The completion flag is marshaled as a single byte rather than as the default four-byte
        /// Win32 BOOL.
        /// </summary>
        public delegate int InnerImportCompletedEventHandle(IntPtr task, [MarshalAsAttribute(UnmanagedType.I1)] bool suc, IntPtr errorDescription);

        /// <summary>
        /// The handle is passed by ref so that the native call can write the new object's address
        /// into BasePtr.
        /// </summary>
        [DllImport("fc_baidu_video.dll")]
        static extern int CreateBaiduVideo(ref IntPtr video, DradarelBaiduVideoEvent sender);

        /// <summary>
        /// Also takes the handle by ref; Release zeroes BasePtr afterwards regardless.
        /// </summary>
        [DllImport("fc_baidu_video.dll")]
        static extern int ReleaseBaiduVideo(ref IntPtr video);

        [DllImport("fc_baidu_video.dll")]
        static extern int Init(IntPtr video, IntPtr httpClient, IntPtr localCourseManager);

        [DllImport("fc_baidu_video.dll")]
        static extern IntPtr CreateImportTask(IntPtr video);

        [DllImport("fc_baidu_video.dll")]
        static extern int Import(IntPtr video, IntPtr task);

        [DllImport("fc_baidu_video.dll")]
        static extern int CancelImport(IntPtr video, IntPtr task);

        [DllImport("fc_baidu_video.dll")]
        static extern void SetAppId(IntPtr video, IntPtr appId);

        [DllImport("fc_baidu_video.dll")]
        static extern IntPtr AppId(IntPtr video);

        [DllImport("fc_baidu_video.dll")]
        static extern void SetAccessKey(IntPtr video, IntPtr key);

        [DllImport("fc_baidu_video.dll")]
        static extern IntPtr AccessKey(IntPtr video);

        [DllImport("fc_baidu_video.dll")]
        static extern void SetSecretKey(IntPtr video, IntPtr key);

        [DllImport("fc_baidu_video.dll")]
        static extern IntPtr SecretKey(IntPtr video);

        [DllImport("fc_baidu_video.dll")]
        static extern void SetBucket(IntPtr video, IntPtr bucket);

        [DllImport("fc_baidu_video.dll")]
        static extern IntPtr Bucket(IntPtr video);

        [DllImport("fc_baidu_video.dll")]
        static extern void SetMediaCloudApiUrl(IntPtr video, IntPtr urlPtr);

        [DllImport("fc_baidu_video.dll")]
        static extern void SetBosUrl(IntPtr video, IntPtr urlPtr);

        [DllImport("fc_baidu_video.dll")]
        static extern void SetTranscodePipeline(IntPtr video, IntPtr pipelinePtr);

        bool _disposed;
        /// <summary>
        /// Holding the struct in a field keeps its three delegates reachable for as long as this
        /// object lives, so the collector doesn't free delegates that native code may still call.
        /// </summary>
        DradarelBaiduVideoEvent _event;

        public DradarelBaiduVideo()
        {
            Create();
        }

        /// <summary>
        /// Wraps an existing handle without registering callbacks, so this instance's import events
        /// are never raised from native code; Dispose still releases the handle.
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

        private void Dispose(bool disposing)
        {
            // The disposing branch is empty because there are no managed resources to free. The
            // native handle is released on both the Dispose and the finalizer paths, and _disposed
            // prevents a second release.
            if (!_disposed)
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
            // Zero means the handle was never created or is already released, so repeated calls do
            // nothing.
            if (BasePtr == IntPtr.Zero)
                return;
            ReleaseBaiduVideo(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelBaiduVideo()
        {
            Dispose(false);
        }

        void Create()
        {
            try
            {
                _event = new DradarelBaiduVideoEvent()
                {
                    ImportStateChangedCallback = new InnerImportStateChangedEventHandle(ImportStateChangedCallback),
                    ImportProgressChangedCallback = new InnerImportProgressChangedEventHandle(ImportProgressChangedCallback),
                    ImportCompletedCallback = new InnerImportCompletedEventHandle(ImportCompletedCallback)
                };

                // If this throws, for example when the DLL can't be loaded, the exception is
                // logged and BasePtr keeps its previous value.
                CreateBaiduVideo(ref BasePtr, _event);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public event ImportStateChangedEventHandle ImportStateChanged;
        protected virtual int OnImportStateChanged(DradarelBaiduVideoImportTask task, string stateDescription)
        {
            ImportStateChangedEventHandle handle = ImportStateChanged;
            if (handle != null) return handle(task, stateDescription);
            // With no subscribers, 0 is returned to native code.
            return 0;
        }
        int ImportStateChangedCallback(IntPtr task, IntPtr stateDescriptionPtr)
        {
            //直接回调，非UI线程
            if (App.Current.Dispatcher.CheckAccess())
            {
                // The native string is copied on the calling thread with PtrToStringAnsi, and a
                // zero pointer yields null.
                var value = Marshal.PtrToStringAnsi(stateDescriptionPtr);
                return OnImportStateChanged(new DradarelBaiduVideoImportTask(task, true), value);
            }
            else
            {
                var value = Marshal.PtrToStringAnsi(stateDescriptionPtr);
                // Native code may call from any thread; Dispatcher.Invoke runs the handler
                // synchronously on the UI thread, blocking the native thread until it returns, and
                // the handler's result becomes the callback's return value.
                return (int)App.Current.Dispatcher.Invoke(new ImportStateChangedEventHandle(OnImportStateChanged), new DradarelBaiduVideoImportTask(task, true), value);
            }
        }

        public event ImportProgressChangedEventHandle ImportProgressChanged;
        protected virtual int OnImportProgressChanged(DradarelBaiduVideoImportTask task, float progress)
        {
            ImportProgressChangedEventHandle handle = ImportProgressChanged;
            if (handle != null) return handle(task, progress);
            return 0;
        }

        /// <summary>
        /// Uses the same thread hand-off as ImportStateChangedCallback; the progress value is
        /// passed through unchanged.
        /// </summary>
        int ImportProgressChangedCallback(IntPtr task, float progress)
        {
            //直接回调，非UI线程
            if (App.Current.Dispatcher.CheckAccess())
                return OnImportProgressChanged(new DradarelBaiduVideoImportTask(task, true), progress);
            else
                return (int)App.Current.Dispatcher.Invoke(new ImportProgressChangedEventHandle(OnImportProgressChanged), new DradarelBaiduVideoImportTask(task, true), progress);
        }

        public event ImportCompletedEventHandle ImportCompleted;
        protected virtual int OnImportCompleted(DradarelBaiduVideoImportTask task, bool suc, string errordescription)
        {
            ImportCompletedEventHandle handle = ImportCompleted;
            if (handle != null) return handle(task, suc, errordescription);
            return 0;
        }
        /// <summary>
        /// Each callback wraps the native task pointer in a new object, so handlers receive a
        /// different wrapper from the one CreateImportTask returned.
        /// </summary>
        int ImportCompletedCallback(IntPtr task, bool suc, IntPtr errordescriptionPtr)
        {
            //直接回调，非UI线程
            if (App.Current.Dispatcher.CheckAccess())
            {
                var value = Marshal.PtrToStringAnsi(errordescriptionPtr);
                return OnImportCompleted(new DradarelBaiduVideoImportTask(task, true), suc, value);
            }
            else
            {
                var value = Marshal.PtrToStringAnsi(errordescriptionPtr);
                return (int)App.Current.Dispatcher.Invoke(new ImportCompletedEventHandle(OnImportCompleted), new DradarelBaiduVideoImportTask(task, true), suc, value);
            }
        }

        #region Commands

        public int Init(DradarelHttpClient httpClient, DradarelCourseManager localCourseManager)
        {
            // Passes the native handles of the HTTP client and the course manager, and returns the
            // native result code unchanged.
            var result = Init(BasePtr, httpClient.Ptr(), localCourseManager.Ptr());
            return result;
        }

        public DradarelBaiduVideoImportTask CreateImportTask()
        {
            var ptr = CreateImportTask(BasePtr);
            // A zero pointer from native code becomes null, so callers must check the result
            // before calling Import.
            return ptr == IntPtr.Zero ? null : new DradarelBaiduVideoImportTask(ptr, false);
        }
        public int Import(DradarelBaiduVideoImportTask task)
        {
            // task must be non-null, because Ptr() is called on it directly.
            var result = Import(BasePtr, task.Ptr());
            return result;
        }
        public int CancelImport(DradarelBaiduVideoImportTask task)
        {
            var result = CancelImport(BasePtr, task.Ptr());
            return result;
        }

        public void SetAppId(string appId)
        {
            // Null is ignored and leaves the native value unchanged; otherwise the string is
            // copied into a temporary ANSI buffer that is disposed as soon as the native call
            // returns.
            if (appId == null)
                return;

            using (var _tmp_converter = new String2AnsiPtrConverter(appId))
            {
                SetAppId(BasePtr, _tmp_converter.Ptr());
            }
        }

        public string AppId()
        {
            // The native string is copied into a managed string; a zero pointer yields null.
            var ptr = AppId(BasePtr);
            var appid = Marshal.PtrToStringAnsi(ptr);
            return appid;
        }

        public void SetAccessKey([In, MarshalAs(UnmanagedType.LPStr)] string key)
        {
            // Follows the same null rule and temporary ANSI buffer as SetAppId; the setters below
            // do the same.
            if (key == null)
                return;

            using (var _tmp_converter = new String2AnsiPtrConverter(key))
            {
                SetAccessKey(BasePtr, _tmp_converter.Ptr());
            }
        }

        public string AccessKey()
        {
            // Copies the native string in the same way as AppId; a zero pointer yields null.
            var ptr = AccessKey(BasePtr);
            var key = Marshal.PtrToStringAnsi(ptr);
            return key;
        }

        public void SetSecretKey([In, MarshalAs(UnmanagedType.LPStr)] string key)
        {
            if (key == null)
                return;

            using (var _tmp_converter = new String2AnsiPtrConverter(key))
            {
                SetSecretKey(BasePtr, _tmp_converter.Ptr());
            }
        }

        public string SecretKey()
        {
            var ptr = SecretKey(BasePtr);
            var key = Marshal.PtrToStringAnsi(ptr);
            return key;
        }

        public void SetBucket([In, MarshalAs(UnmanagedType.LPStr)] string bucket)
        {
            if (bucket == null)
                return;

            using (var _tmp_converter = new String2AnsiPtrConverter(bucket))
            {
                SetBucket(BasePtr, _tmp_converter.Ptr());
            }
        }

        public string Bucket()
        {
            var ptr = Bucket(BasePtr);
            var key = Marshal.PtrToStringAnsi(ptr);
            return key;
        }

        public void SetMediaCloudApiUrl(string url)
        {
            if (url == null)
                return;

            using (var _tmp_converter = new String2AnsiPtrConverter(url))
            {
                SetMediaCloudApiUrl(BasePtr, _tmp_converter.Ptr());
            }
        }

        public void SetBosUrl(string url)
        {
            if (url == null)
                return;

            using (var _tmp_converter = new String2AnsiPtrConverter(url))
            {
                SetBosUrl(BasePtr, _tmp_converter.Ptr());
            }
        }

        public void SetTranscodePipeline(string pipeline)
        {
            if (pipeline == null)
                return;

            using (var _tmp_converter = new String2AnsiPtrConverter(pipeline))
            {
                SetTranscodePipeline(BasePtr, _tmp_converter.Ptr());
            }
        }

        #endregion
        #endregion
    }
}

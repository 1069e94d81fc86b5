/*
 * Owns a native downloader from fc_downloader.dll and turns its callbacks into .NET events.
 * Instance creates the shared downloader on first use and initializes it with the cloud download
 * path. Create registers four callbacks that native code calls for overwrite checks, file fetches,
 * progress and completion. The overwrite, progress and completion callbacks move to the WPF
 * dispatcher thread, each wrapping the raw task pointer in a new referenced DradarelDownloadTask.
 * File fetches run an HTTP download on the calling thread. The Create*Task factories make a native
 * task of one type, wrap it in the matching typed class and Init it with its manager.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.ViewModel.Account;
using VeldaRel.Common.Const;
namespace VeldaRel.Bridger.Download
{
    using System.Net;
    using System.Windows;

    using VeldaRel.Log;

    public class DradarelDownloader : DradarelRef,IDisposable
    {
        /// <summary>
        /// Shared instance returned by Instance; null until the first call.
        /// </summary>
        private static DradarelDownloader _downloader = null;
        private bool _disposed = false;
        /// <summary>
        /// Holding the struct in a field keeps the four delegates referenced for this object's
        /// lifetime, so the garbage collector cannot collect them while native code may still call
        /// them.
        /// </summary>
        private DradarelCloudCourseDownloaderEvent _downloaderEvent;
        /// <summary>
        /// Sequential layout, Pack = 4 and field order set the layout native code reads; reordering
        /// the fields changes which callback native code invokes for each event.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct DradarelCloudCourseDownloaderEvent
        {
            public DownloadOverwriteEventHandle DownloadOverwriteCallback;
            public DownloadFileEventHandle DownloadFileCallback;
            public DownloadProgressEventHandle DownloadProgressCallback;
            public DownloadCompletedEventHandle DownloadCompletedCallback;
        }

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int CreateDownloader(ref IntPtr downloader, DradarelCloudCourseDownloaderEvent sender);
        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseDownloader(ref IntPtr downloader);

        /// <summary>
        /// Only creates the native downloader; Init is called by Instance, not here, so an object
        /// built directly with new is never initialized.
        /// </summary>
        public DradarelDownloader()
        {
            Create();
        }

        /// <summary>
        /// The first call creates and initializes the downloader with
        /// SitePathConst.CloudDownloaderPath; later calls return the same object, and Init's status
        /// code is not kept.
        /// </summary>
        public static DradarelDownloader Instance()
        {
            if (_downloader == null)
            {
                _downloader = new DradarelDownloader();
                _downloader.Init(SitePathConst.CloudDownloaderPath);
            }

            return _downloader;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Release managed
                }

                // Release unmanaged
                Release();
                // Set decontructed to true
                this._disposed = true;
            }
        }
        private void Release()
        {
            if (BasePtr != IntPtr.Zero)
            {
                // The pointer goes by ref; BasePtr is still zeroed afterwards, so a repeated
                // Release does nothing.
                ReleaseDownloader(ref BasePtr);
                BasePtr = System.IntPtr.Zero;
            }
        }
        ~DradarelDownloader()
        {
            this.Dispose(false);
        }

        private void Create()
        {
            try
            {
                _downloaderEvent = new DradarelCloudCourseDownloaderEvent
                {
                    DownloadOverwriteCallback = new DownloadOverwriteEventHandle(DownloadOverwriteCallback),
                    DownloadFileCallback = new DownloadFileEventHandle(DownloadFileCallback),
                    DownloadProgressCallback = new DownloadProgressEventHandle(DownloadProgressCallback),
                    DownloadCompletedCallback = new DownloadCompletedEventHandle(DownloadCompletedCallback)
                };
                // The delegates are built from this instance's methods, so every callback raises
                // events on this object.
                CreateDownloader(ref BasePtr, _downloaderEvent);
            }
            catch (Exception excp)
            {
                // Any exception, such as a failure to load fc_downloader.dll, is only logged, and
                // the constructor still returns normally.
                LogHelper.WriteException(excp);
            }
        }

        public event TaskDownloadOverwriteEventHandle DownloadOverwrite;
        /// <summary>
        /// Returns the handler's result, or 0 when nothing is subscribed; with several subscribers
        /// the multicast delegate returns the last handler's value.
        /// </summary>
        protected virtual int OnDownloadOverwrite(DradarelDownloadTask task)
        {
            var handler = DownloadOverwrite;
            if (handler != null)
            {
                return handler(task);
            }

            return 0;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int DownloadOverwriteEventHandle(IntPtr task);
        /// <summary>
        /// Runs the handler directly when already on the UI thread; otherwise the call goes through
        /// the dispatcher.
        /// </summary>
        private int DownloadOverwriteCallback(IntPtr task)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // addRef true gives each callback wrapper its own native reference, released when
                // that wrapper is disposed or finalized.
                return OnDownloadOverwrite(new DradarelDownloadTask(task, true));
            }
            else
            {
                // Invoke is synchronous, so the native thread waits until the UI handler returns;
                // the boxed result is then cast back to int for native code.
                return (int)Application.Current.Dispatcher.Invoke(new TaskDownloadOverwriteEventHandle(OnDownloadOverwrite), new DradarelDownloadTask(task, true));
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int DownloadFileEventHandle(IntPtr task, IntPtr url, IntPtr fileName);
        /// <summary>
        /// Not dispatched: the download runs on whichever thread native code calls from, blocking
        /// it until the file is written or an error occurs.
        /// </summary>
        private int DownloadFileCallback(IntPtr task, IntPtr urlPtr, IntPtr fileNamePtr)
        {
            // A null pointer gives a null string; a null url makes the callback return -1 without
            // any request.
            var url = Marshal.PtrToStringAnsi(urlPtr);
            var fileName = Marshal.PtrToStringAnsi(fileNamePtr);
            try
            {
                if (url != null)
                {
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    // HttpWebRequest.Timeout is in milliseconds.
                    httpWebRequest.Timeout = SiteConst.DownQuestionTimeout;
                    httpWebRequest.KeepAlive = false;
                    // GetResponse throws WebException on timeouts and non-success HTTP statuses,
                    // which leads to the catch block and a return of -1.
                    var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var st = httpWebResponse.GetResponseStream())
                    {
                        // FileMode.Create overwrites any existing file at fileName.
                        using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                        {
                            // Copies the response in chunks of up to 1024 bytes; for example, 2500
                            // bytes arriving in full reads are written as 1024, 1024 and 452, then
                            // Read returns 0 and the loop ends.
                            var buffer = new byte[1024];
                            if (st != null)
                            {
                                var size = st.Read(buffer, 0, buffer.Length);
                                while (size > 0)
                                {
                                    fs.Write(buffer, 0, size);
                                    size = st.Read(buffer, 0, buffer.Length);
                                }
                            }

                            if (st != null)
                            {
                                st.Close();
                            }

                            fs.Close();
                        }
                    }
                }
                else
                {
                    return -1;
                }

                // 0 tells native code the file was saved.
                return 0;
            }
            catch (Exception excp)
            {
                // For a WebException the status is logged first; then the exception and the
                // failing url are logged.
                var we = excp as WebException;
                if (we != null)
                {
                    LogHelper.Write(string.Format("WebException Status:{0}", we.Status));
                }
            
                LogHelper.WriteException(excp);
                LogHelper.Write(string.Format("DownloadFileCallback Exception url:{0}", url));
                return -1;
            }
        }

        public event TaskDownloadProgressEventHandle DownloadProgress;
        /// <summary>
        /// With no subscribers the progress report is dropped.
        /// </summary>
        protected virtual void OnDownloadProgress(DradarelDownloadTask task, float progress)
        {
            var handler = DownloadProgress;
            if (handler != null)
            {
                handler(task, progress);
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DownloadProgressEventHandle(IntPtr task, float progress);
        /// <summary>
        /// Off the UI thread, BeginInvoke queues the handler and returns at once, so native code
        /// continues before the handler runs.
        /// </summary>
        private void DownloadProgressCallback(IntPtr task, float progress)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnDownloadProgress(new DradarelDownloadTask(task, true), progress);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new TaskDownloadProgressEventHandle(OnDownloadProgress), new DradarelDownloadTask(task, true), progress);
            }
        }

        public event TaskDownloadCompletedEventHandle DownloadCompleted;
        protected virtual void OnDownloadCompleted(DradarelDownloadTask task, bool suc, string errordescription)
        {
            var handler = DownloadCompleted;
            if (handler != null)
            {
                handler(task, suc, errordescription);
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DownloadCompletedEventHandle(IntPtr task, [MarshalAs(UnmanagedType.I1)] bool suc, IntPtr errorDescription);
        /// <summary>
        /// Each branch logs the task type through an extra referenced wrapper before raising the
        /// event.
        /// </summary>
        private void DownloadCompletedCallback(IntPtr task, [MarshalAs(UnmanagedType.I1)] bool suc, IntPtr errorDescriptionPtr)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Read into a managed string before the handler runs, so the handler never reads
                // errorDescriptionPtr.
                var errorDescription = Marshal.PtrToStringAnsi(errorDescriptionPtr);
                LogHelper.Write(string.Format("DownloadCompletedCallback1 TaskType:{0}", new DradarelDownloadTask(task, true).TaskType()));
                OnDownloadCompleted(new DradarelDownloadTask(task, true), suc, errorDescription);
            }
            else
            {
                LogHelper.Write(string.Format("DownloadCompletedCallback2 TaskType:{0}", new DradarelDownloadTask(task, true).TaskType()));
                // The description is read from native memory here, on the native thread, before
                // the handler is queued with BeginInvoke.
                Application.Current.Dispatcher.BeginInvoke(new TaskDownloadCompletedEventHandle(OnDownloadCompleted), new DradarelDownloadTask(task, true), suc, Marshal.PtrToStringAnsi(errorDescriptionPtr));
            }
        }

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int Init(IntPtr downloader, [MarshalAs(UnmanagedType.LPStr), In] string downloaderPath);
        /// <summary>
        /// Forwards to the native Init with this downloader's pointer and returns its status code.
        /// </summary>
        public int Init([MarshalAs(UnmanagedType.LPStr), In] string downloaderPath)
        {
            var result = Init(BasePtr, downloaderPath);
            return result;
        }

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CreateTask(IntPtr downloader, DradarelDownloadTaskType type);
        /// <summary>
        /// Returns null when native code gives a zero pointer; otherwise it wraps the pointer with
        /// addRef false.
        /// </summary>
        public DradarelDownloadTask CreateTask(DradarelDownloadTaskType type)
        {
            var taskPtr = CreateTask(BasePtr, type);
            if (taskPtr == IntPtr.Zero)
                return null;
            return new DradarelDownloadTask(taskPtr);
        }

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int StartDownload(IntPtr downloader, IntPtr task);
        /// <summary>
        /// Passes both native pointers; the task must come from one of the Create*Task factories of
        /// this downloader.
        /// </summary>
        public int StartDownload(DradarelDownloadTask task)
        {
            return StartDownload(BasePtr, task.Ptr());
        }

        [DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int CancelDownload(IntPtr downloader, IntPtr task);
        public int CancelDownload(DradarelDownloadTask task)
        {
            return CancelDownload(BasePtr, task.Ptr());
        }

        /// <summary>
        /// Each typed factory follows one pattern: create a native task of its type, wrap the
        /// pointer again with addRef true in the typed class, then Init it with its manager. Here
        /// the managers are the app's local course manager and the ext-info singleton.
        /// </summary>
        public DradarelCourseDownloadTask CreateCourseTask()
        {
            var task = CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeCourse);
            if (task == null)
                return null;
            var courseTask = new DradarelCourseDownloadTask(task.Ptr(), true);
            courseTask.Init(App.LocalDradarelCourseManager(), ExtInfo.DradarelCourseExtInfoManager.Instance());
            return courseTask;
        }
        /// <summary>
        /// The question manager comes from the caller rather than from a singleton.
        /// </summary>
        public DradarelQuestionDownloadTask CreateQuestionTask(DradarelQuestionManager manager)
        {
            var task = CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion);
            if (task == null)
                return null;
            var questionTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            questionTask.Init(manager);
            return questionTask;
        }

        public DradarelCourseExtInfoDownloadTask CreateExtInfoTask()
        {
            var task = CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeCourseExtInfo);
            if (task == null)
                return null;
            var extInfoTask = new DradarelCourseExtInfoDownloadTask(task.Ptr(), true);
            extInfoTask.Init(ExtInfo.DradarelCourseExtInfoManager.Instance());
            return extInfoTask;
        }

        /// <summary>
        /// The answer-package manager comes from the caller, as with question tasks.
        /// </summary>
        public DradarelAnswerPackageDownloadTask CreateAnswerPackageTask(DradarelAnswerPackageManager manager)
        {
            var task = CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage);
            if (task == null)
                return null;
            var answerPackageTask = new DradarelAnswerPackageDownloadTask(task.Ptr(), true);
            answerPackageTask.Init(manager);
            return answerPackageTask;
        }

        /// <summary>
        /// Uses the DradarelMarkingPackageManager singleton.
        /// </summary>
        public DradarelMarkingPackageDownloadTask CreateMarkingPackageTask()
        {
            var task = CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeMarkingPackage);
            if (task == null)
                return null;
            var markingPackageTask = new DradarelMarkingPackageDownloadTask(task.Ptr(), true);
            markingPackageTask.Init(DradarelMarkingPackageManager.Instance());
            return markingPackageTask;
        }

        /// <summary>
        /// Shared by the attachment and plan-design factories; the output path and server file name
        /// are handed to Init along with the general file manager singleton.
        /// </summary>
        private DradarelGeneralFileDownloadTask CreateGeneralFileTask(string outputPath, string fileName)
        {
            var task = CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeGeneralFile);
            if (task == null)
                return null;
            var generalFileTask = new DradarelGeneralFileDownloadTask(task.Ptr(), true);
            generalFileTask.Init(ExtInfo.DradarelGeneralFileManager.Instance(), outputPath, fileName);
            return generalFileTask;
        }

        /// <summary>
        /// 附件
        /// </summary>
        /// <param name="fileName">服务器端文件路径</param>
        /// <returns></returns>
        public DradarelGeneralFileDownloadTask CreateAttatchmentFileTask(string outputPath, string fileName)
        {
            // The caller chooses the output folder.
            var generalFileTask = CreateGeneralFileTask(outputPath, fileName);
            return generalFileTask;
        }

        /// <summary>
        /// 课件资源设计
        /// </summary>
        /// <param name="fileName">服务器端文件路径</param>
        /// <returns></returns>
        public DradarelGeneralFileDownloadTask CreatePlanDesignFileTask(string fileName)
        {
            // Always saves under SitePathConst.ResourceDownloaderPath.
            var generalFileTask = CreateGeneralFileTask(SitePathConst.ResourceDownloaderPath, fileName);
            return generalFileTask;
        }

        /// <summary>
        /// Activity tasks use the manager passed in by the caller.
        /// </summary>
        public DradarelActivityDownloadTask CreateActivityTask(Activity.DradarelActivityManager manager)
        {
            var task = CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeActivity);
            if (task == null)
                return null;
            var extInfoTask = new DradarelActivityDownloadTask(task.Ptr(), true);
            extInfoTask.Init(manager);
            return extInfoTask;
        }

    }

    /// <summary>
    /// Managed signatures for the public events; the overwrite handler's int becomes the value
    /// returned to native code.
    /// </summary>
    public delegate int TaskDownloadOverwriteEventHandle(DradarelDownloadTask task);

    public delegate void TaskDownloadProgressEventHandle(DradarelDownloadTask task, float progress);

    public delegate void TaskDownloadCompletedEventHandle(DradarelDownloadTask task, bool suc, string errordescription);
}

/*
 * Wraps a native course downloader from fc_course_downloader.dll in a managed, disposable object.
 * The constructor creates the native handle and registers two managed callbacks. Init then points
 * the handle at a download directory and a course manager's native handle, Append queues a data
 * package, and StartDownload and PauseDownload control the transfer. Native callbacks arrive as
 * raw string pointers, which are decoded and raised again as the DownloadFile and
 * CourseDownloadCompleted events. Disposal pauses the download and then releases the native
 * handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using VeldaRel.Log;
using VeldaRel.Common;

namespace VeldaRel.Bridger
{
    public class DradarelCourseDownloader : IDisposable
    {
        /// <summary>
        /// Callback shape seen by native code: both arguments are read as ANSI strings, and the
        /// returned integer goes straight back to the native side.
        /// </summary>
        public delegate Int32 InnerCourseDownloadFileEventHandle(IntPtr url, IntPtr fileName);
        /// <summary>
        /// The success flag is marshalled as a one-byte boolean. CourseDownloadCompletedCallback
        /// reads url and errorDescription as ANSI and name as UTF-8.
        /// </summary>
        public delegate void InnerCourseDownloadCompletedEventHandle(IntPtr url, IntPtr name,
            [MarshalAs(UnmanagedType.I1)] bool suc, IntPtr errorDescription);

        /// <summary>
        /// Passed by value to CreateCourseDownloader. With sequential layout and 4-byte packing,
        /// the two delegate fields are marshalled as function pointers in declaration order, so
        /// swapping them changes which native slot each callback fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct DradarelCourseDownloaderEvent
        {
            public InnerCourseDownloadFileEventHandle DownloadFileCallback;
            public InnerCourseDownloadCompletedEventHandle DownloadCompletedCallback;
        }

        /// <summary>
        /// Set once Dispose has run, so a second Dispose or the finalizer skips Release.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Native downloader handle. It is zero until CreateCourseDownloader fills it and zero
        /// again after Release, and every wrapper method passes it on without checking.
        /// </summary>
        private IntPtr _downloaderIntPtr = IntPtr.Zero;
        /// <summary>
        /// Holds the delegate instances given to native code, so they stay reachable as long as
        /// this object does. If only a temporary struct held them, they could be garbage-collected
        /// while native code can still call them.
        /// </summary>
        private DradarelCourseDownloaderEvent _downloaderEvent;

        #region NATIVE_METHOD

        [DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 CreateCourseDownloader(ref IntPtr downloader, DradarelCourseDownloaderEvent sender);

        [DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ReleaseCourseDownloader(ref IntPtr downloader);

        [DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Init(IntPtr downloader, IntPtr path, IntPtr courseManager);

        /// <summary>
        /// The info struct is passed by reference, and its name and guid are already UTF-8 pointers
        /// built by the public Append.
        /// </summary>
        [DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Append(IntPtr downloader, IntPtr dataZipUrl, ref DradarelInnerCacheCourseInfo info);

        [DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 PauseDownload(IntPtr downloader);

        [DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 StartDownload(IntPtr downloader);

        #endregion

        #region DRADAREL_FUNCTION

        public DradarelCourseDownloader()
        {
            Create();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the explicit path and the finalizer path call Release, because the handle is
        /// unmanaged. The disposing branch has no managed members to free.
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

        private void Release()
        {
            // This guard makes Release safe to repeat, and it also covers a Create that left the
            // handle at zero.
            if (_downloaderIntPtr == IntPtr.Zero) return;

            //下载过程中删除下载器，会导致主程序崩溃
            PauseDownload();
            // The handle is passed by reference so the native side can write to the caller's
            // field. The field is zeroed afterwards in any case.
            ReleaseCourseDownloader(ref _downloaderIntPtr);
            _downloaderIntPtr = IntPtr.Zero;
        }

        ~DradarelCourseDownloader()
        {
            Dispose(false);
        }

        /// <summary>
        /// Exposes the raw handle. It is zero before creation succeeds and after disposal.
        /// </summary>
        public IntPtr Ptr()
        {
            return _downloaderIntPtr;
        }

        private void Create()
        {
            try
            {
                // The delegates are stored in the field before the native call, so the callbacks
                // stay reachable while native code holds them.
                _downloaderEvent = new DradarelCourseDownloaderEvent
                {
                    DownloadFileCallback = DownloadFileCallback, 
                    DownloadCompletedCallback = CourseDownloadCompletedCallback
                };
                CreateCourseDownloader(ref _downloaderIntPtr, _downloaderEvent);
            }
            catch (Exception ex)
            {
                // Failures, such as a missing DLL, are only logged. Construction still completes,
                // and later calls then pass whatever handle was reached, normally zero.
                LogHelper.WriteException(ex);
            }
        }

        public event CourseDownloadFileEventHandle DownloadFile;
        protected virtual Int32 OnDownloadFile(string url, string filename)
        {
            var handle = DownloadFile;
            // When nothing is subscribed, the native side receives -1.
            return handle != null ? handle(url, filename) : -1;
        }
        private Int32 DownloadFileCallback(IntPtr urlPtr, IntPtr fileNamePtr)
        {
            var url = Marshal.PtrToStringAnsi(urlPtr);
            var filename = Marshal.PtrToStringAnsi(fileNamePtr);
            return OnDownloadFile(url, filename);
        }
        
        public event CourseDownloadCompletedEventHandle CourseDownloadCompleted;
        protected virtual void OnCourseDownloadCompleted(string url, string name, bool suc, string errorDescription)
        {
            var handle = CourseDownloadCompleted;
            if (handle != null) handle(url, name, suc, errorDescription);
        }

        private void CourseDownloadCompletedCallback(IntPtr urlPtr, IntPtr namePtr,
            [MarshalAs(UnmanagedType.I1)] bool suc, IntPtr errorDescriptionPtr)
        {
            var url = Marshal.PtrToStringAnsi(urlPtr);
            // Only the name is decoded as UTF-8; the URL and the error text are decoded as ANSI.
            // This matches the public Append, which sends the URL as ANSI and the name as UTF-8.
            var name = DradarelStringConverter.Utf8IntPtrToUnicodeString(namePtr);
            var errorDescription = Marshal.PtrToStringAnsi(errorDescriptionPtr);
            OnCourseDownloadCompleted(url, name, suc, errorDescription);
        }

        /// <summary>
        /// 带下载的数据包，都需要保存在某个目录下面，指向该目录
        /// </summary>
        /// <param name="path"></param>
        /// <param name="manager"></param>
        /// <returns></returns>
        public Int32 Init(string path, DradarelCourseManager manager)
        {
            // CreateDirectory also creates any missing parent folders, so the native Init receives
            // an existing directory.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var pathPtr = Marshal.StringToHGlobalAnsi(path);
            // manager must be non-null, because its native handle is read and passed through
            // unchanged. The native status code is returned as-is.
            var ret = Init(_downloaderIntPtr, pathPtr, manager.Ptr());
            return ret;
        }

        /// <summary>
        /// 根据WktCacheCourseInfo信息，构建一个下载器
        /// </summary>
        /// <param name="dataZipUrl"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public Int32 Append([In, MarshalAs(UnmanagedType.LPStr)] string dataZipUrl, ref DradarelCacheCourseInfo info)
        {
            // The URL is sent as ANSI, while name and guid are converted to UTF-8. The converters
            // are created first so their pointers can be copied into the inner struct.
            var ptr = Marshal.StringToHGlobalAnsi(dataZipUrl);
            var ptr1 = new String2Utf8PtrConverter(info.name);
            var ptr2 = new String2Utf8PtrConverter(info.guid);
            // content_version, course_id and class_id are copied unchanged; only the two string
            // fields change form.
            var inner = new DradarelInnerCacheCourseInfo
            {
                content_version = info.content_version, 
                name = ptr1.Ptr(), 
                guid = ptr2.Ptr(), 
                course_id = info.course_id,
                class_id = info.class_id
            };
            var ret = Append(_downloaderIntPtr, ptr, ref inner);
            return ret;
        }

        /// <summary>
        /// 暂停下载
        /// </summary>
        /// <returns></returns>
        public Int32 PauseDownload()
        {
            // Returns the native status code unchanged. Release calls this method before it frees
            // the handle.
            var ret = PauseDownload(_downloaderIntPtr);
            return ret;
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <returns></returns>
        public Int32 StartDownload()
        {
            // Uses the same handle as PauseDownload and returns the native status code unchanged.
            var ret = StartDownload(_downloaderIntPtr);
            return ret;
        }

        #endregion
    };
}

/*
 * Wraps a native course downloader from fc_course_downloader.dll and exposes one shared instance
 * to the rest of the app. Instance() creates the native object, initializes it with the course
 * download directory and the cached course manager, and subscribes two static handlers. The native
 * side calls back through two delegates: one asks managed code to fetch a URL into a local file,
 * and the other reports that a course has finished or failed. Each callback converts the native
 * string pointers and raises a managed event. FinalRelease disposes the shared instance, which
 * pauses the native downloader and then frees it.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Common.Other;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using VeldaRel.Log;
using VeldaRel.Common.Const;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Bridger.Download
{
	public class DradarelCourseDownloader : IDisposable
	{
		/// <summary>
		/// Sequential layout with 4-byte packing makes this struct match the callback table passed
		/// by value to CreateCourseDownloader, so the two fields must stay in this order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct DradarelCourseDownloaderEvent
		{
			public InnerCourseDownloadFileEventHandle DownloadFileCallback;
			public InnerCourseDownloadCompletedEventHandle DownloadCompletedCallback;
		};

        /// <summary>
        /// The success flag is marshalled as a single byte, and the strings arrive as raw pointers
        /// that CourseDownloadCompletedCallback decodes.
        /// </summary>
        public delegate void InnerCourseDownloadCompletedEventHandle(IntPtr url, IntPtr name,
                [MarshalAs(UnmanagedType.I1)]bool suc, IntPtr errorDescription);
		/// <summary>
		/// The returned Int32 is whatever OnDownloadFile produces; with the static handler that is
		/// 0 on success and -1 on failure.
		/// </summary>
		public delegate Int32 InnerCourseDownloadFileEventHandle(IntPtr url, IntPtr fileName);

		[DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 CreateCourseDownloader(ref IntPtr downloader, DradarelCourseDownloaderEvent sender);
		[DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 ReleaseCourseDownloader(ref IntPtr downloader);
		
		[DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 Init(IntPtr downloader, IntPtr path, IntPtr courseManager);
		[DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 Append(IntPtr downloader, IntPtr dataZipUrl, ref DradarelInnerCacheCourseInfo info);
		[DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 PauseDownload(IntPtr downloader);
		[DllImport("fc_course_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 StartDownload(IntPtr downloader);

		/// <summary>
		/// On the first call this builds the native downloader, lets Init create the download
		/// directory, and attaches the static handlers; later calls return the same object until
		/// FinalRelease clears the field.
		/// </summary>
		public static DradarelCourseDownloader Instance()
        {
            if (_downloader == null)
            {
                _downloader = new DradarelCourseDownloader();
                _downloader.Init(SitePathConst.CourseDownloadPath, App.CacheDradarelCourseManager());
                _downloader.DownloadFile += CourseDownloader_DownloadFile;
                _downloader.CourseDownloadCompleted += CourseDownloader_CourseDownloadCompleted;
            }

            return _downloader;
        }

		/// <summary>
		/// Once the field is cleared, the next Instance() call builds a fresh native downloader.
		/// </summary>
		public static void FinalRelease()
		{
			if (_downloader != null)
			{
				_downloader.Dispose();
				_downloader = null;
			}
		}

        /// <summary>
        /// Zero means there is no native object, either because creation failed in Create or
        /// because Release has already run.
        /// </summary>
        private IntPtr _downloaderIntPtr = IntPtr.Zero;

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
		/// Release runs both on an explicit Dispose and from the finalizer, because the native
		/// handle is unmanaged either way; the _disposed flag makes repeat calls skip it.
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
			if (_downloaderIntPtr == IntPtr.Zero) return;

			// Downloads are paused before the native object is released, and the pointer is then
			// zeroed so that a second Release returns early.
			PauseDownload();
			ReleaseCourseDownloader(ref _downloaderIntPtr);
			_downloaderIntPtr = IntPtr.Zero;
		}

		~DradarelCourseDownloader()
		{
			Dispose(false);
		}

		/// <summary>
		/// Other code receives the raw native handle here; it is Zero after release or after a
		/// failed Create.
		/// </summary>
		public IntPtr Ptr()
		{
			return _downloaderIntPtr;
		}

        private void Create()
        {
			try
			{
				// The delegates are stored in the _downloaderEvent field before the struct is
				// passed, which keeps them reachable for as long as this wrapper lives and native
				// code may call them. Any exception, such as the DLL failing to load, is logged
				// and leaves the handle Zero.
				_downloaderEvent.DownloadFileCallback = DownloadFileCallback;
				_downloaderEvent.DownloadCompletedCallback = CourseDownloadCompletedCallback;
				CreateCourseDownloader(ref _downloaderIntPtr, _downloaderEvent);
			}
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

		private static DradarelCourseDownloader _downloader;

		private bool _disposed;
        private DradarelCourseDownloaderEvent _downloaderEvent;

		public event CourseDownloadFileEventHandle DownloadFile;         //定义一个事件
		/// <summary>
		/// When no handler is attached this returns -1, so the native side sees a failure. If
		/// several handlers are attached, C# returns only the last one's result.
		/// </summary>
		protected virtual int OnDownloadFile(string url, string filename)//通知外部处理事件的虚函数
		{
            if (DownloadFile != null)
                return DownloadFile(url, filename); //有事件发生了，告诉外部是谁来啦

            return -1;
		}
		private Int32 DownloadFileCallback(IntPtr urlPtr, IntPtr fileNamePtr)
		{
			// Both strings are decoded as ANSI.
			string url = Marshal.PtrToStringAnsi(urlPtr);
			string fileName = Marshal.PtrToStringAnsi(fileNamePtr);
			return OnDownloadFile(url, fileName);// 调用虚函数，处理事件
		}

		public event CourseDownloadCompletedEventHandle CourseDownloadCompleted;

        protected virtual void OnCourseDownloadCompleted(string url, string name, bool suc, string errorDescription)
        {
            if (CourseDownloadCompleted != null)
                CourseDownloadCompleted(url, name, suc, errorDescription);
        }

        private void CourseDownloadCompletedCallback(IntPtr urlPtr, IntPtr namePtr,
                [MarshalAs(UnmanagedType.I1)]bool suc, IntPtr errorDescriptionPtr)
        {
			string url = Marshal.PtrToStringAnsi(urlPtr);
			// The course name is decoded as UTF-8, matching how Append sends info.name, while the
			// URL and error text are decoded as ANSI.
			string name = DradarelStringConverter.Utf8IntPtrToUnicodeString(namePtr);
			string errorDescription = Marshal.PtrToStringAnsi(errorDescriptionPtr);
            OnCourseDownloadCompleted(url, name, suc, errorDescription);
        }

		/// <summary>
		/// The directory is created first so that the native side receives a path that exists. The
		/// path is passed as an ANSI HGlobal string, and the native status code is returned
		/// unchanged.
		/// </summary>
		public Int32 Init(string path, DradarelCourseManager manager)
		{
			if (!System.IO.Directory.Exists(path))
			{
				System.IO.Directory.CreateDirectory(path);
			}

			IntPtr pathPtr = Marshal.StringToHGlobalAnsi(path);
			var ret = Init(_downloaderIntPtr, pathPtr, manager.Ptr());
			return ret;
		}
		/// <summary>
		/// Copies the managed course info into the inner struct. The name and guid become UTF-8
		/// pointers and the version, course and class ids are copied as they are. The URL goes as
		/// ANSI, and the native result is returned.
		/// </summary>
		public Int32 Append([In][MarshalAs(UnmanagedType.LPStr)] string dataZipUrl, ref DradarelCacheCourseInfo info)
		{
			IntPtr dataZipUrlPtr = Marshal.StringToHGlobalAnsi(dataZipUrl);
			String2Utf8PtrConverter nameConverter = new String2Utf8PtrConverter(info.name);
			String2Utf8PtrConverter guidConverter = new String2Utf8PtrConverter(info.guid);
			DradarelInnerCacheCourseInfo innerInfo = new DradarelInnerCacheCourseInfo();
			innerInfo.content_version = info.content_version;
			innerInfo.name = nameConverter.Ptr();
			innerInfo.guid = guidConverter.Ptr();
			innerInfo.course_id = info.course_id;
			innerInfo.class_id = info.class_id;
			var ret = Append(_downloaderIntPtr, dataZipUrlPtr, ref innerInfo);
			return ret;
		}
		/// <summary>
		/// Thin pass-throughs to the native calls that return its status code; Release also uses
		/// PauseDownload.
		/// </summary>
		public Int32 PauseDownload()
		{
			var ret = PauseDownload(_downloaderIntPtr);
			return ret;
		}
		public Int32 StartDownload()
		{
			var ret = StartDownload(_downloaderIntPtr);
			return ret;
		}

		/// <summary>
		/// Fetches one file for the native downloader with a GET request and keep-alive turned off.
		/// The response body is streamed into fileName in 1024-byte chunks, and FileMode.Create
		/// overwrites an existing file. Returns 0 on success; any exception is logged and yields
		/// -1.
		/// </summary>
		private static Int32 CourseDownloader_DownloadFile(string url, string fileName)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = false;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (Stream stream = response.GetResponseStream())
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    {
                        byte[] _buffer = new byte[1024];
                        if (stream != null)
                        {
                            int len = stream.Read(_buffer, 0, _buffer.Length);
                            while (len > 0)
                            {
                                fs.Write(_buffer, 0, len);
                                len = stream.Read(_buffer, 0, _buffer.Length);
                            }
                        }
                        if (stream != null) stream.Close();
                        fs.Close();
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return -1;
            }
        }

        /// <summary>
        /// The toast is queued on the WPF application dispatcher with BeginInvoke, so callers do
        /// not wait for it. It shows either the failure text with the reason, or the completion
        /// text.
        /// </summary>
        private static void CourseDownloader_CourseDownloadCompleted(string url, string name, bool suc, string errorDescription)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (!suc)
                {
                    Toaster.Toast(name + "下载失败；原因：" + errorDescription,
                        null, false, 0, 0, PlacementMode.Center, 2000);
                }
                else
                {
                    Toaster.Toast(name + "下载完成",
                        null, false, 0, 0, PlacementMode.Center, 2000);
                }
            }));
        }
	}

	/// <summary>
	/// Returns 0 when the file was fetched, -1 when it failed.
	/// </summary>
	public delegate Int32 CourseDownloadFileEventHandle(string url, string fileName);

	/// <summary>
	/// suc selects the success or failure toast in the static handler, and errorDescription is
	/// appended only on failure.
	/// </summary>
	public delegate void CourseDownloadCompletedEventHandle(string url, string name, bool suc, string errorDescription);
}

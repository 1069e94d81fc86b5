/*
 * Wraps a native course video handle and reads one ANSI string and eight integer values from it
 * through exports of fc_course_question.dll. The constructor stores the pointer in BasePtr and,
 * unless told otherwise, calls DradarelRef.AddRef on it. Release, reached from Dispose or the
 * finalizer, calls DradarelRef.Release once and then zeroes BasePtr. Each getter passes BasePtr
 * straight to its export and returns the result unchanged.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Course
{
	public class DradarelCourseBaiduVideo : DradarelRef,IDisposable
	{
		private bool _disposed = false;

		#region DLL
	
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr CourseBaiduVideoPlayUrl(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoDuration(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoVideoWidth(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoVideoHeight(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoVideoFps(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoVideoBps(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoAudioSampleRate(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoAudioBps(IntPtr video);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseBaiduVideoAudioChannels(IntPtr video);
		#endregion


		/// <summary>
		/// With addRef false the wrapper adopts a reference the caller already holds. A zero
		/// pointer is stored but never passed to AddRef, and Release later skips it.
		/// </summary>
		public DradarelCourseBaiduVideo(IntPtr coursePtr, bool addRef = true)
		{
			this.BasePtr = coursePtr;
			if (addRef&&(coursePtr != IntPtr.Zero))
			{
				DradarelRef.AddRef(this.BasePtr);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The _disposed flag turns a second Dispose call into a no-op, so this wrapper calls
		/// DradarelRef.Release at most once.
		/// </summary>
		private void Dispose(Boolean disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// free managed resources
				}
				// free native resources if there are any
				Release();
			}
			_disposed = true;
		}
		private void Release()
		{
			if (BasePtr == IntPtr.Zero) return;
			DradarelRef.Release(BasePtr);
			// Zeroing after the release means a disposed wrapper hands IntPtr.Zero to any later
			// getter.
			BasePtr = IntPtr.Zero;
		}
		~DradarelCourseBaiduVideo()
		{
			Dispose(false);
		}

		public String PlayUrl()
		{
			// The ANSI text is copied into a managed string. A zero pointer from the export yields
			// null rather than an exception.
			var playUrlPtr = CourseBaiduVideoPlayUrl(this.BasePtr);
			var guidStr = Marshal.PtrToStringAnsi(playUrlPtr);
			return guidStr;
		}
		public int Duration()
		{
			var ret = CourseBaiduVideoDuration(this.BasePtr);
			return ret;
		}
		public int VideoWidth()
		{
			var ret = CourseBaiduVideoVideoWidth(this.BasePtr);
			return ret;
		}
		public int VideoHeight()
		{
			var ret = CourseBaiduVideoVideoHeight(this.BasePtr);
			return ret;
		}
		public int VideoFps()
		{
			var ret = CourseBaiduVideoVideoFps(this.BasePtr);
			return ret;
		}
		public int VideoBps()
		{
			var ret = CourseBaiduVideoVideoBps(this.BasePtr);
			return ret;
		}
		public int AudioSampleRate()
		{
			var ret = CourseBaiduVideoAudioSampleRate(this.BasePtr);
			return ret;
		}
		public int AudioBps()
		{
			var ret = CourseBaiduVideoAudioBps(this.BasePtr);
			return ret;
		}
		public int AudioChannels()
		{
			var ret = CourseBaiduVideoAudioChannels(this.BasePtr);
			return ret;
		}
	}
}

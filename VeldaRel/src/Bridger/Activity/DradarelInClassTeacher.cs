using System;
using System.Runtime.InteropServices;
using System.Windows;
using Newtonsoft.Json;
using VeldaRel.Bridger.Common;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Activity
{
	/// <summary>
	/// Teacher side of the live class activity: it runs the activity over the class network and
	/// turns the four native callbacks into .NET events raised on the WPF dispatcher.
	/// </summary>
	public class DradarelInClassTeacher : DradarelRef, IDisposable
	{
		bool _disposed;
		/// <summary>
		/// Holds the callback delegates handed to native code for as long as it can call them.
		/// </summary>
		DradarelInClassTeacherEvent _event;

		#region Dll Import
		/// <summary>
		/// Every entry point uses StdCall. Each signature here must match its export in
		/// fc_course_question.dll, or arguments and the stack are misread.
		/// </summary>
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "CreateInClassTeacher")]
		static extern protected int CreateInClassTeacher(ref IntPtr ptr, DradarelInClassTeacherEvent sender);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ReleaseInClassTeacher")]
		static extern protected int ReleaseInClassTeacher(ref IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherInit")]
		static extern protected int InClassTeacherInit(IntPtr ptr, IntPtr clss, IntPtr teacher, IntPtr activityManager);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherStartActivity")]
		static extern protected int InClassTeacherStartActivity(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherStopActivity")]
		static extern protected int InClassTeacherStopActivity(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherClose")]
		static extern protected int InClassTeacherClose(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherResumeNetwork")]
		static extern protected int InClassTeacherResumeNetwork(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherActivity")]
		static extern protected IntPtr InClassTeacherActivity(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherQuestionSubactivity")]
		static extern protected IntPtr InClassTeacherQuestionSubactivity(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherClass")]
		static extern protected IntPtr InClassTeacherClass(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherStartQuestionSubActivity")]
		static extern protected IntPtr InClassTeacherStartQuestionSubActivity(IntPtr ptr, IntPtr question);
		/// <summary>
		/// giveup is marshalled as a single byte, not the default four-byte Win32 BOOL.
		/// </summary>
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherStopQuestionSubActivity")]
		static extern protected int InClassTeacherStopQuestionSubActivity(IntPtr ptr, IntPtr subactivityGuid, [MarshalAs(UnmanagedType.I1)] bool giveup);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassTeacherGetTreeDescByColor")]
		static extern protected IntPtr InClassTeacherGetTreeDescByColor(IntPtr ptr);
		#endregion

		/// <summary>
		/// Creation failures are logged; BasePtr then stays zero.
		/// </summary>
		public DradarelInClassTeacher()
		{
			try
			{
				_event = new DradarelInClassTeacherEvent
				{
					NetworkStateChangedCallback = NetworkStateChangedCallback,
					InClassStartActivityCallback = InClassStartActivityCallback,
					StudentStateChangedCallback = StudentStateChangedCallback,
					InClassSubActivityUpdatedCallback = InClassSubActivityUpdatedCallback
				};
				// The return code is not checked. After a failure BasePtr stays zero, and every
				// later call passes that zero handle to native code.
				CreateInClassTeacher(ref BasePtr, _event);
			}
			catch (Exception ex)
			{
				LogHelper.WriteException(ex);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposing flag is not used: Dispose and the finalizer both release the native
		/// object, and _disposed keeps it to one release.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				Release();
			}
			_disposed = true;
		}

		private void Release()
		{
			if (BasePtr == IntPtr.Zero) return;
			ReleaseInClassTeacher(ref BasePtr);
			// Cleared so a repeated Release returns early instead of releasing the native object
			// twice.
			BasePtr = IntPtr.Zero;
		}

		/// <summary>
		/// Runs on the finalizer thread when Dispose was never called.
		/// </summary>
		~DradarelInClassTeacher()
		{
			Dispose(false);
		}

		/// <summary>
		/// 网络状态变化关联方法签名
		/// </summary>
		public delegate int NetworkStateChangedEventHandle(DradarelInClassTeacher inclassTeacher, DradarelNetworkState state, int code, String errorDescription);
		public event NetworkStateChangedEventHandle NetworkStateChanged;
		protected virtual int OnNetworkStateChanged(DradarelInClassTeacher inclassTeacher, DradarelNetworkState state, int code, String errorDescription)
		{
			NetworkStateChangedEventHandle handle = NetworkStateChanged;
			if (handle != null) return handle(inclassTeacher, state, code, errorDescription);
			return 0;
		}
		private int NetworkStateChangedCallback(IntPtr inclassTeacherPtr, DradarelNetworkState state, int code, IntPtr errorDescriptionPtr)
		{
			// The error text is copied before any dispatch. Off the UI thread the handler is queued
			// and the engine gets 0 at once.
			String description = Marshal.PtrToStringAnsi(errorDescriptionPtr);
			// Callbacks can arrive on any thread. Only on the UI thread does the handler's return
			// value reach the engine; a queued call's result is dropped.
			if (Application.Current.Dispatcher.CheckAccess())
			{
				return OnNetworkStateChanged(this, state, code, description);
			}
			Application.Current.Dispatcher.BeginInvoke(new NetworkStateChangedEventHandle(OnNetworkStateChanged), this, state, code, description);
			return 0;
		}

		/// <summary>
		/// 启动课堂活动结果关联方法签名，flag取值见InClassTeacherStartActivityFlag
		/// </summary>
		public delegate int InClassStartActivityEventHandle(DradarelInClassTeacher inclassTeacher, int flag, String errorDescription);
		public event InClassStartActivityEventHandle InClassStartActivity;
		protected virtual int OnInClassStartActivity(DradarelInClassTeacher inclassTeacher, int flag, String errorDescription)
		{
			InClassStartActivityEventHandle handle = InClassStartActivity;
			if (handle != null) return handle(inclassTeacher, flag, errorDescription);
			return 0;
		}
		private int InClassStartActivityCallback(IntPtr inclassTeacherPtr, int flag, IntPtr errorDescriptionPtr)
		{
			String description = Marshal.PtrToStringAnsi(errorDescriptionPtr);
			if (Application.Current.Dispatcher.CheckAccess())
			{
				return OnInClassStartActivity(this, flag, description);
			}
			// The engine waits for the teacher's answer to the Ask flags, so this one is not queued.
			return (int)Application.Current.Dispatcher.Invoke(new InClassStartActivityEventHandle(OnInClassStartActivity), this, flag, description);
		}

		/// <summary>
		/// 学生上下线关联方法签名；student为null时表示整体状态有变化
		/// </summary>
		public delegate int StudentStateChangedEventHandle(DradarelInClassTeacher inclassTeacher, DradarelStudent student, bool online, int code, String errorDescription);
		public event StudentStateChangedEventHandle StudentStateChanged;
		protected virtual int OnStudentStateChanged(DradarelInClassTeacher inclassTeacher, DradarelStudent student, bool online, int code, String errorDescription)
		{
			StudentStateChangedEventHandle handle = StudentStateChanged;
			if (handle != null) return handle(inclassTeacher, student, online, code, errorDescription);
			return 0;
		}
		private int StudentStateChangedCallback(IntPtr inclassTeacherPtr, IntPtr studentPtr, bool online, int code, IntPtr errorDescriptionPtr)
		{
			// The student is wrapped on the calling thread, before any dispatch. A zero pointer
			// becomes a null student.
			DradarelStudent student = (studentPtr == IntPtr.Zero) ? null : new DradarelStudent(studentPtr, true);
			String description = Marshal.PtrToStringAnsi(errorDescriptionPtr);
			if (Application.Current.Dispatcher.CheckAccess())
			{
				return OnStudentStateChanged(this, student, online, code, description);
			}
			Application.Current.Dispatcher.BeginInvoke(new StudentStateChangedEventHandle(OnStudentStateChanged), this, student, online, code, description);
			return 0;
		}

		/// <summary>
		/// 课堂子活动（如题目）有更新关联方法签名
		/// </summary>
		public delegate int InClassSubActivityUpdatedEventHandle(DradarelInClassTeacher inclassTeacher, String activityGuid, String subactivityGuid);
		public event InClassSubActivityUpdatedEventHandle InClassSubActivityUpdated;
		protected virtual int OnInClassSubActivityUpdated(DradarelInClassTeacher inclassTeacher, String activityGuid, String subactivityGuid)
		{
			InClassSubActivityUpdatedEventHandle handle = InClassSubActivityUpdated;
			if (handle != null) return handle(inclassTeacher, activityGuid, subactivityGuid);
			return 0;
		}
		private int InClassSubActivityUpdatedCallback(IntPtr inclassTeacherPtr, IntPtr activityGuidPtr, IntPtr subactivityGuidPtr)
		{
			// The GUIDs arrive as UTF-8, while the error texts in the other callbacks are read as
			// ANSI.
			String activityGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(activityGuidPtr);
			String subactivityGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(subactivityGuidPtr);
			if (Application.Current.Dispatcher.CheckAccess())
			{
				return OnInClassSubActivityUpdated(this, activityGuid, subactivityGuid);
			}
			Application.Current.Dispatcher.BeginInvoke(new InClassSubActivityUpdatedEventHandle(OnInClassSubActivityUpdated), this, activityGuid, subactivityGuid);
			return 0;
		}

		/// <summary>
		/// 初始化：班级（含学生）、老师和保存活动记录的管理者。
		/// </summary>
		public int Init(DradarelClass clss, DradarelTeacher teacher, DradarelActivityManager activityManager)
		{
			// A null argument throws in managed code before the native call is made.
			return InClassTeacherInit(BasePtr, clss.Ptr(), teacher.Ptr(), activityManager.Ptr());
		}

		/// <summary>
		/// 启动课堂活动；结果由InClassStartActivity事件报告。
		/// </summary>
		public int StartActivity()
		{
			return InClassTeacherStartActivity(BasePtr);
		}

		public int StopActivity()
		{
			return InClassTeacherStopActivity(BasePtr);
		}

		/// <summary>
		/// Closes the network; Dispose is still needed afterwards.
		/// </summary>
		public int Close()
		{
			return InClassTeacherClose(BasePtr);
		}

		public int ResumeNetwork()
		{
			return InClassTeacherResumeNetwork(BasePtr);
		}

		public DradarelActivity Activity()
		{
			IntPtr ptr = InClassTeacherActivity(BasePtr);
			// Each call wraps the pointer in a new object; a zero pointer gives null.
			return ptr == IntPtr.Zero ? null : new DradarelActivity(ptr, true);
		}

		/// <summary>
		/// 当前进行中的题目子活动，没有时为null。
		/// </summary>
		public DradarelQuestionSubActivity QuestionSubactivity()
		{
			IntPtr ptr = InClassTeacherQuestionSubactivity(BasePtr);
			return ptr == IntPtr.Zero ? null : new DradarelQuestionSubActivity(ptr, true);
		}

		public DradarelClass Class()
		{
			IntPtr ptr = InClassTeacherClass(BasePtr);
			return ptr == IntPtr.Zero ? null : new DradarelClass(ptr, true);
		}

		/// <summary>
		/// 向学生发布题目，返回新的题目子活动；失败时为null。
		/// </summary>
		public DradarelQuestionSubActivity StartQuestionSubActivity(DradarelQuestion question)
		{
			IntPtr ptr = InClassTeacherStartQuestionSubActivity(BasePtr, question.Ptr());
			return ptr == IntPtr.Zero ? null : new DradarelQuestionSubActivity(ptr, true);
		}

		/// <summary>
		/// 结束题目子活动；giveup为true时放弃本题。
		/// </summary>
		public int StopQuestionSubActivity(String subactivityGuid, bool giveup)
		{
			// The GUID is converted to a UTF-8 buffer for the native call.
			String2Utf8PtrConverter guid = new String2Utf8PtrConverter(subactivityGuid);
			return InClassTeacherStopQuestionSubActivity(BasePtr, guid.Ptr(), giveup);
		}

		/// <summary>
		/// 按状态颜色分组的学生树（JSON），解析失败或为空时返回null。
		/// </summary>
		public AtivityTreeInfo GetTreeDescByColor()
		{
			// Read as ANSI. A zero pointer gives a null string, which returns null just like empty
			// text.
			String json = Marshal.PtrToStringAnsi(InClassTeacherGetTreeDescByColor(BasePtr));
			if (String.IsNullOrWhiteSpace(json)) return null;
			try
			{
				return JsonConvert.DeserializeObject<AtivityTreeInfo>(json);
			}
			catch (Exception e)
			{
				LogHelper.WriteException(e);
				return null;
			}
		}
	}
}

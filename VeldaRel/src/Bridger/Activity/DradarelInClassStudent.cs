/*
 * Drives the student side of an in-class session. One process-wide object, reached through
 * Instance, registers three callbacks with fc_course_question.dll when it is created, and Init
 * then prepares it with a data directory and an id. Native code reports state changes and question
 * begin and end through those callbacks. Each callback wraps the raw pointers and strings into
 * managed objects and raises the matching event on the WPF dispatcher thread. SubmitAnswer, the
 * guid and time getters and CalcMd5 pass BasePtr straight to native code, and FinalRelease closes
 * and disposes the shared object so the next Instance call builds a fresh one.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using VeldaRel.Log;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Activity
{
	#region DradarelInClassStudent
	
	public class DradarelInClassStudent : DradarelRef, IDisposable
	{

		/// <summary>
		/// Backs Instance. FinalRelease resets it to null.
		/// </summary>
		static DradarelInClassStudent _student;

		bool _disposed;
		/// <summary>
		/// Picks the release path. Objects created here go through ReleaseInClassStudent, and
		/// wrappers of borrowed pointers go through DradarelRef.Release.
		/// </summary>
		readonly bool _isCreate;
		/// <summary>
		/// Holds the callback table passed to CreateInClassStudent, so the three delegates stay
		/// referenced from this object for as long as it lives.
		/// </summary>
		DradarelInClassStudentEvent _event;

		#region Dll Import
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "CreateInClassStudent")]
		static extern protected int CreateInClassStudent(ref IntPtr ptr, DradarelInClassStudentEvent sender);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ReleaseInClassStudent")]
		static extern protected int ReleaseInClassStudent(ref IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentInit")]
		static extern protected int InClassStudentInit(IntPtr ptr, IntPtr path, int id);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentId")]
		static extern protected int InClassStudentId(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentClose")]
		static extern protected int InClassStudentClose(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentSubmitAnswer")]
		static extern protected int InClassStudentSubmitAnswer(IntPtr ptr, IntPtr question, IntPtr package);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentErrorDescription")]
		static extern protected IntPtr InClassStudentErrorDescription(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentInclassGuid")]
		static extern protected IntPtr InClassStudentInclassGuid(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentQuestionGuid")]
		static extern protected IntPtr InClassStudentQuestionGuid(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentTeacherId")]
		static extern protected int InClassStudentTeacherId(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentInclassPassedTime")]
		static extern protected int InClassStudentInclassPassedTime(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentQuestionPassedTime")]
		static extern protected int InClassStudentQuestionPassedTime(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentSetQuestionManager")]
		static extern protected void InClassStudentSetQuestionManager(IntPtr ptr, IntPtr managerPtr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InClassStudentCalcMD5")]
		static extern protected IntPtr InClassStudentCalcMD5(IntPtr ptr, IntPtr inclassGuidPtr, IntPtr questionSubactivityGuidPtr, IntPtr questionGuidPtr, int studentId);
		#endregion
		public static DradarelInClassStudent Instance()
		{
			// The null-coalescing assignment creates the object on first use. Later calls return
			// the same object until FinalRelease clears the field.
			DradarelInClassStudent student = _student ?? (_student = new DradarelInClassStudent());
			return student;
		}
		public static void FinalRelease()
		{
			if (_student == null) return;
			// Close runs while the handle is still valid. Dispose then releases it through
			// ReleaseInClassStudent, because this object was created with _isCreate true.
			_student.Close();
			_student.Dispose();
			_student = null;
		}
		public DradarelInClassStudent()
		{
			// _isCreate is set before Create runs, so Release later picks ReleaseInClassStudent
			// for this handle.
			_isCreate = true;
			Create();
		}
		/// <summary>
		/// Used for pointers arriving in callbacks. _isCreate is false, so release goes through
		/// DradarelRef.Release and not ReleaseInClassStudent.
		/// </summary>
		public DradarelInClassStudent(IntPtr ptr, bool addRef)
		{
			_isCreate = false;
			BasePtr = ptr;
			if (addRef && ptr != IntPtr.Zero)
			{
				DradarelRef.AddRef(BasePtr);
			}
		}

		public void Dispose()
		{
			//注意：不可以改变此代码。请将清理代码放入 Dispose(bool disposing) 中。
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// 清理托管资源
				}
				//  首先清理非托管资源
				Release();
			}
			_disposed = true;
		}

		private void Release()
		{
			if (BasePtr == IntPtr.Zero) return;
			if (_isCreate)
			{
				// ReleaseInClassStudent takes the handle by ref. BasePtr is zeroed afterwards on
				// both paths, so a second Release returns early.
				ReleaseInClassStudent(ref BasePtr);
			}
			else
			{
				DradarelRef.Release(BasePtr);
			}
			BasePtr = IntPtr.Zero;
		}

		~DradarelInClassStudent()
		{
			Dispose(false);
		}

		private void Create()
		{
			try
			{
				// Each native callback slot is mapped to an instance method, so every callback
				// runs against this object and raises this object's events.
				_event = new DradarelInClassStudentEvent
				{
					InClassStateChangedCallback = InClassStateChangedCallback,
					InClassQuestionBeginCallback = InClassQuestionBeginCallback,
					InClassQuestionEndCallback = InClassQuestionEndCallback
				};
				CreateInClassStudent(ref BasePtr, _event);
			}
			catch (Exception ex)
			{
				// Any exception, for example a DLL that cannot be loaded, is logged and not
				// rethrown. In that case BasePtr stays zero.
				LogHelper.WriteException(ex);
			}
		}

		/// <summary>
		/// 课堂活动状态关联方法签名
		/// </summary>
		/// <param name="inclassGuid">课堂活动guid</param>
		/// <param name="state">状态</param>
		/// <param name="errorDescription">错误描述</param>
		/// <returns></returns>
		public delegate int InClassStateChangedEventHandle(DradarelInClassStudent inclassStudent, String inclassGuid, DradarelInClassState state, int code, String errorDescription);
		/// <summary>
		/// 课堂活动状态关联事件句柄
		/// </summary>
		public event InClassStateChangedEventHandle InClassStateChanged;
		/// <summary>
		/// 课堂活动状态关联事件
		/// </summary>
		/// <param name="inclassguid">课堂活动guid</param>
		/// <param name="state">状态</param>
		/// <param name="errordescription">错误描述</param>
		/// <returns></returns>
		protected virtual int OnInClassStateChanged(DradarelInClassStudent inclassstudent, string inclassguid, DradarelInClassState state, int code, String errordescription)
		{
			InClassStateChangedEventHandle handle = InClassStateChanged;
			if (handle != null) return handle(inclassstudent, inclassguid, state, code, errordescription);
			return 0;
		}

		public int InClassStateChangedCallback(IntPtr inclassStudentPtr, IntPtr inclassGuidPtr, DradarelInClassState state, int code, IntPtr errorDescription)
		{
			// The student pointer is wrapped in a new wrapper with an added reference and
			// _isCreate false. Its release therefore goes through DradarelRef.Release, not
			// ReleaseInClassStudent.
			DradarelInClassStudent student = (inclassStudentPtr == IntPtr.Zero) ? null : new DradarelInClassStudent(inclassStudentPtr, true);
			String inclassGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(inclassGuidPtr);
			// The guid is decoded as UTF-8, but the error text is read as ANSI.
			String description = Marshal.PtrToStringAnsi(errorDescription);
			// On the UI thread the handler runs at once, and its result (0 when no handler is
			// attached) goes back to native code. From any other thread the call is queued with
			// BeginInvoke and 0 is returned at once. For example, a handler returning 5 still
			// yields 0 to native code when the callback arrives on a worker thread.
			if (System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				int result = OnInClassStateChanged(student, inclassGuid, state, code, description);
				return result;
			}
			else
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new InClassStateChangedEventHandle(OnInClassStateChanged), student, inclassGuid, state, code, description);
				return 0;
			}
		}
		
		/// <summary>
		/// 课堂活动题目开始关联方法签名
		/// </summary>
		/// <param name="questionSubactivityGuid">课堂活动题目活动guid</param>
		/// <param name="question">开始的题目</param>
		/// <param name="answer">之前已提交的答案，如果没有则为空包</param>
		/// <returns></returns>
		public delegate int InClassQuestionBeginEventHandle(DradarelInClassStudent inclassStudent, String questionSubactivityGuid, DradarelQuestion question, int answer);

		/// <summary>
		/// 课堂活动题目开始关联事件句柄
		/// </summary>
		public event InClassQuestionBeginEventHandle InClassQuestionBegin;
		/// <summary>
		/// 课堂活动题目开始关联事件
		/// </summary>
		/// <param name="questionSubactivityGuid">课堂活动题目活动guid</param>
		/// <param name="question">开始的题目</param>
		/// <param name="answer">本题最新提交包</param>
		/// <returns></returns>
		protected virtual int OnInClassQuestionBegin(DradarelInClassStudent inclassStudent, String questionSubactivityGuid, DradarelQuestion question, int answer)
		{
			InClassQuestionBeginEventHandle handle = InClassQuestionBegin;
			if (handle != null) return handle(inclassStudent, questionSubactivityGuid, question, answer);
			return 0;
		}
		public int InClassQuestionBeginCallback(IntPtr studentPtr, IntPtr questionSubactivityGuidPtr, IntPtr questionPtr, int answer)
		{
			DradarelInClassStudent student = (studentPtr == IntPtr.Zero) ? null : new DradarelInClassStudent(studentPtr, true);
			// The question pointer gets an added reference like the student pointer. answer is
			// passed through unchanged as an int.
			DradarelQuestion question = (questionPtr == IntPtr.Zero) ? null : new DradarelQuestion(questionPtr, true); 
			String questionSubactivityGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(questionSubactivityGuidPtr);
			if (System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				int result = OnInClassQuestionBegin(student, questionSubactivityGuid, question, answer);
				return result;
			}
			else
				{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new InClassQuestionBeginEventHandle(OnInClassQuestionBegin), student, questionSubactivityGuid, question, answer);
				return 0;
			}
		}

		/// <summary>
		/// 课堂活动题目结束关联方法签名
		/// </summary>
		/// <param name="questionSubactivityGuid">课堂活动题目活动guid</param>
		/// <param name="code">结束信息摘要，成功是0，主动结束是1，其它错误结束</param>
		/// <returns></returns>
		public delegate int InClassQuestionEndEventHandle(DradarelInClassStudent student, String questionSubactivityGuid, String questionGuid, int code, String errorDescription);

		/// <summary>
		/// 课堂活动题目结束关联事件句柄
		/// </summary>
		public event InClassQuestionEndEventHandle InClassQuestionEnd;
		/// <summary>
		/// 课堂活动题目结束关联事件
		/// </summary>
		/// <param name="questionSubactivityGuid">课堂活动题目活动guid</param>
		/// <param name="code">结束信息摘要，成功是0，主动结束是1，其它错误结束</param>
		/// <returns></returns>
		protected virtual int OnInClassQuestionEnd(DradarelInClassStudent student, String questionSubactivityGuid, String questionguid, int code, String errorDescription)
		{
			InClassQuestionEndEventHandle handle = InClassQuestionEnd;
			if (handle != null) return handle(student, questionSubactivityGuid, questionguid, code, errorDescription);
			return 0;
		}
		public int InClassQuestionEndCallback(IntPtr studentPtr, IntPtr questionSubactivityGuidPtr, IntPtr questionGuidPtr, int code, IntPtr errorDescriptionPtr)
		{
			DradarelInClassStudent student = (studentPtr == IntPtr.Zero) ? null : new DradarelInClassStudent(studentPtr, true);
			String questionSubactivityGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(questionSubactivityGuidPtr);
			// Both guids are decoded from UTF-8, and the error text is read as ANSI, as in
			// InClassStateChangedCallback.
			String questionguid = DradarelStringConverter.Utf8IntPtrToUnicodeString(questionGuidPtr);
			String description = Marshal.PtrToStringAnsi(errorDescriptionPtr);
			if (System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				int result = OnInClassQuestionEnd(student, questionSubactivityGuid, questionguid, code, description);
				return result;
			}
			else
			{
				// This follows the same dispatching rule as the other callbacks, so a queued call
				// returns 0 to native code.
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new InClassQuestionEndEventHandle(OnInClassQuestionEnd), student, questionSubactivityGuid, questionguid, code, description);
				return 0;
			}
		}

		public int Init(String path, int id)
		{
			if (Directory.Exists(path) == false)
			{
				Directory.CreateDirectory(path);
			}
			// A missing directory is created first. The path is passed as an ANSI string, and the
			// native result is returned unchanged.
			int result = InClassStudentInit(BasePtr, Marshal.StringToHGlobalAnsi(path), id);
			return result;
		}

		public int Close()
		{
			// FinalRelease calls this before Dispose on the shared object.
			int result = InClassStudentClose(BasePtr);
			return result;
		}

		public int Id()
		{
			int result = InClassStudentId(BasePtr);
			return result;
		}

		/// <summary>
		/// 向课堂活动提交答案。
		/// </summary>
		/// <param name="question"></param>
		/// <param name="package"></param>
		/// <returns></returns>
		public int SubmitAnswer(DradarelQuestion question, DradarelAnswerPackage package)
		{
			// Both arguments must be non-null wrappers, since Ptr() is called on each one
			// directly.
			int result = InClassStudentSubmitAnswer(BasePtr, question.Ptr(), package.Ptr());
			return result;
		}

		public String ErrorDescription()
		{
			IntPtr theIntPtr = InClassStudentErrorDescription(BasePtr);
			// The error text is decoded as ANSI, unlike the guid getters below, which decode
			// UTF-8.
			String result = Marshal.PtrToStringAnsi(theIntPtr);
			return result;
		}

		public String InclassGuid()
		{
			IntPtr theIntPtr = InClassStudentInclassGuid(BasePtr);
			String result = DradarelStringConverter.Utf8IntPtrToUnicodeString(theIntPtr);
			return result;
		}
		public String QuestionGuid()
		{
			IntPtr theIntPtr = InClassStudentQuestionGuid(BasePtr);
			String result = DradarelStringConverter.Utf8IntPtrToUnicodeString(theIntPtr);
			return result;
		}

		/// <summary>
		/// 读取课堂活动的老师编号。
		/// </summary>
		public int TeacherId()
		{
			int result = InClassStudentTeacherId(BasePtr);
			return result;
		}

		/// <summary>
		/// 读取课堂活动经过的时间。
		/// </summary>
		/// <returns>以秒表示</returns>
		public int InclassPassedTime()
		{
			int result = InClassStudentInclassPassedTime(BasePtr);
			return result;
		}
		/// <summary>
		/// 读取题目经过的时间。
		/// </summary>
		public int QuestionPassedTime()
		{
			int result = InClassStudentQuestionPassedTime(BasePtr);
			return result;
		}
		/// <summary>
		/// 主动设置题目管理者。
		/// </summary>
		public void SetQuestionManager(DradarelQuestionManager manager)
		{
			InClassStudentSetQuestionManager(BasePtr, manager.Ptr());
		}

		/// <summary>
		/// 计算答案文件JSON的MD5值
		/// </summary>
		/// <param name="inclassGuid"></param>
		/// <param name="questionSubactivityGuid"></param>
		/// <param name="questionGuid"></param>
		/// <param name="studentId"></param>
		/// <returns></returns>
		public String CalcMd5(string inclassGuid,string questionSubactivityGuid,string questionGuid,int studentId)
		{
			// All three guids become UTF-8 buffers for the native call. The returned digest string
			// is also decoded from UTF-8.
			String2Utf8PtrConverter inclass = new String2Utf8PtrConverter(inclassGuid);
			String2Utf8PtrConverter question = new String2Utf8PtrConverter(questionSubactivityGuid);
			String2Utf8PtrConverter guid= new String2Utf8PtrConverter(questionGuid);

			IntPtr tempPtr = InClassStudentCalcMD5(BasePtr, inclass.Ptr(), question.Ptr(), guid.Ptr(), studentId);
			String result = DradarelStringConverter.Utf8IntPtrToUnicodeString(tempPtr);
			return result;
		}

	}
	
	#endregion DradarelInClassStudent
}

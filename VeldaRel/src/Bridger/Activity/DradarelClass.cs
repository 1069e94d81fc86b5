/*
 * Exposes a native class record (its id, name and student list) to managed code, with each getter
 * and setter forwarding BasePtr to fc_course_question.dll. Names cross as UTF-8 in both
 * directions. The student list comes back as a new DradarelStudents wrapper holding an added
 * reference. GetStudentName chains Students and Find to turn a student id into a name.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Activity
{
	#region DradarelClass
	
	/// <summary>
	/// Wraps a native class object. It is either created here through DradarelKernel.dll or wrapped from
	/// an existing pointer.
	/// </summary>
	public class DradarelClass : DradarelRef,IDisposable 
	{
		bool _disposed;

		#region Dll Import
		[DllImport("DradarelKernel.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "DradarelCreateClass")]
		static extern protected int DradarelCreateClass(ref IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "ClassSetId")]
		static extern protected void ClassSetId(IntPtr ptr, int id);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "ClassId")]
		static extern protected int ClassId(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "ClassSetName")]
		static extern protected void ClassSetName(IntPtr ptr, IntPtr name);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "ClassName")]
		static extern protected IntPtr ClassName(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "ClassSetStudents")]
		static extern protected void ClassSetStudents(IntPtr ptr, IntPtr stus);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "ClassStudents")]
		static extern protected IntPtr ClassStudents(IntPtr ptr);
		#endregion


		public DradarelClass()
		{
			DradarelCreateClass(ref BasePtr);
		}
		/// <summary>
		/// With addRef true, the wrapper takes its own reference through DradarelRef.AddRef to
		/// match the Release it issues on dispose. A zero pointer is stored but never passed to
		/// AddRef.
		/// </summary>
		public DradarelClass(IntPtr ptr, bool addRef)
		{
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
			// The flag and the zeroed BasePtr in Release together make repeated Dispose calls and
			// a later finalizer run harmless.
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
			DradarelRef.Release(BasePtr);
			BasePtr = IntPtr.Zero;
		}

		~DradarelClass()
		{
			Dispose(false);
		}

		/// <summary>
		/// 设置班级编号。
		/// </summary>
		/// <param name="id"></param>
		public void SetId(int id)
		{
			ClassSetId(BasePtr, id);
		}
		/// <summary>
		/// 读取班级编号。
		/// </summary>
		public int Id()
		{
			int result = ClassId(BasePtr);
			return result;
		}
		/// <summary>
		/// 设置班级名称。
		/// </summary>
		/// <param name="name"></param>
		public void SetName(String name)
		{
			// The converter produces a UTF-8 buffer for the name. Name reverses this by decoding
			// the native UTF-8 result.
			String2Utf8PtrConverter temp = new String2Utf8PtrConverter(name);
			ClassSetName(BasePtr, temp.Ptr());
		}
		/// <summary>
		/// 读取班级名称。
		/// </summary>
		public String Name()
		{
			IntPtr tempPtr = ClassName(BasePtr);
			String result = DradarelStringConverter.Utf8IntPtrToUnicodeString(tempPtr);
			return result;
		}
		/// <summary>
		/// 设置班级下学生列表。
		/// </summary>
		/// <param name="stus"></param>
		public void SetStudents(DradarelStudents stus)
		{
			ClassSetStudents(BasePtr, stus.Ptr());
		}
		/// <summary>
		/// 读取班级下学员列表。
		/// </summary>
		public DradarelStudents Students()
		{
			IntPtr tempPtr = ClassStudents(BasePtr);
			// Each call builds a new wrapper with an added reference, or returns null when the
			// native list pointer is zero.
			DradarelStudents stus = (tempPtr == IntPtr.Zero) ? null : new DradarelStudents(tempPtr, true);
			return stus;
		}


		/// <summary>
		/// 读取班级学员姓名,仅作示例，后面数据较多时不应这样读取。
		/// </summary>
		public String GetStudentName(int studentId)
		{
			DradarelStudents studs = Students();
			// A missing student list and an unmatched id both give String.Empty rather than null.
			// For example, GetStudentName(7) with no student 7 returns an empty string.
			if (studs == null) return String.Empty;
			DradarelStudent student = studs.Find(studentId);
			if (student == null) return String.Empty;
			return student.Name();
		}

	}
	
	#endregion DradarelClass
}

/*
 * Gives managed access to a native student record's id, name and online flag, with each accessor
 * forwarding BasePtr to fc_course_question.dll. Names travel as UTF-8 through
 * String2Utf8PtrConverter and DradarelStringConverter. Disposal follows the same pattern as
 * DradarelClass: a flag plus a zeroed BasePtr make sure the handle reaches DradarelRef.Release
 * only once.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Activity
{
	#region DradarelStudent
	
	/// <summary>
	/// Wraps a native student object. It is either created through DradarelKernel.dll or wrapped from a
	/// pointer, with an optional added reference.
	/// </summary>
	public class DradarelStudent : DradarelRef,IDisposable 
	{
		bool _disposed;

		#region Dll Import

		[DllImport("DradarelKernel.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "DradarelCreateStudent")]
		static extern protected int DradarelCreateStudent(ref IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "StudentSetId")]
		static extern protected void StudentSetId(IntPtr ptr, int id);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "StudentId")]
		static extern protected int StudentId(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention=CallingConvention.StdCall, EntryPoint = "StudentSetName")]
		static extern protected void StudentSetName(IntPtr ptr, IntPtr name);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "StudentName")]
		static extern protected IntPtr StudentName(IntPtr ptr);
		/// <summary>
		/// The native return value is read as one byte (I1) instead of the default four-byte BOOL,
		/// so only that byte decides the result.
		/// </summary>
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "StudentOnline")]
		[return: MarshalAs(UnmanagedType.I1)]
		static extern protected bool StudentOnline(IntPtr ptr);
		#endregion

		public DradarelStudent()
		{
			DradarelCreateStudent(ref BasePtr);
		}
		/// <summary>
		/// The wrapper takes its own reference only when addRef is true and the pointer is
		/// non-zero. A zero pointer is stored as is, and Release later skips it.
		/// </summary>
		public DradarelStudent(IntPtr ptr, bool addRef)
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
			// A zero handle, for example when DradarelCreateStudent left BasePtr unset, is
			// skipped. Zeroing BasePtr afterwards keeps a later call from releasing the handle
			// twice.
			if (BasePtr == IntPtr.Zero) return;
			DradarelRef.Release(BasePtr);
			BasePtr = IntPtr.Zero;
		}

		~DradarelStudent()
		{
			Dispose(false);
		}

		/// <summary>
		/// 设置学生编号。
		/// </summary>
		/// <param name="id"></param>
		public void SetId(int id)
		{
			StudentSetId(BasePtr, id);
		}
		/// <summary>
		/// 读取学生编号。
		/// </summary>
		public int Id()
		{
			int result = StudentId(BasePtr);
			return result;
		}
		/// <summary>
		/// 设置学生名称。
		/// </summary>
		/// <param name="name"></param>
		public void SetName(String name)
		{
			String2Utf8PtrConverter temp = new String2Utf8PtrConverter(name);
			StudentSetName(BasePtr, temp.Ptr());
		}
		/// <summary>
		/// 读取学生名称。
		/// </summary>
		public String Name()
		{
			IntPtr tempPtr = StudentName(BasePtr);
			String result = DradarelStringConverter.Utf8IntPtrToUnicodeString(tempPtr);
			return result;
		}
		/// <summary>
		/// 读取学生在线情况。
		/// </summary>
		public bool Online()
		{
			bool result = StudentOnline(BasePtr);
			return result;
		}
	}
	
	#endregion DradarelStudent
}

/*
 * Exposes a native list of classroom activities to managed code. The constructor gets a handle
 * from DradarelKernel.dll, and every other method passes BasePtr into fc_course_question.dll. Init
 * should run before the item methods, because it prepares the storage directory and then calls
 * Clean. Item and Find wrap returned activities with an added reference, while CreateItem and
 * CreateItemFromZip wrap the pointer as returned. The question manager is cached in a managed
 * field, but the answer package manager is fetched from native code and wrapped anew on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.Activity
{
	#region  DradarelActivityManager

	/// <summary>
	/// Wraps a native activity manager created through DradarelKernel.dll. The handle in BasePtr is
	/// released exactly once, by Dispose or else by the finalizer.
	/// </summary>
	public class DradarelActivityManager : DradarelRef, IDisposable
	{
		private bool _disposed;
		/// <summary>
		/// Holds the last manager passed to SetQuestionManager. QuestionManager returns this field
		/// and does not ask native code, so it is null until SetQuestionManager has run.
		/// </summary>
		private DradarelQuestionManager _questionManager;

		#region Dll Import
		/// <summary>
		/// Only creation comes from DradarelKernel.dll. Every other entry point in this file lives
		/// in fc_course_question.dll, and all of them use stdcall.
		/// </summary>
		[DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DradarelCreateActivityManager")]
		static extern protected int DradarelCreateActivityManager(ref IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerInit")]
		static extern protected int ActivityManagerInit(IntPtr ptr, IntPtr path, int maxCount);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerSetQuestionManager")]
		static extern protected void ActivityManagerSetQuestionManager(IntPtr ptr, IntPtr manager);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerQuestionManager")]
		static extern protected IntPtr ActivityManagerQuestionManager(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerSetAnswerPackageManager")]
		static extern protected void ActivityManagerSetAnswerPackageManager(IntPtr ptr, IntPtr manager);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerAnswerPackageManager")]
		static extern protected IntPtr ActivityManagerAnswerPackageManager(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerItemCount")]
		static extern protected int ActivityManagerItemCount(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerItem")]
		static extern protected IntPtr ActivityManagerItem(IntPtr ptr, int index);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerFind")]
		static extern protected IntPtr ActivityManagerFind(IntPtr ptr, IntPtr guid);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerCreateItem")]
		static extern protected IntPtr ActivityManagerCreateItem(IntPtr ptr, IntPtr guid);
		/// <summary>
		/// newGuid is marshalled as a single byte (I1) instead of the default four-byte BOOL.
		/// </summary>
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerCreateItemFromZip")]
		static extern protected IntPtr ActivityManagerCreateItemFromZip(IntPtr ptr, IntPtr path, [MarshalAs(UnmanagedType.I1)] bool newGuid);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerAppend")]
		static extern protected int ActivityManagerAppend(IntPtr ptr, IntPtr activity);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerRemove")]
		static extern protected int ActivityManagerRemove(IntPtr ptr, IntPtr activity);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerRemoveAll")]
		static extern protected int ActivityManagerRemoveAll(IntPtr ptr);
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ActivityManagerClean")]
		static extern protected int ActivityManagerClean(IntPtr ptr);

		#endregion

		public DradarelActivityManager()
		{
			// BasePtr is filled through the ref parameter. If it stays zero, Release later returns
			// at once.
			DradarelCreateActivityManager(ref BasePtr);
		}

		public void Dispose()
		{
			//注意：不可以改变此代码。请将清理代码放入 Dispose(bool disposing) 中。
			Dispose(true);
			// After Dispose(true) has run there is nothing left for the finalizer, so the object
			// is taken off the finalization queue.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Only the first call reaches Release. Coming from the finalizer (disposing false),
			// the managed branch is skipped and only the native handle is released.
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
			// Zeroing BasePtr after the release makes any repeat call return here, so the handle
			// goes to DradarelRef.Release once.
			if (BasePtr == IntPtr.Zero) return;
			DradarelRef.Release(BasePtr);
			BasePtr = IntPtr.Zero;

		}

		~DradarelActivityManager()
		{
			Dispose(false);
		}

		public int Init(String path, int maxCount)
		{


			// A missing directory, including missing parent folders, is created before the native
			// Init receives the path.
			if (Directory.Exists(path) == false)
			{
				Directory.CreateDirectory(path);
			}
			// The path is passed as an ANSI string in unmanaged memory, unlike the UTF-8 guids
			// used by Find and CreateItem.
			IntPtr tempPtr = Marshal.StringToHGlobalAnsi(path);
			int result = ActivityManagerInit(BasePtr, tempPtr, maxCount);
			// Clean runs straight after Init. Its own result is dropped, and the caller gets
			// Init's result.
			Clean();
			return result;
		}

		/// <summary>
		/// 设置题目管理器。
		/// </summary>
		/// <param name="manager"></param>
		/// <returns></returns>
		public void SetQuestionManager(DradarelQuestionManager manager)
		{
			_questionManager = manager;
			ActivityManagerSetQuestionManager(BasePtr, manager.Ptr());
		}
		/// <summary>
		/// 读取课堂活动的题目管理器。
		/// </summary>
		/// <returns></returns>
		public DradarelQuestionManager QuestionManager()
		{
			return _questionManager;
		}

		/// <summary>
		/// 设置答案
		/// </summary>
		/// <param name="manager"></param>
		/// <returns></returns>
		public void SetAnswerPackageManager(DradarelAnswerPackageManager manager)
		{
			ActivityManagerSetAnswerPackageManager(BasePtr, manager.Ptr());
		}
		/// <summary>
		/// 读取课堂活动的答案。
		/// </summary>
		/// <returns></returns>
		public DradarelAnswerPackageManager AnswerPackageManager()
		{
			IntPtr temPtr = ActivityManagerAnswerPackageManager(BasePtr);
			// A zero pointer gives null. Otherwise every call returns a new wrapper with an added
			// reference, so two calls give two distinct objects over the same native manager.
			DradarelAnswerPackageManager bag = (temPtr == IntPtr.Zero) ? null : new DradarelAnswerPackageManager(temPtr, true);
			return bag;
		}

		/// <summary>
		/// 读取已加载的并且存储的课堂活动数量。
		/// </summary>
		/// <returns></returns>
		public int ItemCount()
		{
			int result = ActivityManagerItemCount(BasePtr);
			return result;
		}

		/// <summary>
		/// 通过序列号读取课堂活动。
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public DradarelActivity Item(int index)
		{
			IntPtr tempPtr = ActivityManagerItem(BasePtr, index);
			// With addRef true, the wrapper takes its own reference through DradarelRef.AddRef and
			// drops it when disposed or finalized. A zero pointer gives null.
			DradarelActivity activity = (tempPtr == IntPtr.Zero) ? null : new DradarelActivity(tempPtr, true);
			return activity;
		}

		/// <summary>
		/// 通过活动唯一标识查找课堂活动
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public DradarelActivity Find(String guid)
		{
			// The guid is passed as a UTF-8 buffer. A match is wrapped with an added reference, as
			// in Item, and no match (a zero pointer) gives null.
			String2Utf8PtrConverter temp = new String2Utf8PtrConverter(guid);
			IntPtr tempPtr = ActivityManagerFind(BasePtr, temp.Ptr());
			DradarelActivity actitivy = (tempPtr == IntPtr.Zero) ? null : new DradarelActivity(tempPtr, true);
			return actitivy;
		}

		/// <summary>
		/// 创建课堂活动列表调用，一定要调用AnswerPackManagerCreateItem否则处理"#"出错
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public DradarelActivity CreateItem(String guid)
		{
			String2Utf8PtrConverter temp = new String2Utf8PtrConverter(guid);
			IntPtr tempPtr = ActivityManagerCreateItem(BasePtr, temp.Ptr());
			// Unlike Item and Find, the result is wrapped with addRef false, so the wrapper adopts
			// the returned pointer without taking another reference.
			DradarelActivity actitivy = (tempPtr == IntPtr.Zero) ? null : new DradarelActivity(tempPtr, false);
			return actitivy;
		}

		/// <summary>
		/// 从activity.zip压缩包里创建一个课堂活动
		/// </summary>
		/// <param name="path">activity.zip压缩包路径</param>
		/// <param name="newGuid">是否强制创建一个新guid</param>
		/// <returns></returns>
		public DradarelActivity CreateItemFromZip(string path, [MarshalAs(UnmanagedType.I1)] bool newGuid)
		{
			// The zip path is sent as ANSI, like Init's path. The result is wrapped with addRef
			// false, as in CreateItem.
			IntPtr tempPtr = ActivityManagerCreateItemFromZip(BasePtr,Marshal.StringToHGlobalAnsi(path), newGuid);
			DradarelActivity actitivy = (tempPtr == IntPtr.Zero) ? null : new DradarelActivity(tempPtr, false);
			return actitivy;
		}


		/// <summary>
		/// 向课堂活动列表增加一个课堂活动。
		/// </summary>
		/// <param name="activity"></param>
		/// <returns></returns>
		public int Append(DradarelActivity activity)
		{
			// Only activity.Ptr() is passed here. The managed wrapper is not disposed and stays
			// the caller's to dispose.
			int result = ActivityManagerAppend(BasePtr, activity.Ptr());
			return result;
		}
		/// <summary>
		/// 从课堂活动列表删除一个课堂活动。
		/// </summary>
		/// <param name="activity"></param>
		/// <returns></returns>
		public int Remove(DradarelActivity activity)
		{
			int result = ActivityManagerRemove(BasePtr, activity.Ptr());
			return result;
		}

		/// <summary>
		/// 从课堂活动列表删除所有课堂活动。
		/// </summary>
		/// <returns></returns>
		public int RemoveAll()
		{
			int result = ActivityManagerRemoveAll(BasePtr);
			return result;
		}

		/// <summary>
		/// 清理释放，内存中不需要的课堂活动频繁调用。
		/// </summary>
		/// <returns></returns>
		public int Clean()
		{
			int result = ActivityManagerClean(BasePtr);
			return result;
		}

	}
	#endregion DradarelActivityManager
}

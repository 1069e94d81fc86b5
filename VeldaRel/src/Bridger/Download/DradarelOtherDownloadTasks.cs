/*
 * Managed wrappers over task objects from fc_downloader.dll, one class for each kind of
 * downloadable item: questions, answer packages, marking packages, course extension info, general
 * files and activities. Each class holds a native task pointer through the DradarelDownloadTask
 * base, reaches it as BasePtr, and forwards taskPtr and addRef unchanged to the base constructor.
 * Each class pairs an Init that binds the task to its manager's native pointer with a setter that
 * describes the file to fetch. Text identifiers are sent as UTF-8 pointers and file paths as ANSI
 * HGlobal strings. Every finalizer calls the base Dispose.
 */
using System;
using System.Security.Cryptography;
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
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Bridger.Activity;

namespace VeldaRel.Bridger.Download
{
	/// <summary>
	/// Question tasks carry more metadata than the other tasks: a display name, a category,
	/// category names and a metadata version.
	/// </summary>
	public class DradarelQuestionDownloadTask : DradarelDownloadTask
	{
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 InitQuestionDownloadTask(IntPtr task, IntPtr questionManager);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 QuestionDownloadTaskSetQuestion(IntPtr task, IntPtr guid, Int32 version, IntPtr zipFile);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern IntPtr QuestionDownloadTaskQuestionManager(IntPtr task);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void QuestionDownloadTaskSetName(IntPtr task, IntPtr name);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void QuestionDownloadTaskSetCategory(IntPtr task, ref DradarelCourseCategory categroy);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void QuestionDownloadTaskSetCategoryName(IntPtr task, ref DradarelInnerCourseCategoryName categroyName);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern void QuestionDownloadTaskSetMetadataVersion(IntPtr task, Int32 version);

		public DradarelQuestionDownloadTask(IntPtr taskPtr, bool addRef = false)
            : base(taskPtr, addRef)
        {
        }
        /// <summary>
        /// The base Dispose is called from the finalizer, so a wrapper that was never disposed
        /// still goes through it when it is collected.
        /// </summary>
        ~DradarelQuestionDownloadTask()
        {
            Dispose();
        }

		/// <summary>
		/// Binds the task to the question manager's native pointer and returns the native status
		/// code.
		/// </summary>
		public Int32 Init(DradarelQuestionManager manager)
		{
			return InitQuestionDownloadTask(BasePtr, manager.Ptr());
		}

		/// <summary>
		/// The guid is sent as UTF-8 and the zip path as ANSI, and the native status is returned.
		/// </summary>
		public Int32 SetQuestion(string guid, Int32 version, string zipFile)
		{
			String2Utf8PtrConverter guidConverter = new String2Utf8PtrConverter(guid);

			IntPtr guidPtr = guidConverter.Ptr();
			IntPtr zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
			var ret = QuestionDownloadTaskSetQuestion(BasePtr, guidPtr, version, zipFilePtr);
			return ret;
		}

		/// <summary>
		/// Returns null when the native task has no manager. Otherwise it wraps the pointer,
		/// passing true as the second argument, unlike the constructors' default of false.
		/// </summary>
		public DradarelQuestionManager QuestionManager()
		{
			var ptr = QuestionDownloadTaskQuestionManager(BasePtr);
			var ret = ptr == IntPtr.Zero ? null : new DradarelQuestionManager(ptr, true);
			return ret;
		}

		public void SetName(string name)
		{
			// The name is converted to UTF-8 before it is passed.
			String2Utf8PtrConverter nameConverter = new String2Utf8PtrConverter(name);
			QuestionDownloadTaskSetName(BasePtr, nameConverter.Ptr());
		}

		public void SetCategory(DradarelCourseCategory categroy)
		{
			// The by-value parameter is passed to native code by ref, so the native side reads
			// this local copy.
			QuestionDownloadTaskSetCategory(BasePtr, ref categroy);
		}

		public void SetCategoryName(DradarelCourseCategoryName categoryName)
		{
			// Each of the three names becomes a UTF-8 byte array built with a size argument of 260
			// before the struct is passed by ref.
			DradarelInnerCourseCategoryName innerCategoryName;
			innerCategoryName.study_stage_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.study_stage_name, 260);
			innerCategoryName.grade_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.grade_name, 260);
			innerCategoryName.subject_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(categoryName.subject_name, 260);
			QuestionDownloadTaskSetCategoryName(BasePtr, ref innerCategoryName);
		}

		public void SetMetadataVersion(Int32 version)
		{
			QuestionDownloadTaskSetMetadataVersion(BasePtr, version);
		}

		/// <summary>
		/// Applies the fields in a fixed order: question, name, metadata version, category, then
		/// category names. A null, empty or whitespace name skips SetName, so any name set earlier
		/// is kept. SetQuestion's status is not returned.
		/// </summary>
		public void SetInfo(QuestionTaskInfo info)
		{
			SetQuestion(info.Guid, info.Version, info.ZipFile);
			if(!string.IsNullOrWhiteSpace(info.Name)) SetName(info.Name);
			SetMetadataVersion(info.InfoVersion);
			SetCategory(info.Category);
			SetCategoryName(info.CategoryName);
		}
	}

	/// <summary>
	/// Task for an answer package, identified by guid and version plus a zip path.
	/// </summary>
	public class DradarelAnswerPackageDownloadTask : DradarelDownloadTask
	{
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 AnswerPackageDownloadTaskInit(IntPtr downloader, IntPtr manager);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 AnswerPackageDownloadTaskSetDownloadFile(IntPtr downloader, IntPtr guid,
            Int32 version, IntPtr zipFile);

		public DradarelAnswerPackageDownloadTask(IntPtr taskPtr, bool addRef = false)
            : base(taskPtr, addRef)
        {
        }
        ~DradarelAnswerPackageDownloadTask()
        {
            Dispose();
        }

		/// <summary>
		/// Binds the task to the answer package manager and returns the native status.
		/// </summary>
		public Int32 Init(DradarelAnswerPackageManager manager)
		{
			return AnswerPackageDownloadTaskInit(BasePtr, manager.Ptr());
		}

		/// <summary>
		/// Follows the same guid-as-UTF-8, path-as-ANSI convention as SetQuestion.
		/// </summary>
		public Int32 SetDownloadFile(string guid, Int32 version, string zipFile)
		{
			String2Utf8PtrConverter guidConverter = new String2Utf8PtrConverter(guid);

			IntPtr guidPtr = guidConverter.Ptr();
			IntPtr zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
			var ret = AnswerPackageDownloadTaskSetDownloadFile(BasePtr, guidPtr, version, zipFilePtr);
			return ret;
		}
	}

	/// <summary>
	/// Task for a marking package, with the same Init and SetDownloadFile pattern as the answer
	/// package task.
	/// </summary>
	public class DradarelMarkingPackageDownloadTask : DradarelDownloadTask
	{
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 MarkingPackageDownloadTaskInit(IntPtr downloader, IntPtr manager);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 MarkingPackageDownloadTaskSetDownloadFile(IntPtr downloader, IntPtr guid, Int32 version, IntPtr zipFile);

		public DradarelMarkingPackageDownloadTask(IntPtr taskPtr, bool addRef = false)
            : base(taskPtr, addRef)
        {
        }
        ~DradarelMarkingPackageDownloadTask()
        {
            Dispose();
        }

		public Int32 Init(DradarelMarkingPackageManager manager)
		{
			// Returns the native status of binding the task to the marking package manager.
			return MarkingPackageDownloadTaskInit(BasePtr, manager.Ptr());
		}

		public Int32 SetDownloadFile(string guid, Int32 version, string zipFile)
		{
			// The guid is sent as UTF-8 and the zip path as ANSI.
			String2Utf8PtrConverter guidConverter = new String2Utf8PtrConverter(guid);

			IntPtr guidPtr = guidConverter.Ptr();
			IntPtr zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
			var ret = MarkingPackageDownloadTaskSetDownloadFile(BasePtr, guidPtr, version, zipFilePtr);
			return ret;
		}
	}

	/// <summary>
	/// Task for course extension info, bound to a DradarelCourseExtInfoManager.
	/// </summary>
	public class DradarelCourseExtInfoDownloadTask : DradarelDownloadTask
	{
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 CourseExtInfoDownloadTaskInit(IntPtr downloader, IntPtr manager);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 CourseExtInfoDownloadTaskSetDownloadFile(IntPtr downloader, IntPtr guid,
			Int32 version, IntPtr zipFile);

		public DradarelCourseExtInfoDownloadTask(IntPtr taskPtr, bool addRef = false)
            : base(taskPtr, addRef)
        {
        }
        ~DradarelCourseExtInfoDownloadTask()
        {
            Dispose();
        }

		public Int32 Init(DradarelCourseExtInfoManager manager)
		{
			// Returns the native status of binding the task to the extension info manager.
			return CourseExtInfoDownloadTaskInit(BasePtr, manager.Ptr());
		}

		public Int32 SetDownloadFile(string guid, Int32 version, string zipFile)
		{
			// The guid is sent as UTF-8 and the zip path as ANSI; the native status is returned.
			String2Utf8PtrConverter guidConverter = new String2Utf8PtrConverter(guid);

			IntPtr guidPtr = guidConverter.Ptr();
			IntPtr zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
			var ret = CourseExtInfoDownloadTaskSetDownloadFile(BasePtr, guidPtr, version, zipFilePtr);
			return ret;
		}
	}

	/// <summary>
	/// Task for a general file, identified by an md5 string rather than a guid. Its Init also takes
	/// an output path and a file name.
	/// </summary>
	public class DradarelGeneralFileDownloadTask : DradarelDownloadTask
	{
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 GeneralFileDownloadTaskInit(IntPtr downloader, IntPtr manager, IntPtr outputPath, IntPtr fileName);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 GeneralFileDownloadTaskSetDownloadFile(IntPtr downloader, IntPtr md5,
			Int32 version, IntPtr zipFile);

		public DradarelGeneralFileDownloadTask(IntPtr taskPtr, bool addRef = false)
			: base(taskPtr, addRef)
		{
		}
		~DradarelGeneralFileDownloadTask()
		{
			Dispose();
		}

		/// <summary>
		/// Both the output path and the file name are sent as ANSI strings, together with the
		/// manager's native pointer.
		/// </summary>
		public Int32 Init(DradarelGeneralFileManager manager, string outputPath, string fileName)
		{
			IntPtr outputPathPtr = Marshal.StringToHGlobalAnsi(outputPath);
			IntPtr fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
			return GeneralFileDownloadTaskInit(BasePtr, manager.Ptr(), outputPathPtr, fileNamePtr);
		}

		public Int32 SetDownloadFile(string md5, Int32 version, string zipFile)
		{
			// The md5 is sent as UTF-8, in the same way the guid is in the other tasks.
			String2Utf8PtrConverter md5Converter = new String2Utf8PtrConverter(md5);

			IntPtr md5Ptr = md5Converter.Ptr();
			IntPtr zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
			var ret = GeneralFileDownloadTaskSetDownloadFile(BasePtr, md5Ptr, version, zipFilePtr);
			return ret;
		}
	}

	/// <summary>
	/// Task for an activity package, bound to a DradarelActivityManager.
	/// </summary>
	public class DradarelActivityDownloadTask : DradarelDownloadTask
	{
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 ActivityDownloadTaskInit(IntPtr downloader, IntPtr manager);
		[DllImport("fc_downloader.dll", CallingConvention = CallingConvention.StdCall)]
		protected static extern Int32 ActivityDownloadTaskSetDownloadFile(IntPtr downloader, IntPtr guid,
            Int32 version, IntPtr zipFile);

		public DradarelActivityDownloadTask(IntPtr taskPtr, bool addRef = false)
            : base(taskPtr, addRef)
        {
        }

        ~DradarelActivityDownloadTask()
        {
            Dispose();
        }

		public Int32 Init(DradarelActivityManager manager)
		{
			// Returns the native status of binding the task to the activity manager.
			var ret = ActivityDownloadTaskInit(BasePtr, manager.Ptr());
			return ret;
		}

		public Int32 SetDownloadFile(string guid, Int32 version, string zipFile)
		{
			// The guid is sent as UTF-8 and the zip path as ANSI; the native status is returned.
			String2Utf8PtrConverter guidConverter = new String2Utf8PtrConverter(guid);

			IntPtr guidPtr = guidConverter.Ptr();
			IntPtr zipFilePtr = Marshal.StringToHGlobalAnsi(zipFile);
			var ret = ActivityDownloadTaskSetDownloadFile(BasePtr, guidPtr, version, zipFilePtr);
			return ret;
		}
	}
}

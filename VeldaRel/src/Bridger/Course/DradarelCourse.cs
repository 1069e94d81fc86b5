/*
 * Wraps a native course handle from fc_course_question.dll, exposing its fields through StdCall
 * P/Invoke. Each public method passes BasePtr to a native export and converts the result: UTF-8
 * pointers or byte buffers become strings, file paths are read as ANSI, and nonzero handles become
 * wrapper objects that take their own reference. Course info crosses the boundary as one struct,
 * so the single-field setters read the whole info, change one field, write it back and save. The
 * constructor can add a reference, and Dispose or the finalizer releases it once.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.ExtInfo;

namespace VeldaRel.Bridger.Course
{
	public class DradarelCourse : DradarelRef, IDisposable
	{
		/// <summary>
		/// Set once the release path has run, so Dispose and the finalizer together give up the
		/// native reference at most once.
		/// </summary>
		private bool _disposed;

		#region DllImport

		/// <summary>
		/// Every import takes the native course pointer as its first argument. Those returning
		/// IntPtr hand back native strings or handles that the public methods below convert.
		/// </summary>
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr CourseGuid(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern uint CourseId(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void SetCourseId(IntPtr course, uint id);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern DradarelCourseVersion CourseVersion(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CoureDuration(IntPtr course);

		/// <summary>
		/// The getter fills a struct through out and the setter reads one passed by ref; both use
		/// DradarelInnerCourseInfo, which mixes pointer fields with fixed byte buffers.
		/// </summary>
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void CourseInfo(IntPtr course, out DradarelInnerCourseInfo info);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void SetCourseInfo(IntPtr course, ref DradarelInnerCourseInfo info);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int SaveCourseInfo(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr ContentZipFile(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr GetCourseQuestions(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void SetContentVersion(IntPtr course, int version);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void SetInfoVersion(IntPtr course, int version);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern DradarelCourseContentType ContentType(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr CourseBaiduVideo(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr CourseExtInfoZipFile(IntPtr course);

		/// <summary>
		/// The file name goes in as a pointer to an ANSI string that the caller builds, as
		/// LoadExtInfoFromZipFile does.
		/// </summary>
		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseLoadExtInfoFromZipFile(IntPtr course, IntPtr filename);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr CourseExtInfo(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern void CourseSetExtInfoVersion(IntPtr course, int version);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseCacheUserId(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern int CourseCacheClassId(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern DradarelClientType CourseCacheClientType(IntPtr course);

		[DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr CourseKeyPointInfo(IntPtr course);
		#endregion


		/// <summary>
		/// With addRef true the wrapper takes its own reference, for pointers the caller keeps
		/// using. With false it adopts the reference already held. A zero pointer is stored without
		/// AddRef. Borrowed pointers (callbacks, lookups) are the default.
		/// </summary>
		public DradarelCourse(IntPtr ptr, bool addRef = true)
		{
			// BasePtr is stored first because AddRef is called with BasePtr, not with the
			// argument.
			BasePtr = ptr;
			if (addRef && ptr != IntPtr.Zero)
			{
				AddRef(BasePtr);
			}
		}

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the reference is already released, so the finalizer is not
			// needed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both the Dispose path and the finalizer path release the native reference; the disposing
		/// flag changes nothing here.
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
			// A zero pointer, from a zero handle or from an earlier release, makes this a no-op.
			if (BasePtr == IntPtr.Zero) return;

			Release(BasePtr);
			// Zeroing BasePtr keeps a second release from reaching the base Release, but later
			// interface calls then pass IntPtr.Zero to the native functions.
			BasePtr = IntPtr.Zero;
		}

		~DradarelCourse()
		{
			Dispose(false);
		}
		#endregion

		#region Interface
		public string CourseGuid()
		{
			// The native GUID comes back as a UTF-8 pointer, not as ANSI like the zip file paths.
			var ptr = CourseGuid(BasePtr);
			var str = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
			return str;
		}

		public uint CourseId()
		{
			var ret = CourseId(BasePtr);
			return ret;
		}

		public void SetCourseId(uint id)
		{
			SetCourseId(BasePtr, id);
		}

		public DradarelCourseVersion CourseVersion()
		{
			var version = CourseVersion(BasePtr);
			return version;
		}

		public int Duration()
		{
			var duration = CoureDuration(BasePtr);
			return duration;
		}

		public string Name()
		{
			// The whole info struct is fetched even though only the name buffer is converted.
			DradarelInnerCourseInfo info;
			CourseInfo(BasePtr, out info);

			DradarelCourseInfo ret = new DradarelCourseInfo();
			ret.name = DradarelStringConverter.Utf8BytesToUnicodeString(info.name);
			return ret.name;
		}

		/// <summary>
		/// Text comes back in two forms. guid, create_time, last_modify_time and
		/// thumbnail_file_name are UTF-8 pointers, and the rest are fixed UTF-8 byte buffers.
		/// </summary>
		public DradarelCourseInfo CourseInfo()
		{
			DradarelInnerCourseInfo info;
			CourseInfo(BasePtr, out info);

			// Each string field is decoded by the form its native field has: pointer fields
			// through Utf8IntPtrToUnicodeString, buffer fields through Utf8BytesToUnicodeString.
			DradarelCourseInfo ret = new DradarelCourseInfo
			{
				guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.guid),
				id = info.id,
				create_time = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.create_time),
				description = DradarelStringConverter.Utf8BytesToUnicodeString(info.description),
				duration = info.duration,
				subject_name = DradarelStringConverter.Utf8BytesToUnicodeString(info.subject_name),
				subject_type = info.subject_type,
				last_modify_time = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.last_modify_time),
				name = DradarelStringConverter.Utf8BytesToUnicodeString(info.name),
				thumbnail_file_name = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.thumbnail_file_name),
				content_type = info.content_type,
				study_stage = info.study_stage,
				study_stage_name = DradarelStringConverter.Utf8BytesToUnicodeString(info.study_stage_name),
				grade = info.grade,
				grade_name = DradarelStringConverter.Utf8BytesToUnicodeString(info.grade_name),
				tag = DradarelStringConverter.Utf8BytesToUnicodeString(info.tag),
			};

			return ret;
		}

		public void SetCourseInfo(DradarelCourseInfo info)
		{
			DradarelInnerCourseInfo inner;

			// The four pointer fields each get their own String2Utf8PtrConverter, whose Ptr() is
			// stored in the struct before SetCourseInfo is called.
			String2Utf8PtrConverter conv = new String2Utf8PtrConverter(info.create_time);
			inner.create_time = conv.Ptr();
			conv = new String2Utf8PtrConverter(info.guid);
			inner.guid = conv.Ptr();
			conv = new String2Utf8PtrConverter(info.last_modify_time);
			inner.last_modify_time = conv.Ptr();
			conv = new String2Utf8PtrConverter(info.thumbnail_file_name);
			inner.thumbnail_file_name = conv.Ptr();

			// Buffer fields are encoded by UnicodeStringToUtf8Bytes with a size argument of 260,
			// the same for all six.
			inner.name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.name, 260);
			inner.id = info.id;
			inner.subject_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.subject_name, 260);
			inner.subject_type = info.subject_type;
			inner.study_stage_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.study_stage_name, 260);
			inner.study_stage = info.study_stage;
			inner.grade_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.grade_name, 260);
			inner.grade = info.grade;
			inner.description = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.description, 260);
			inner.duration = info.duration;
			inner.content_type = info.content_type;
			inner.tag = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.tag, 260);

			SetCourseInfo(BasePtr, ref inner);
		}

		/// <summary>
		/// Read, change, write, save: every other info field makes a round trip through decoding
		/// and encoding, and the name is only persisted by the SaveCourseInfo call at the end.
		/// </summary>
		public void SetName(string name)
		{
			var info = CourseInfo();
			info.name = name;
			SetCourseInfo(info);
			SaveCourseInfo();
		}

		public int SaveCourseInfo()
		{
			// The native int result is returned as is, and SetName and SaveTag ignore it.
			var ret = SaveCourseInfo(BasePtr);
			return ret;
		}

		public string ContentZipFile()
		{
			var ptr = ContentZipFile(BasePtr);
			// The zip path is read as ANSI, unlike the UTF-8 info strings.
			var ret = Marshal.PtrToStringAnsi(ptr);
			return ret;
		}

		public DradarelQuestions GetCourseQuestions()
		{
			var ptr = GetCourseQuestions(BasePtr);
			// A zero handle gives null. Otherwise the wrapper is built with addRef true, so it
			// holds its own reference and needs its own disposal.
			var ret = ptr == IntPtr.Zero ? null : new DradarelQuestions(ptr, true);
			return ret;
		}

		public int QuestionCount()
		{
			// When there is no question set, the count is 0.
			var questions = GetCourseQuestions();
			var ret = questions != null ? questions.Count() : 0;
			return ret;
		}

		public void SetContentVersion(int version)
		{
			SetContentVersion(BasePtr, version);
		}

		public void SetInfoVersion(int version)
		{
			SetInfoVersion(BasePtr, version);
		}

		public DradarelCourseContentType ContentType()
		{
			var type = ContentType(BasePtr);
			return type;
		}

		public DradarelCourseBaiduVideo CourseBaiduVideo()
		{
			var ptr = CourseBaiduVideo(BasePtr);
			// As with the questions, a zero handle gives null and a nonzero one gives a wrapper
			// holding its own reference.
			var ret = ptr == IntPtr.Zero ? null : new DradarelCourseBaiduVideo(ptr, true);
			return ret;
		}

		public string ExtInfoZipFile()
		{
			var ptr = CourseExtInfoZipFile(BasePtr);
			var ret = Marshal.PtrToStringAnsi(ptr);
			return ret;
		}

		public int LoadExtInfoFromZipFile(string file)
		{
			// StringToHGlobalAnsi copies the path into unmanaged memory for the native call.
			var ptr = Marshal.StringToHGlobalAnsi(file);
			var ret = CourseLoadExtInfoFromZipFile(BasePtr, ptr);
			return ret;
		}

		public DradarelCourseExtInfo ExtInfo()
		{
			var ptr = CourseExtInfo(BasePtr);
			// The extension info wrapper also takes its own reference.
			var ret = ptr == IntPtr.Zero ? null : new DradarelCourseExtInfo(ptr, true);
			return ret;
		}

		public void SetExtInfoVersion(int version)
		{
			CourseSetExtInfoVersion(BasePtr, version);
		}

		public int CacheUserId()
		{
			// User id, class id and client type are read from values the native course caches.
			var ret = CourseCacheUserId(BasePtr);
			return ret;
		}

		public int CacheClassId()
		{
			var ret = CourseCacheClassId(BasePtr);
			return ret;
		}

		public DradarelClientType ClientType()
		{
			var ret = CourseCacheClientType(BasePtr);
			return ret;
		}

		public void SaveCourseName(string name)
		{
			// Takes the same steps as SetName: read the full info, replace the name, write it
			// back, then save.
			DradarelCourseInfo info = CourseInfo();
			info.name = name;
			SetCourseInfo(info);
			SaveCourseInfo();
		}

		public string Tag()
		{
			// The whole info struct is fetched and converted, but only the tag is returned.
			DradarelCourseInfo info = CourseInfo();
			string name = info.tag;
			return name;
		}

		public void SaveTag(string tag)
		{
			// Read, change, write, save, as in SetName, but for the tag buffer.
			DradarelCourseInfo info = CourseInfo();
			info.tag = tag;
			SetCourseInfo(info);
			SaveCourseInfo();
		}
		#endregion
	}
}

/*
 * Wraps a native course object from fc_course_question.dll and forwards each public method to a
 * same-named stdcall import, passing BasePtr as the course argument. Course info crosses the
 * boundary as an inner struct. Reads convert its UTF-8 pointer and byte-array fields into a
 * managed DradarelCourseInfo, and writes build a new inner struct the opposite way. The name and
 * tag setters read the full info, change one field, write it all back and then call
 * SaveCourseInfo. Child objects (questions, video info, ext info) come back as null for a zero
 * pointer, or as wrappers built with addRef true. The native pointer is released once, by Dispose
 * or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// 课件相关
    /// </summary>
    public class DradarelCourse : DradarelRef, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose(bool), whether it comes from Dispose or the finalizer, so the
        /// release path runs at most once per instance.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Every import takes the course pointer first. After Dispose, BasePtr is zero, so any
        /// public method called then would pass IntPtr.Zero to the native side.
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
        private static extern Int32 CoureDuration(IntPtr course);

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
        private static extern void SetContentVersion(IntPtr course, Int32 version);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SetInfoVersion(IntPtr course, Int32 version);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelCourseContentType ContentType(IntPtr course);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CourseBaiduVideo(IntPtr course);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CourseExtInfoZipFile(IntPtr course);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 CourseLoadExtInfoFromZipFile(IntPtr course, IntPtr filename);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CourseExtInfo(IntPtr course);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void CourseSetExtInfoVersion(IntPtr course, Int32 version);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CourseCacheUserId(IntPtr course);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CourseCacheClassId(IntPtr course);

        [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelClientType CourseCacheClientType(IntPtr course);

        /// <summary>
        /// Wraps an existing native pointer. With addRef true the inherited AddRef is called first,
        /// as the child getters in this class do. With false, Release is still called on dispose,
        /// so the wrapper takes over the reference the caller held.
        /// </summary>
        public DradarelCourse(IntPtr ptr, bool addRef)
        {
            BasePtr = ptr;
            // A zero pointer is stored but never AddRef'd, and Release skips it later as well.
            if (addRef && ptr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing branch holds nothing, so Dispose and the finalizer do the same work:
        /// release the one native pointer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                }

                // Call the appropriate methods to clean up
                // unmanaged resources here.
                // If disposing is false,
                // only the following code is executed.

                Release();
            }
            // Assigned even when it is already true, so a repeated Dispose finds it set and does
            // nothing.
            _disposed = true;
        }

        /// <summary>
        /// 释放原始dll对象指针
        /// </summary>
        private void Release()
        {
            // A wrapper built on IntPtr.Zero, or one already released, has nothing to hand back.
            if (BasePtr == IntPtr.Zero) return;

            // Calls the inherited Release overload that takes the pointer, not this parameterless
            // method.
            Release(BasePtr);
            // Zeroed so the guard above stops any later release of the same pointer.
            BasePtr = IntPtr.Zero;
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~DradarelCourse()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// UUID标识
        /// </summary>
        /// <returns></returns>
        public String CourseGuid()
        {
            // The native call returns a UTF-8 string pointer, which is converted to a managed
            // string; this method does not free it.
            var guidPtr = CourseGuid(BasePtr);
            var guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(guidPtr);
            return guid;
        }



        /// <summary>
        /// 课件Id
        /// </summary>
        /// <returns></returns>
        public UInt32 CourseId()
        {
            var id = CourseId(BasePtr);
            return id;
        }

        /// <summary>
        /// 设置课件的Id
        /// </summary>
        /// <param name="id"></param>
        public void SetCourseId(UInt32 id)
        {
            SetCourseId(BasePtr, id);
        }

        /// <summary>
        /// 课件的版本信息
        /// </summary>
        /// <returns></returns>
        public DradarelCourseVersion CourseVersion()
        {
            var version = CourseVersion(BasePtr);
            return version;
        }

        /// <summary>
        /// 课件时长
        /// </summary>
        /// <returns></returns>
        public Int32 CoureDuration()
        {
            var duration = CoureDuration(BasePtr);
            return duration;
        }


        /// <summary>
        /// 课件名称
        /// </summary>
        /// <returns></returns>
        public String Name()
        {
            // Fetches the whole info struct just to convert its name. The name is a fixed byte
            // array rather than a pointer, so the bytes converter is used.
            DradarelInnerCourseInfo info;
            CourseInfo(BasePtr, out info);

            // This temporary only carries the converted name; its other fields keep their
            // defaults.
            var info2 = new DradarelCourseInfo();
            info2.name = DradarelStringConverter.Utf8BytesToUnicodeString(info.name);

            return info2.name;
        }

        /// <summary>
        /// 课件信息
        /// </summary>
        /// <returns></returns>
        public DradarelCourseInfo CourseInfo()
        {
            // Copies the native info into the inner struct and converts it field by field. Guid,
            // create time, last modify time and thumbnail file name arrive as UTF-8 pointers.
            // Name, description, subject name, study stage name, grade name and tag arrive as
            // UTF-8 byte arrays. Numeric and enum fields are copied as they are.
            DradarelInnerCourseInfo info;
            CourseInfo(BasePtr, out info);

            // Declared without new, which C# allows only for a struct whose every field is
            // assigned before use. A field added to DradarelCourseInfo needs a line below, or this
            // method will not compile.
            DradarelCourseInfo info2;
            info2.guid = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.guid);
            info2.id = info.id;
            info2.create_time = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.create_time);
            info2.description = DradarelStringConverter.Utf8BytesToUnicodeString(info.description);
            info2.duration = info.duration;
            info2.subject_name = DradarelStringConverter.Utf8BytesToUnicodeString(info.subject_name);
            info2.subject_type = info.subject_type;
            info2.last_modify_time = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.last_modify_time);
            info2.name = DradarelStringConverter.Utf8BytesToUnicodeString(info.name);
            info2.thumbnail_file_name = DradarelStringConverter.Utf8IntPtrToUnicodeString(info.thumbnail_file_name);
            info2.content_type = info.content_type;
            info2.study_stage = info.study_stage;
            info2.study_stage_name = DradarelStringConverter.Utf8BytesToUnicodeString(info.study_stage_name);
            info2.grade = info.grade;
            info2.grade_name = DradarelStringConverter.Utf8BytesToUnicodeString(info.grade_name);
            info2.tag = DradarelStringConverter.Utf8BytesToUnicodeString(info.tag);
            return info2;
        }

        /// <summary>
        /// 设置课件信息
        /// </summary>
        /// <param name="info"></param>
        public void SetCourseInfo(DradarelCourseInfo info)
        {
            // The reverse of CourseInfo(). Pointer fields get UTF-8 buffers from
            // String2Utf8PtrConverter, array fields get bytes from UnicodeStringToUtf8Bytes, and
            // the filled struct goes to the native setter by ref.
            var info2 = new DradarelInnerCourseInfo();
            info2.create_time = new String2Utf8PtrConverter(info.create_time).Ptr();
            info2.guid = new String2Utf8PtrConverter(info.guid).Ptr();
            info2.last_modify_time = new String2Utf8PtrConverter(info.last_modify_time).Ptr();
            info2.thumbnail_file_name = new String2Utf8PtrConverter(info.thumbnail_file_name).Ptr();
            // All six byte-array fields are built with the same length argument, 260.
            info2.name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.name, 260);
            info2.id = info.id;
            info2.subject_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.subject_name, 260);
            info2.subject_type = info.subject_type;
            info2.study_stage_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.study_stage_name, 260);
            info2.study_stage = info.study_stage;
            info2.grade_name = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.grade_name, 260);
            info2.grade = info.grade;
            info2.description = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.description, 260);
            info2.duration = info.duration;
            info2.content_type = info.content_type;
            info2.tag = DradarelStringConverter.UnicodeStringToUtf8Bytes(info.tag, 260);
            // This method does not call SaveCourseInfo itself. SetName, SaveCourseName and SaveTag
            // make that call right after it.
            SetCourseInfo(BasePtr, ref info2);
        }

        /// <summary>
        /// 设置课件名称
        /// </summary>
        /// <param name="name"></param>
        public void SetName(String name)
        {
            // Read-modify-write. The full info is read, only the name is replaced, and the whole
            // struct is written back. Every other field therefore makes a round trip through the
            // string conversions before SaveCourseInfo runs.
            var info = CourseInfo();
            info.name = name;
            SetCourseInfo(info);
            SaveCourseInfo();
        }

        /// <summary>
        /// 保存课件信息
        /// </summary>
        /// <returns></returns>
        public int SaveCourseInfo()
        {
            // Returns the native result code unchanged.
            var iRet = SaveCourseInfo(BasePtr);
            return iRet;
        }

        /// <summary>
        /// 课件内容文件(ZIP格式)
        /// </summary>
        /// <returns></returns>
        public String ContentZipFile()
        {
            // Unlike the info strings, this path is read as ANSI with PtrToStringAnsi rather than
            // with the UTF-8 converter.
            var filePtr = ContentZipFile(BasePtr);
            var file = Marshal.PtrToStringAnsi(filePtr);
            return file;
        }

        /// <summary>
        /// 获取课件的习题集
        /// </summary>
        /// <returns></returns>
        public DradarelQuestions GetCourseQuestions()
        {
            IntPtr ptr = GetCourseQuestions(BasePtr);
            // Null when the native side returns a zero pointer; otherwise a DradarelQuestions
            // built with addRef true.
            return ptr == IntPtr.Zero ? null : new DradarelQuestions(ptr, true);
        }

        /// <summary>
        /// 习题的数量
        /// </summary>
        /// <returns></returns>
        public Int32 QuestionCount()
        {
            var questions = GetCourseQuestions();
            // Zero when the course has no question set; otherwise the count comes from the
            // wrapper's Count().
            var count = questions != null ? questions.Count() : 0;
            return count;
        }

        /// <summary>
        /// 设置课件的内容版本
        /// </summary>
        /// <param name="version"></param>
        public void SetContentVersion(Int32 version)
        {
            SetContentVersion(BasePtr, version);
        }

        /// <summary>
        /// 设置课件的信息版本
        /// </summary>
        /// <param name="version"></param>
        public void SetInfoVersion(Int32 version)
        {
            SetInfoVersion(BasePtr, version);
        }

        /// <summary>
        /// 课件内容类型
        /// </summary>
        /// <returns></returns>
        public DradarelCourseContentType ContentType()
        {
            var type = ContentType(BasePtr);
            return type;
        }

        /// <summary>
        /// 课件的百度视频信息
        /// </summary>
        /// <returns></returns>
        public DradarelCourseBaiduVideo CourseBaiduVideo()
        {
            var baiduVideoPtr = CourseBaiduVideo(BasePtr);
            // Same pattern as GetCourseQuestions: null for a zero pointer, else a wrapper built
            // with addRef true.
            var baiduVideo = baiduVideoPtr == IntPtr.Zero ? null : new DradarelCourseBaiduVideo(baiduVideoPtr, true);
            return baiduVideo;
        }

        /// <summary>
        /// 计算ExtInfo需要的zip文件路径
        /// </summary>
        /// <returns></returns>
        public String ExtInfoZipFile()
        {
            var ptr = CourseExtInfoZipFile(BasePtr);
            // Read as ANSI, like ContentZipFile.
            var filename = Marshal.PtrToStringAnsi(ptr);
            return filename;
        }

        /// <summary>
        /// 从输入的zip文件中载入课件的附加信息
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Int32 LoadExtInfoFromZipFile(String file)
        {
            // The file name is marshalled as an ANSI string into unmanaged memory, and that
            // pointer is what the native loader receives.
            var filePtr = Marshal.StringToHGlobalAnsi(file);

            // The native int result is returned to the caller as it is.
            var iRet = CourseLoadExtInfoFromZipFile(BasePtr, filePtr);
            return iRet;
        }

        /// <summary>
        /// 课件附加信息
        /// </summary>
        /// <returns></returns>
        public DradarelCourseExtInfo ExtInfo()
        {
            var extInfoPtr = CourseExtInfo(BasePtr);
            // Null for a zero pointer, else a DradarelCourseExtInfo built with addRef true.
            var extInfo = extInfoPtr == IntPtr.Zero ? null : new DradarelCourseExtInfo(extInfoPtr, true);
            return extInfo;
        }

        /// <summary>
        /// 设置课件附加信息的版本信息
        /// </summary>
        /// <param name="version"></param>
        public void SetExtInfoVersion(Int32 version)
        {
            CourseSetExtInfoVersion(BasePtr, version);
        }

        /// <summary>
        /// 从服务器载入课件时的userId
        /// </summary>
        /// <returns></returns>
        public Int32 CacheUserId()
        {
            var userId = CourseCacheUserId(BasePtr);
            return userId;
        }

        /// <summary>
        /// 从服务器载入课件时的classId
        /// </summary>
        /// <returns></returns>
        public Int32 CacheClassId()
        {
            var classId = CourseCacheClassId(BasePtr);
            return classId;
        }

        /// <summary>
        /// 客户端类型
        /// </summary>
        /// <returns></returns>
        public DradarelClientType ClientType()
        {
            var clientType = CourseCacheClientType(BasePtr);
            return clientType;
        }

        /// <summary>
        /// Same sequence as SetName: read the full info, replace the name, write it back, then call
        /// SaveCourseInfo.
        /// </summary>
        public void SaveCourseName(String name)
        {
            var info = CourseInfo();
            info.name = name;
            SetCourseInfo(info);
            SaveCourseInfo();
        }

        public String Tag()
        {
            // Converts every info field through CourseInfo() just to return the tag.
            var info = CourseInfo();
            string tag = info.tag;
            return tag;
        }

        public void SaveTag(String tag)
        {
            // Like SaveCourseName but replaces the tag; all other fields are written back as they
            // were read.
            var info = CourseInfo();
            info.tag = tag;
            SetCourseInfo(info);
            SaveCourseInfo();
        }
    }
}

/*
 * Wraps one native extension item, held as a pointer in BasePtr, and exposes its fields as
 * getter/setter pairs over fc_course_question.dll exports. Most string fields are read as UTF-8
 * through DradarelStringConverter and written through String2Utf8PtrConverter, while the thumbnail
 * URL uses ANSI in both directions. Enum and uint fields cross without conversion. The constructor
 * can add a reference to the pointer it is given. Disposal or finalization releases one reference
 * through DradarelRef.Release and then zeroes BasePtr. Each getter asks the native item on every
 * call, and nothing is cached on the managed side.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using VeldaRel.Bridger.Common;

namespace VeldaRel.Bridger.ExtInfo
{
    public class DradarelCourseExtItemInfo : DradarelRef, IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool), so a repeated Dispose releases nothing more.
        /// </summary>
        private bool _disposed;

        #region from dll
        /// <summary>
        /// The native value is read directly as DradarelCourseExtItemType, so that enum's members
        /// must line up with the native values.
        /// </summary>
        [DllImport("fc_course_question.dll")]
        protected static extern DradarelCourseExtItemType ExtItemInfoType(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr ExtItemInfoName(IntPtr ptr);
        /// <summary>
        /// The setter imports return void, so the wrapper setters report no status.
        /// </summary>
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetName(IntPtr ptr, IntPtr name);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr ExtItemInfoUrl(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetUrl(IntPtr ptr, IntPtr url);
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr ExtItemInfoText(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetText(IntPtr ptr, IntPtr text);

        [DllImport("fc_course_question.dll")]
        protected static extern DradarelCourseLocationType ExtItemInfoCourseLocationType(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetCourseLocationType(IntPtr ptr, DradarelCourseLocationType type);
        
        /// <summary>
        /// The course id crosses as a 32-bit unsigned value on both read and write.
        /// </summary>
        [DllImport("fc_course_question.dll")]
		protected static extern uint ExtItemInfoCourseId(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetCourseId(IntPtr ptr, uint id);

		/// <summary>
		/// This pair takes and returns plain pointers that the wrapper treats as ANSI strings, not
		/// as UTF-8 like the other string fields.
		/// </summary>
		[DllImport("fc_course_question.dll")]
		protected static extern IntPtr ExtItemInfoCourseThumbnailUrl(IntPtr ptr);
		[DllImport("fc_course_question.dll")]
		protected static extern void ExtItemInfoSetCourseThumbnailUrl(IntPtr ptr, IntPtr url);

        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr ExtItemInfoCourseGuid(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetCourseGuid(IntPtr ptr, IntPtr guid);

        /// <summary>
        /// Content type uses DradarelCourseContentType from the Course namespace and is marshaled
        /// by its enum value.
        /// </summary>
        [DllImport("fc_course_question.dll")]
        protected static extern VeldaRel.Bridger.Course.DradarelCourseContentType ExtItemInfoCourseContentType(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetCourseContentType(IntPtr ptr, VeldaRel.Bridger.Course.DradarelCourseContentType type);

        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr ExtItemInfoAttatchmentMd5(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetAttatchmentMd5(IntPtr ptr, IntPtr md5Ptr);

        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr ExtItemInfoAttatchmentName(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetAttatchmentName(IntPtr ptr, IntPtr namePtr);
        
        [DllImport("fc_course_question.dll")]
        protected static extern IntPtr ExtItemInfoAttatchmentExtName(IntPtr ptr);
        [DllImport("fc_course_question.dll")]
        protected static extern void ExtItemInfoSetAttatchmentExtName(IntPtr ptr, IntPtr namePtr);
        #endregion

        /// <summary>
        /// Either way, Release later calls DradarelRef.Release once. With addRef false, the wrapper
        /// therefore ends up releasing a reference it did not add itself.
        /// </summary>
        public DradarelCourseExtItemInfo(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            // A zero pointer is stored but gets no AddRef, and Release skips it too.
            if (addRef && ptr != IntPtr.Zero)
            {
                DradarelRef.AddRef(BasePtr);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing branch has no managed members to free.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }
                // Runs on both the Dispose and finalizer paths, because the native reference must
                // be dropped even when the object is only collected.
                Release();
            }
            // Set outside the if, which changes nothing, since the flag only moves from false to
            // true.
            _disposed = true;
        }

        /// <summary>
        /// Drops one reference through the static DradarelRef.Release and zeroes BasePtr. After
        /// this, accessors on the same object hand IntPtr.Zero to native code.
        /// </summary>
        private void Release()
        {
            if (BasePtr == IntPtr.Zero)
                return;

            DradarelRef.Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        /// <summary>
        /// Covers wrappers that were never disposed; GC.SuppressFinalize in Dispose() keeps this
        /// from running after an explicit Dispose.
        /// </summary>
        ~DradarelCourseExtItemInfo()
        {
            Dispose(false);
        }

        /// <summary>获取扩展项目类型</summary>
        /// <returns>DradarelCourseExtItemType类型，http/file等</returns>
        public DradarelCourseExtItemType Type()
        {
            DradarelCourseExtItemType type = ExtItemInfoType(BasePtr);
            return type;
        }

        /// <summary>获取扩展项目名称</summary>
        /// <returns>名称：string</returns>
        public string Name()
        {
            IntPtr ptr = ExtItemInfoName(BasePtr);
            String name = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return name;
        }

        /// <summary>设置扩展项目名称</summary>
        /// <param name="name"></param>
        public void SetName(string name)
        {
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(name);
            ExtItemInfoSetName(BasePtr, c.Ptr());
        }

        /// <summary>获取扩展项目URL</summary>
        /// <returns>URL：string</returns>
        public string Url()
        {
            IntPtr ptr = ExtItemInfoUrl(BasePtr);
            String url = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return url;
        }

        /// <summary>设置扩展项目URL</summary>
        /// <param name="url"></param>
        public void SetUrl(string url)
        {
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(url);
            ExtItemInfoSetUrl(BasePtr, c.Ptr());
        }

        /// <summary>获取扩展项目文本信息</summary>
        /// <returns>文本：string</returns>
        public string Text()
        {
            IntPtr ptr = ExtItemInfoText(BasePtr);
            String text = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return text;
        }
        
        /// <summary>设置扩展项目文本信息</summary>
        /// <param name="text"></param>
        public void SetText(string text)
        {
            // Same pattern as SetName: UTF-8 conversion, then the native setter, with no status
            // returned.
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(text);
            ExtItemInfoSetText(BasePtr, c.Ptr());
        }

        /// <summary>获取课程定位类型</summary>
        /// <returns>DradarelCourseLocationType枚举类型</returns>
        public DradarelCourseLocationType CourseLocationType()
        {
            // Read as DradarelCourseLocationType, so this enum must keep the native layout and values.
            DradarelCourseLocationType type = ExtItemInfoCourseLocationType(BasePtr);
            return type;
        }

        /// <summary>设置课程定位类型</summary>
        /// <param name="type"></param>
        public void SetCourseLocationType(DradarelCourseLocationType type)
        {
            // The enum is passed by value, so any integer cast to DradarelCourseLocationType,
            // defined member or not, reaches native as is.
            ExtItemInfoSetCourseLocationType(BasePtr, type);
        }

		/// <summary>获取课程ID</summary>
		/// <returns>课程ID：uint</returns>
		public uint CourseId()
        {
            UInt32 id = ExtItemInfoCourseId(BasePtr);
            return id;
        }
        
        /// <summary>设置课程ID</summary>
        /// <param name="id"></param>
        public void SetCourseId(uint id)
        {
            ExtItemInfoSetCourseId(BasePtr, id);
        }

		/// <summary>获取课程缩略图URL</summary>
		/// <returns>缩略图URL：string</returns>
		public string CourseThumbnailUrl()
		{
			IntPtr ptr = ExtItemInfoCourseThumbnailUrl(BasePtr);
			// Marshal.PtrToStringAnsi returns null for a zero pointer and decodes with the system
			// ANSI code page, so characters outside that page do not round-trip as they would
			// through the UTF-8 getters.
			String url = Marshal.PtrToStringAnsi(ptr);
			return url;
		}

		/// <summary>设置课程缩略图URL</summary>
		/// <param name="url"></param>
		public void SetCourseThumbnailUrl(String url)
		{
			// StringToHGlobalAnsi copies the url into newly allocated unmanaged memory with a
			// terminating null, and returns IntPtr.Zero for a null url.
			IntPtr ptr = Marshal.StringToHGlobalAnsi(url);
			ExtItemInfoSetCourseThumbnailUrl(BasePtr, ptr);
		}

        /// <summary>获取课程内容GUID</summary>
        /// <returns>GUID: string</returns>
        public string CourseGuid()
        {
            IntPtr ptr = ExtItemInfoCourseGuid(BasePtr);
            String url = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return url;
        }

        /// <summary>设置课程内容GUID</summary>
        /// <param name="url"></param>
        public void SetCourseGuid(String url)
        {
            // Encoded with String2Utf8PtrConverter, the same conversion the manager classes use
            // for the GUIDs they pass to Find and CreateItem.
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(url);
            ExtItemInfoSetCourseGuid(BasePtr, c.Ptr());
        }

        /// <summary>获取课程内容类型</summary>
        /// <returns>内容类型：DradarelCourseContentType</returns>
        public VeldaRel.Bridger.Course.DradarelCourseContentType CourseContentType()
        {
            VeldaRel.Bridger.Course.DradarelCourseContentType type = ExtItemInfoCourseContentType(BasePtr);
            return type;
        }

        /// <summary>设置课程内容类型</summary>
        /// <param name="type"></param>
        public void SetCourseContentType(VeldaRel.Bridger.Course.DradarelCourseContentType type)
        {
            ExtItemInfoSetCourseContentType(BasePtr, type);
        }

        /// <summary>获取课程文件MD5值</summary>
        /// <returns>MD5: string</returns>
        public string AttatchmentMd5()
        {
            // Returns whatever text the native side holds, decoded from UTF-8; its format is not
            // checked here.
            IntPtr ptr = ExtItemInfoAttatchmentMd5(BasePtr);
            String url = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return url;
        }

        /// <summary>设置课程文件MD5值</summary>
        /// <param name="md5"></param>
        public void SetAttatchmentMd5(String md5)
        {
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(md5);
            ExtItemInfoSetAttatchmentMd5(BasePtr, c.Ptr());
        }

        /// <summary>获取MD5对应的文件名</summary>
        /// <returns>文件名：string</returns>
        public string AttatchmentName()
        {
            IntPtr ptr = ExtItemInfoAttatchmentName(BasePtr);
            String url = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return url;
        }

        /// <summary>设置课程文件名但不包括后缀，调用此函数后将自动生成MD5</summary>
        /// <param name="name"></param>
        public void SetAttatchmentName(String name)
        {
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(name);
            // This wrapper computes nothing itself; AttatchmentMd5 afterwards reads whatever value
            // the native side now holds.
            ExtItemInfoSetAttatchmentName(BasePtr, c.Ptr());
        }

        /// <summary>返回课程文件后缀名</summary>
        /// <returns>.后缀名：string</returns>
        public string AttatchmentExtName()
        {
            IntPtr ptr = ExtItemInfoAttatchmentExtName(BasePtr);
            String url = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return url;
        }

        /// <summary>设置课程文件后缀，仅用于文件类型为拓展用途：如文档、图像、音视频，课程内容/课程附件不受影响</summary>
        /// <param name="name"></param>
        public void SetAttatchmentExtName(String name)
        {
            String2Utf8PtrConverter c = new String2Utf8PtrConverter(name);
            ExtItemInfoSetAttatchmentExtName(BasePtr, c.Ptr());
        }
    }
}

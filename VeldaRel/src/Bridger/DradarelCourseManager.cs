/*
 * Wraps a native course cache manager from fc_course_manager.dll and keeps its handle in the
 * inherited BasePtr. Construction creates the native manager with four callbacks, makes sure the
 * cache directory exists, initializes it with that directory, a maximum count and a question
 * manager, and then runs Clean. The query and edit methods convert strings to ANSI or UTF-8
 * pointers and call the matching native function. Course pointers that come back are wrapped in
 * DradarelCourse objects, and a zero pointer becomes null. Search and Filter write their matches
 * into another manager. Native notifications are raised again as events on the thread that
 * delivered them.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Common;
using VeldaRel.Log;
using System.IO;

namespace VeldaRel.Bridger
{
    public class DradarelCourseManager : DradarelRef, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Keeps the four callback delegates reachable for the manager's lifetime, so they are not
        /// collected while native code holds them.
        /// </summary>
        private DradarelCourseMangerEvent _courseMangerEvent;

        /// <summary>
        /// The question manager given to Init. QuestionLibrary returns it, and Release disposes it
        /// only when _isOwn is true.
        /// </summary>
        private DradarelQuestionManager _manager;

        #region NATIVE_METHOD

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 CreateCourseManager(ref IntPtr manager, DradarelCourseMangerEvent sender);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ReleaseCourseManager(ref IntPtr manager);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Init(IntPtr manager, IntPtr path, int maxCount, IntPtr questionLibrary);  //初始化缓存目录以及最大缓存数目

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Count(IntPtr manager);              //获取缓存课件的数目

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr Course(IntPtr manager, int index);                         //根据index访问课件（按插入顺序）

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr Find(IntPtr manager, IntPtr guid);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CreateCourse(IntPtr manager, IntPtr guid, DradarelCourseContentType type);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Append(IntPtr manger, IntPtr course);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Remove(IntPtr manger, IntPtr course);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 RemoveAll(IntPtr manger);

        /// <summary>
        /// 清除不完整及没有使用的课时
        /// </summary>
        /// <param name="manger"></param>
        /// <returns></returns>
        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Clean(IntPtr manger);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr SaveAs(IntPtr manger, IntPtr course);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ReplaceContentFrom(IntPtr manger, IntPtr course);

        /// <summary>
        /// 优先搜索关联的课程管理器
        /// 关联的课程管理器为空时，没搜索到时，会重新
        /// </summary>
        /// <param name="manger"></param>
        /// <param name="associateManager"></param>
        /// <returns></returns>
        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 SetAssociateCourseManager(IntPtr manger, IntPtr associateManager);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MoveCourseFromAssociateCourseManager(IntPtr manger, IntPtr guid);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Search(IntPtr manger, IntPtr searched, IntPtr like);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Filter(IntPtr manger, IntPtr searched, ref DradarelInnerCourseFilterParam param);

        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr QuestionLibrary(IntPtr manger);
        
        #endregion

        #region DRADAREL_FUNCTION

        /// <summary>
        /// When false, the question manager belongs to another owner and is left undisposed.
        /// LocalCourseListViewModel creates its search managers this way, so disposing one does not
        /// dispose the main manager's library.
        /// </summary>
        private readonly bool _isOwn = true;
        public DradarelCourseManager(string path, int maxCount, DradarelQuestionManager manager, bool isOwn = true)
        {
            _isOwn = isOwn;
            Create(path, maxCount, manager);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release runs on both the Dispose path and the finalizer path. The _disposed flag turns
        /// repeat calls into no-ops.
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
            // The native manager is freed before the question manager it was initialized with is
            // disposed. BasePtr is zeroed so later wrapper calls pass zero rather than a freed
            // handle.
            if (BasePtr != IntPtr.Zero)
            {
                ReleaseCourseManager(ref BasePtr);
                BasePtr = IntPtr.Zero;
            }
            if (_isOwn && _manager != null)
            {
                _manager.Dispose();
            }
            // Cleared whether or not it was disposed, so QuestionLibrary returns null after
            // release.
            _manager = null;
        }

        ~DradarelCourseManager()
        {
            Dispose(false);
        }
        
        private void Create(string path, int maxCount, DradarelQuestionManager manager)
        {
            try
            {
                // The event struct is stored before CreateCourseManager runs, so the delegates are
                // already rooted when native code receives them.
                _courseMangerEvent = new DradarelCourseMangerEvent
                {
                    CourseAppendedCallback = CourseAppendedCallback,
                    CourseRemovedCallback = CourseRemovedCallback,
                    AllCourseRemovedCallback = AllCourseRemovedCallback,
                    SequenceChangedCallback = SequenceChangedCallback
                };
                CreateCourseManager(ref BasePtr, _courseMangerEvent);
                // The directory is created after the native manager exists and before Init, which
                // receives the same path.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                Init(path, maxCount, manager);
                // Clean runs right after Init on every construction. This applies to the main
                // cache and to each new search manager alike.
                Clean();
            }
            catch (Exception ex)
            {
                // Any failure, including one from Init or Clean, is only logged. The object is
                // still constructed, in whatever state had been reached.
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Courses reported by the appended and removed callbacks are wrapped with the same true
        /// flag that Course and Find use.
        /// </summary>
        public delegate void CourseAppendedEventHandle(DradarelCourse course);
        public event CourseAppendedEventHandle CourseAppended;
        protected virtual void OnCourseAppended(DradarelCourse course)
        {
            var handle = CourseAppended;
            if (handle != null) handle(course);
        }
        /// <summary>
        /// Registered with native code, and the event runs synchronously on the calling thread.
        /// Subscribers such as LocalCourseListViewModel switch to the UI dispatcher themselves.
        /// </summary>
        public void CourseAppendedCallback(IntPtr coursePtr)
        {
            OnCourseAppended(new DradarelCourse(coursePtr, true));
        }

        public delegate void CourseRemovedEventHandle(DradarelCourse course);
        public event CourseRemovedEventHandle CourseRemoved;
        protected virtual void OnCourseRemoved(DradarelCourse course)
        {
            var handle = CourseRemoved;
            if (handle != null) handle(course);
        }
        public void CourseRemovedCallback(IntPtr coursePtr)
        {
            OnCourseRemoved(new DradarelCourse(coursePtr, true));
        }

        public event AllCourseRemovedEventHandle AllCourseRemoved;
        protected virtual void OnAllCourseRemoved()
        {
            var handle = AllCourseRemoved;
            if (handle != null) handle();
        }
        public void AllCourseRemovedCallback()
        {
            OnAllCourseRemoved();
        }

        public event SequenceChangedEventHandle SequenceChanged;
        protected virtual void OnSequenceChanged()
        {
            var handle = SequenceChanged;
            if (handle != null) handle();
        }
        public void SequenceChangedCallback()
        {
            OnSequenceChanged();
        }

        /// <summary>
        /// The question manager is stored before native Init, so QuestionLibrary returns it even if
        /// the native call fails. manager must be non-null because its handle is read, and the path
        /// is sent as ANSI.
        /// </summary>
        public Int32 Init([In, MarshalAs(UnmanagedType.LPStr)] string path, int maxCount, DradarelQuestionManager manager)
        {
            _manager = manager;
            String2AnsiPtrConverter ptr = new String2AnsiPtrConverter(path);
            IntPtr pathPtr = ptr.Ptr();
            // maxCount is forwarded unchanged; the search managers in LocalCourseListViewModel
            // pass 0.
            Int32 ret = Init(BasePtr, pathPtr, maxCount, manager.Ptr());
            return ret;
        }

        public Int32 Count()
        {
            Int32 ret = Count(BasePtr);
            return ret;
        }

        public DradarelCourse Course(Int32 index)
        {
            // A zero pointer from native code becomes null instead of a wrapper.
            // LocalCourseListViewModel reads indexes from count-1 down, which gives newest-first
            // pages.
            IntPtr ptr = Course(BasePtr, index);
            return ptr == IntPtr.Zero ? null : new DradarelCourse(ptr, true);
        }

        public DradarelCourse Find([In, MarshalAs(UnmanagedType.LPStr)] string guid)
        {
            // The guid is sent as UTF-8, the same encoding the downloader uses for guid fields.
            String2Utf8PtrConverter ptr = new String2Utf8PtrConverter(guid);
            IntPtr guidPtr = ptr.Ptr();
            IntPtr ret = Find(BasePtr, guidPtr);
            return ret == IntPtr.Zero ? null : new DradarelCourse(ret, true);
        }

        /// <summary>
        /// 创建一个新的课时对象
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <returns>如果创建失败，返回空</returns>
        public DradarelCourse CreateCourse([In, MarshalAs(UnmanagedType.LPStr)] string guid, DradarelCourseContentType type)
        {
            String2Utf8PtrConverter ptr = new String2Utf8PtrConverter(guid);
            IntPtr guidPtr = ptr.Ptr();
            IntPtr ret = CreateCourse(BasePtr, guidPtr, type);
            // A created course is wrapped with false, as SaveAs does, while lookups and callbacks
            // use true.
            return ret == IntPtr.Zero ? null : new DradarelCourse(ret, false);
        }

        public Int32 Append(DradarelCourse course)
        {
            // A null course, or one without a native handle, returns -1 without reaching native
            // code; Remove follows the same rule.
            if (course == null || course.Ptr() == IntPtr.Zero) return -1;

            var ret = Append(BasePtr, course.Ptr());
            return ret;
        }

        public Int32 Remove(DradarelCourse course)
        {
            if (course == null || course.Ptr() == IntPtr.Zero) return -1;

            var ret = Remove(BasePtr, course.Ptr());
            return ret;
        }

        public Int32 RemoveAll()
        {
            var ret = RemoveAll(BasePtr);
            return ret;
        }

        public Int32 Clean()
        {
            var ret = Clean(BasePtr);
            return ret;
        }

        public DradarelCourse SaveAs(DradarelCourse oldDradarelCourse)
        {
            // oldDradarelCourse must be non-null, because its handle is read directly. A zero
            // result from native code becomes null.
            IntPtr newDradarelCourse = SaveAs(BasePtr, oldDradarelCourse.Ptr());
            return newDradarelCourse == IntPtr.Zero ? null : new DradarelCourse(newDradarelCourse, false);
        }

        public Int32 ReplaceContentFrom(DradarelCourse course)
        {
            // course must be non-null here as well. The native status code is returned unchanged.
            var ret = ReplaceContentFrom(BasePtr, course.Ptr());
            return ret;
        }

        public Int32 SetAssociateCourseManager(DradarelCourseManager manager)
        {
            // manager must be non-null, because its native handle is read directly.
            var ret = SetAssociateCourseManager(BasePtr, manager.Ptr());
            return ret;
        }

        public DradarelCourse MoveCourseFromAssociateCourseManager(string guid)
        {
            var tmpStr = new String2Utf8PtrConverter(guid);
            // The guid is sent as UTF-8. A found course is wrapped with true, like other lookups,
            // and a zero pointer gives null.
            var ptr = MoveCourseFromAssociateCourseManager(BasePtr, tmpStr.Ptr());
            DradarelCourse dradarelCourse = ptr == IntPtr.Zero ? null : new DradarelCourse(ptr, true);
            return dradarelCourse;
        }

        /// <summary>
        /// Writes matches into the given manager instead of returning them. like is sent as UTF-8
        /// and the native status code is returned.
        /// </summary>
        public Int32 Search(DradarelCourseManager manager, string like)
        {
            var tmpStr = new String2Utf8PtrConverter(like);
            var ret = Search(BasePtr, manager.Ptr(), tmpStr.Ptr()); 
            return ret;
        }

        public Int32 Filter(DradarelCourseManager manager, DradarelCourseFilterParam param)
        {
            // Only search needs converting; content_type and flag are copied.
            // LocalCourseListViewModel sets flag bit 1 when there is search text and bit 2 when a
            // content type is chosen.
            var tmpStr = new String2Utf8PtrConverter(param.search);
            var inner = new DradarelInnerCourseFilterParam
            {
                content_type = param.content_type,
                search = tmpStr.Ptr(),
                flag = param.flag
            };
            var ret = Filter(BasePtr, manager.Ptr(), ref inner);
            return ret;
        }

        /// <summary>
        /// Returns the object stored by Init. It is null after Release or if Init never ran.
        /// </summary>
        public DradarelQuestionManager QuestionLibrary()
        {
            return _manager;
        }

        #endregion
    };
}

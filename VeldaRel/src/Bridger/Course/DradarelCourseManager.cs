/*
 * Wraps a native course collection from fc_course_manager.dll. It creates the native manager with
 * four change callbacks, prepares a storage directory and binds a question manager, then offers
 * lookup, creation, append, removal, copy, search and filtering of courses. Courses cross the
 * boundary as pointers and come back wrapped in new DradarelCourse objects, or as null when the
 * native side returns zero. Native callbacks are forwarded to the public events on the calling
 * thread, without dispatching. On release the native manager is freed and, when this instance owns
 * it, the question manager is disposed as well. DradarelCourseFilterParam packs search text and a
 * content type into the flag word that Filter passes on.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Course
{
	public  class DradarelCourseManager : DradarelRef, IDisposable
	{
		#region Field
		private bool _disposed = false;
		/// <summary>
		/// When false, Release only drops the reference to the question manager and leaves it
		/// undisposed.
		/// </summary>
		private readonly bool _isOwn;
		/// <summary>
		/// Kept in a field so the callback delegates registered with native code remain reachable
		/// while this manager lives.
		/// </summary>
		private DradarelCourseMangerEvent _courseMangerEvent;
		private DradarelQuestionManager _manager;
		#endregion

		#region DLL
		[DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int  CreateCourseManager(ref IntPtr manager,DradarelCourseMangerEvent sender);
		[DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int ReleaseCourseManager(ref IntPtr manager); 
		[DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    public static extern int Init(IntPtr manager, IntPtr path, int maxCount,IntPtr questionLibrary);
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int Count(IntPtr manager);
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr Course(IntPtr manager, int index); 
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr Find(IntPtr manager, IntPtr guid);
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr CreateCourse(IntPtr manager, IntPtr guid, DradarelCourseContentType type);
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int Append(IntPtr manger, IntPtr course);
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int Remove(IntPtr manger, IntPtr course);
        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int RemoveAll(IntPtr manger);
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int Clean(IntPtr manger);
        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr SaveAs(IntPtr manger,IntPtr course);
        [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int ReplaceContentFrom(IntPtr manger, IntPtr course);
	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int SetAssociateCourseManager(IntPtr manger, IntPtr associateManager);

	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr MoveCourseFromAssociateCourseManager(IntPtr manger, IntPtr guid);


	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int Search(IntPtr manger, IntPtr searched, IntPtr like);

	    [DllImport("fc_course_manager.dll", CallingConvention = CallingConvention.StdCall)]
	    static extern int Filter(IntPtr manger, IntPtr searched, ref DradarelInnerCourseFilterParam param);

        #endregion

        /// <summary>
        /// isOwn defaults to true, so by default this manager disposes the question manager it was
        /// given when it is released.
        /// </summary>
        public DradarelCourseManager(string path,int maxCount,DradarelQuestionManager manager,bool isOwn = true)
		{
            _isOwn = isOwn;
			Create(path, maxCount, manager);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(Boolean disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// free managed resources
				}
				// free native resources if there are any
				Release();
			}
			_disposed = true;
		}
		/// <summary>
		/// The native handle and the question manager are released independently, so an owned
		/// question manager is disposed even when BasePtr is already zero. _manager is cleared in
		/// every case, and QuestionLibrary then returns null.
		/// </summary>
		private void Release()
		{
			if (BasePtr != IntPtr.Zero)
			{
				ReleaseCourseManager(ref BasePtr);
				BasePtr = IntPtr.Zero;
			}
		    if (_isOwn && _manager != null)
		    {
		        _manager.Dispose();
		    }

		    _manager = null;
		}
		~DradarelCourseManager()
		{
			Dispose(false);
		}

	    /// <summary>
	    /// The steps run in this order: register callbacks and create the native manager, make sure
	    /// the directory exists, bind the directory, the limit and the question library with Init,
	    /// then Clean. Clean therefore runs only after Init has bound the question library. Any
	    /// exception, such as a directory that cannot be created, is logged and swallowed, so the
	    /// constructor returns even when later steps were skipped.
	    /// </summary>
	    private void Create(string path, int maxCount, DradarelQuestionManager manager)
	    {
	        try
	        {
                _courseMangerEvent = new DradarelCourseMangerEvent
                {
                    CourseAppendedCallback = CourseAppendedCallback,
                    CourseRemovedCallback = CourseRemovedCallback,
                    AllCourseRemovedCallback = AllCourseRemovedCallback,
                    SequenceChangedCallback = SequenceChangedCallback
                };
	            // Status codes from CreateCourseManager, Init and Clean are not checked here.
	            CreateCourseManager(ref BasePtr, _courseMangerEvent);
	            if(!Directory.Exists(path)) 
	              Directory.CreateDirectory(path);

                Init(path, maxCount, manager);
	            Clean();
	        }
	        catch (Exception e)
	        {
                LogHelper.WriteException(e);
	        }
	        
	    }

        /// <summary>
        /// 增加了一片
        /// </summary>
        public event CourseAppendedEventHandle CourseAppended;
        public delegate void CourseAppendedEventHandle(DradarelCourse course);
        protected virtual void OnCourseAppended(DradarelCourse course)
        {
            if (CourseAppended != null) CourseAppended(course);
        }
        /// <summary>
        /// 回调 c++指针转换为 c#对象
        /// </summary>
        /// <param name="coursePtr"></param>
        public void CourseAppendedCallback(IntPtr coursePtr)
        {
            // Each notification builds a fresh wrapper with the constructor's default arguments,
            // so handlers never share one DradarelCourse object between events. No zero check is
            // made on the pointer.
            OnCourseAppended(new DradarelCourse(coursePtr));
        }
        /// <summary>
        /// 删除了一片
        /// </summary>
        public event CourseRemovedEventHandle CourseRemoved;
        public delegate void CourseRemovedEventHandle(DradarelCourse course);
        protected virtual void OnCourseRemoved(DradarelCourse course)
        {
            if (CourseRemoved != null) CourseRemoved(course);
        }
        /// <summary>
        /// 回调 c++指针转换为 c#对象
        /// </summary>
        /// <param name="coursePtr"></param>
        public void CourseRemovedCallback(IntPtr coursePtr)
        {
            OnCourseRemoved(new DradarelCourse(coursePtr));
        }
        /// <summary>
        /// 删除所有
        /// </summary>
        public event AllCourseRemovedEventHandle AllCourseRemoved;
        public delegate void AllCourseRemovedEventHandle();
        protected virtual void OnAllCourseRemoved()
        {
            if (AllCourseRemoved != null) AllCourseRemoved();
        }
        /// <summary>
        /// 回调
        /// </summary>
        public void AllCourseRemovedCallback()
        {
            OnAllCourseRemoved();
        }

        /// <summary>
        /// 序列改变(增删改)
        /// </summary>
        public event SequenceChangedEventHandle SequenceChanged;
        public delegate void SequenceChangedEventHandle();
        protected virtual void OnSequenceChanged()
        {
            if (SequenceChanged != null) SequenceChanged();
        }
        /// <summary>
        /// 回调
        /// </summary>
        public void SequenceChangedCallback()
        {
            OnSequenceChanged();
        }

        #region API
        /// <summary>
	    /// 初始化
	    /// </summary>
	    /// <param name="path">存放文件目录</param>
	    /// <param name="maxCount">最大数量</param>
	    /// <param name="manager"></param>
	    public int Init([In, MarshalAs(UnmanagedType.LPStr)] string path, int maxCount, DradarelQuestionManager manager)
	    {
	        // The question manager is stored before the native call, so QuestionLibrary returns it
	        // even if Init reports failure. The path goes over as ANSI text, while guids elsewhere
	        // in this class go as UTF-8.
	        _manager = manager;
            var pathPtr = new String2AnsiPtrConverter(path);
            var ret = Init(BasePtr, pathPtr.Ptr(), maxCount, manager.Ptr());
            return ret;
	    }
	    /// <summary>
	    /// 数量
	    /// </summary>
	    /// <returns></returns>
	    public int Count()
	    {
	        var ret = Count(this.BasePtr);
	        return ret;
	    }

	    /// <summary>
	    /// 索引查找课堂
	    /// </summary>
	    /// <param name="index"></param>
	    /// <returns>空表示没有找到</returns>
	    public DradarelCourse Course(int index)
	    {
	        var coursePtr = Course(this.BasePtr, index);
	        // Range checking is left to the native side. Any index that yields a zero pointer
	        // produces null here rather than a wrapper.
	        var course = coursePtr == IntPtr.Zero ? null : new DradarelCourse(coursePtr);
	        return course;
	    }

	    /// <summary>
	    /// 根据guid 查找课堂
	    /// 参数为 utf8
	    /// </summary>
	    /// <param name="guid"></param>
	    /// <returns>空表示未找到</returns>
	    public DradarelCourse Find([In, MarshalAs(UnmanagedType.LPStr)] string guid)
	    {
	       var guidPtr = new String2Utf8PtrConverter(guid);
	       var guidIntPtr = guidPtr.Ptr();
	       var coursePtr = Find(this.BasePtr, guidIntPtr);
	       var course = coursePtr == IntPtr.Zero ? null : new DradarelCourse(coursePtr);
	       return course;
	    }

	    /// <summary>
	    /// 创建课程,需要检查guid 是否已经创建
	    /// </summary>
	    /// <param name="guid"></param>
	    /// <param name="type"></param>
	    /// <returns></returns>
	    public DradarelCourse CreateCourse([In, MarshalAs(UnmanagedType.LPStr)] string guid, DradarelCourseContentType type)
	    {
	        var guidPtr = new String2Utf8PtrConverter(guid);
	        var guidIntPtr = guidPtr.Ptr();
	        var coursePtr = CreateCourse(this.BasePtr, guidIntPtr, type);
	        // The guid is not checked for duplicates here; callers can call Find first. Unlike
	        // Course, Find and MoveCourseFromAssociateCourseManager, the wrapper is built with
	        // false as its second argument, as SaveAs also does.
	        var course = coursePtr == IntPtr.Zero ? null : new DradarelCourse(coursePtr,false);
	        return course;
	    }

	    /// <summary>
	    /// 追加一片
	    /// </summary>
	    /// <param name="course"></param>
	    public int Append(DradarelCourse course)
	    {
	        // A null course, or one with a zero pointer, returns -1 without calling native code.
	        if (course == null || course.Ptr() == IntPtr.Zero)
	        {
	            return -1;
	        }
	        var ret = Append(this.BasePtr, course.Ptr());
	        return ret;
	    }

	    /// <summary>
	    /// 删除一片
	    /// </summary>
	    /// <param name="course"></param>
	    public int Remove(DradarelCourse course)
	    {
	        // Same guard as Append: returns -1 without a native call for a null course or a zero
	        // pointer.
	        if (course == null || course.Ptr() == IntPtr.Zero)
	        {
	            return -1;
	        }
	        var ret = Remove(this.BasePtr, course.Ptr());
	        return ret;
	    }

	    /// <summary>
	    /// Returns only the native status. No managed event is raised here directly, because events
	    /// come only through the registered callbacks.
	    /// </summary>
	    public int RemoveAll()
	    {
	        var ret = RemoveAll(this.BasePtr);
	        return ret;
	    }
        /// <summary>
        /// guid 号不在题主库中的删除
        /// </summary>
        /// <returns></returns>
        public int Clean()
	    {
	        var ret = Clean(this.BasePtr);
	        return ret;
	    }

	    /// <summary>
	    /// 另存为一份,返回创建的课程
	    /// </summary>
	    /// <param name="oldDradarelCourse"></param>
	    /// <returns></returns>
	    public DradarelCourse SaveAs(DradarelCourse oldDradarelCourse)
	    {
	        // oldDradarelCourse must not be null. A zero result gives null instead of a wrapper.
	        var coursePtr = SaveAs(this.BasePtr, oldDradarelCourse.Ptr());
	        var course = coursePtr == IntPtr.Zero ? null : new DradarelCourse(coursePtr,false);
	        return course;
	    }


	    /// <summary>
	    /// 替换另外一个课程的内容
	    /// </summary>
	    /// <param name="course"></param>
	    /// <returns></returns>
	    public int ReplaceContentFrom(DradarelCourse course)
	    {
	        // There is no null guard here, unlike Append, so course must be non-null.
	        var ret = ReplaceContentFrom(this.BasePtr, course.Ptr());
	        return ret;
	    }

        /// <summary>
        /// 设置关联课堂管理器
        /// </summary>
        /// <param name="manager"></param>
        /// <returns></returns>
	    public int SetAssociateCourseManager(DradarelCourseManager manager)
	    {
	        // manager must be non-null. Only its native pointer is passed, and this object keeps
	        // no reference to the associated manager.
	        var ret = SetAssociateCourseManager(this.BasePtr, manager.Ptr());
	        return ret;
	    }

        /// <summary>
        /// 从关联课堂管理器中移出课堂
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
	    public DradarelCourse MoveCourseFromAssociateCourseManager(string guid)
	    {
	        // The guid goes over as UTF-8. A zero result becomes null; otherwise the course is
	        // wrapped with the default constructor arguments, as in Find.
	        var ptrConvert = new String2Utf8PtrConverter(guid);
	        var ptr = MoveCourseFromAssociateCourseManager(this.BasePtr,ptrConvert.Ptr());
	        var dradarelCourse = ptr == IntPtr.Zero ? null : new DradarelCourse(ptr);
	        return dradarelCourse;
	    }

	    public int Search(DradarelCourseManager manager, string like)
	    {
	        // The other manager is passed as the native searched argument and the like text as
	        // UTF-8. Only a status code comes back.
	        var liceStr = new String2Utf8PtrConverter(like);
	        var ret = Search(this.BasePtr, manager.Ptr(), liceStr.Ptr());
	        return ret;
	    }

	    /// <summary>
	    /// 过滤
	    /// </summary>
	    /// <param name="manager">过滤的结果存放位置</param>
	    /// <param name="param"></param>
	    /// <returns></returns>
	    public int Filter(DradarelCourseManager manager, DradarelCourseFilterParam param)
	    {
	        
	        // The converter for the search text is created before the struct, so that its pointer
	        // can be placed in the search field. The flag is copied from param unchanged.
	        var search = new String2Utf8PtrConverter(param.Search);
	        var c = new DradarelInnerCourseFilterParam
	        {
	            content_type = param.ContentType,
	            search = search.Ptr(),
                flag = param.Flag
	        };
	        var ret = Filter(this.BasePtr, manager.Ptr(), ref c);
	        return ret;
	    }
        #endregion

        /// <summary>
        /// Returns the question manager bound by Init, or null after Release.
        /// </summary>
        public DradarelQuestionManager QuestionLibrary()
        {
            return _manager;
        }


    }

	/// <summary>
	/// Immutable filter input. The constructor derives Flag from which criteria are present, and
	/// Filter copies all three values into the native struct.
	/// </summary>
	public struct DradarelCourseFilterParam
	{
	    public int Flag { get; }
	    public string Search { get; }
	    public DradarelCourseContentType ContentType { get; }

        public DradarelCourseFilterParam(string key, DradarelCourseContentType type)
	    {
            this.Search = key;
            this.ContentType = type;
	        this.Flag = 0;
	        // Bit 1 marks usable search text. For key "math" with type kNone, Flag is 1. For a
	        // whitespace-only key with another type, it is 2. With both present it is 3. The key
	        // is kept in Search even when its bit stays clear.
	        if (!string.IsNullOrWhiteSpace(key))
	        {
	            this.Flag = this.Flag | 1;
	        }
	        if (type != DradarelCourseContentType.kNone)
	        {
	            this.Flag = this.Flag | 2;
	        }
	    }

	}

}

using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Bridger
{
    public delegate Int32 FileStateChangedEventHandle(DradarelPlayerFileState fileState, String description);

    /// <summary>
    /// 课件播放对象
    /// </summary>
    public class DradarelPlayer : DradarelRef, IDisposable
    {
        /// <summary>
        /// Keeps the callback delegates reachable for as long as this player lives. The native
        /// player calls them through function pointers the garbage collector cannot see, so without
        /// this field they could be collected while still being called.
        /// </summary>
        private DradarelPlayerEvent _playerEvent;
        /// <summary>
        /// Set after the first release, so Dispose and the finalizer release the native player at
        /// most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Every call below passes BasePtr; after disposal that is zero.
        /// </summary>
        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 CreatePlayer(ref IntPtr player, DradarelPlayerEvent sender);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ReleasePlayer(ref IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Init(IntPtr player, ref DradarelSize displaySize);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 SetCacheManager(IntPtr player, IntPtr tempManager, IntPtr cacheManager);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 OpenUrl(IntPtr player, IntPtr url, ref DradarelInnerCacheCourseInfo info);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 OpenCourse(IntPtr player, IntPtr course);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Close(IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelPlayerFileState FileState(IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Duration(IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Play(IntPtr player, Int32 pos);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Pause(IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 Seek(IntPtr player, Int32 pos);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelPlayerState State(IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 MediaTime(IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 BufferTime(IntPtr player);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Single BufferingPercent(IntPtr player);

        /// <summary>
        /// Only creates the native player. The display size is set by the separate Init(DradarelSize)
        /// call.
        /// </summary>
        public DradarelPlayer()
        {
            Init();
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
        /// Release runs for both disposing values because the native player is the only resource
        /// held.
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
            _disposed = true;
        }

        /// <summary>
        /// 释放播放器的原始dll对象指针
        /// </summary>
        private void Release()
        {
            // Zero means already released or never created.
            if (BasePtr == IntPtr.Zero) return;

            // Close runs first, while the pointer is still valid for it.
            Close();
            ReleasePlayer(ref BasePtr);
            // Zeroed here whatever ReleasePlayer leaves in the field, so a later Release returns
            // early.
            BasePtr = IntPtr.Zero;
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~DradarelPlayer()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Builds the callback table from this instance's methods before creating the native player
        /// with it. If creation leaves BasePtr zero, Release skips the native calls.
        /// </summary>
        private void Init()
        {
            _playerEvent = new DradarelPlayerEvent
            {
                StateChangedCallback = StateChangedCallback,
                FileStateChangedCallback = FileStateChangedCallback,
                PlayerTimerCallback = PlayerTimerCallback,
                AutoStopCallback = AutoStopCallback,
                InvalidateRectCallback = InvalidateRectCallback
            };
            CreatePlayer(ref BasePtr, _playerEvent);
        }

        // 声明事件
        public event StateChangedEventHanlde StateChanged;

        // 声明 protected 方法用于触发事件
        protected virtual Int32 OnStateChanged(DradarelPlayerState state)
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // call on null. With several handlers the last one's return value is used; with none,
            // 0.
            var eh = StateChanged;
            if (eh != null)
                return eh(state);

            return 0;
        }

        private Int32 StateChangedCallback(DradarelPlayerState state)
        {
            var iRet = OnStateChanged(state);
            return iRet;
        }

        // 声明事件
        public event FileStateChangedEventHandle FileStateChanged;

        // 声明 protected 方法用于触发事件
        protected virtual Int32 OnFileStateChanged(DradarelPlayerFileState filestate, String description)
        {
            var eh = FileStateChanged;
            if (eh != null)
                return eh(filestate, description);

            return 0;
        }

        private Int32 FileStateChangedCallback(DradarelPlayerFileState fileState, IntPtr descriptionPtr)
        {
            // The description arrives as ANSI text; a zero pointer gives null.
            var description = Marshal.PtrToStringAnsi(descriptionPtr);

            var iRet = OnFileStateChanged(fileState, description);
            return iRet;
        }

        // 声明事件
        public event PlayerTimerEventHanlde PlayerTimer;

        // 声明 protected 方法用于触发事件
        protected virtual Int32 OnPlayerTimer(Int32 flag)
        {
            var eh = PlayerTimer;
            if (eh != null)
                return eh(flag);

            return 0;
        }

        private Int32 PlayerTimerCallback(Int32 flag)
        {
            var iRet = OnPlayerTimer(flag);
            return iRet;
        }

        // 声明事件
        public event AutoStopEventHandle AutoStop;

        // 声明 protected 方法用于触发事件
        protected virtual Int32 OnAutoStop()
        {
            var eh = AutoStop;
            if (eh != null)
                return eh();

            return 0;
        }

        private Int32 AutoStopCallback()
        {
            var iRet = OnAutoStop();
            return iRet;
        }

        // 声明事件
        public event InvalidateRectEventHandle InvalidateRect;

        // 声明 protected 方法用于触发事件
        protected virtual Int32 OnInvalidateRect(ref DradarelImage image, ref DradarelRect rect)
        {
            var eh = InvalidateRect;
            if (eh != null)
                return eh(ref image, ref rect);

            return 0;
        }

        /// <summary>
        /// image and rect stay by reference all the way through to the handlers.
        /// </summary>
        private Int32 InvalidateRectCallback(ref DradarelImage image, ref DradarelRect rect)
        {
            var iRet = OnInvalidateRect(ref image, ref rect);
            return iRet;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="displaySize"></param>
        /// <returns></returns>
        public Int32 Init(DradarelSize displaySize)
        {
            // displaySize is already a copy, so the caller's value is not changed by passing it by
            // reference.
            return Init(BasePtr, ref displaySize);
        }

        /// <summary>
        /// 设置缓存与临时目录
        /// </summary>
        /// <param name="tempManager"></param>
        /// <param name="cacheManager"></param>
        /// <returns></returns>
        public Int32 SetCacheManager(DradarelCourseManager tempManager, DradarelCourseManager cacheManager)
        {
            // Both managers must be non-null, since Ptr() is called on each.
            return SetCacheManager(BasePtr, tempManager.Ptr(), cacheManager.Ptr());
        }

        /// <summary>
        /// 打开服务器url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="info">缓存时的课件信息</param>
        /// <returns></returns>
        public Int32 OpenUrl([MarshalAs(UnmanagedType.LPStr)] [In] string url, DradarelCacheCourseInfo info)
        {
            // The URL goes as ANSI text, while the course name and guid below go as UTF-8.
            var urlPtr = new String2AnsiPtrConverter(url).Ptr();

            var namePtr = new String2Utf8PtrConverter(info.name).Ptr();
            var guidPtr = new String2Utf8PtrConverter(info.guid).Ptr();

            // Only these fields of the cache info are passed on.
            var info2 = new DradarelInnerCacheCourseInfo
            {
                content_version = info.content_version,
                name = namePtr,
                guid = guidPtr,
                course_id = info.course_id,
                class_id = info.class_id
            };
            var iRet = OpenUrl(BasePtr, urlPtr, ref info2);
            return iRet;
        }

        /// <summary>
        /// 打开课件对象
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        public Int32 OpenCourse(DradarelCourse course)
        {
            // course must be non-null, since Ptr() is called on it.
            return OpenCourse(BasePtr, course.Ptr());
        }

        /// <summary>
        /// 关闭课件播放器
        /// </summary>
        /// <returns></returns>
        public Int32 Close()
        {
            return Close(BasePtr);
        }

        /// <summary>
        /// 当前文件的状态
        /// </summary>
        /// <returns></returns>
        public DradarelPlayerFileState FileState()
        {
            return FileState(BasePtr);
        }

        /// <summary>
        /// 播放时长
        /// </summary>
        /// <returns></returns>
        public Int32 Duration()
        {
            return Duration(BasePtr);
        }

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Int32 Play(Int32 pos)
        {
            return Play(BasePtr, pos);
        }

        /// <summary>
        /// 暂停
        /// </summary>
        /// <returns></returns>
        public Int32 Pause()
        {
            return Pause(BasePtr);
        }

        /// <summary>
        /// 拖动
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Int32 Seek(Int32 pos)
        {
            return Seek(BasePtr, pos);
        }

        /// <summary>
        /// 当前课件状态
        /// </summary>
        /// <returns></returns>
        public DradarelPlayerState State()
        {
            return State(BasePtr);
        }

        /// <summary>
        /// 当前播放时间
        /// </summary>
        /// <returns></returns>
        public Int32 MediaTime()
        {
            return MediaTime(BasePtr);
        }

        /// <summary>
        /// 当前缓冲时间
        /// </summary>
        /// <returns></returns>
        public Int32 BufferTime()
        {
            return BufferTime(BasePtr);
        }

        /// <summary>
        /// 当前缓冲进度
        /// </summary>
        /// <returns></returns>
        public Single BufferingPercent()
        {
            return BufferingPercent(BasePtr);
        }
    }
}

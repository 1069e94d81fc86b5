using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// 设置背景音乐事件
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DradaRelBackgroundMusicEvent
    {
        /// @brief Sets the background music (thread-safe).
        /// @param progress The progress.
        /// @return true if it succeeds, false if it fails.
        public SetBackgroundMusicProgressEventHandle SetBackgroundMusicProgressCallback;

        /// @brief Sets the background music (thread-safe).
        /// @param[out] suc Indicates whether the operation has been successful.
        /// @param desc A explanatory string, for example an error message in UTF-8 format
        /// if \a suc is false.
        public SetBackgroundMusicCompletedEventHandle SetBackgroundMusicCompletedCallback;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void SetBackgroundMusicCompletedEventHandle([MarshalAs(UnmanagedType.I1)]bool suc, IntPtr desc);

    /// <summary>
    /// 设置背景音乐进度事件
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool SetBackgroundMusicProgressEventHandle(float progress);

    /// <summary>
    /// Invoked when the animate shape list has an appended shape.
    /// </summary>
    /// <param name="ptr">The pointer that is returned by dradarel_svc_set_animate_shape_list_sink_events.</param>
    /// <param name="shape">The appended shape.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AnimateShapeListAppendedEventHandle(IntPtr ptr, IntPtr shape);

    /// <summary>
    /// Invoked when the effect of a shape has been modified.
    /// </summary>
    /// <param name="ptr">The ptr.</param>
    /// <param name="shape">The shape.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AnimateShapeListEffectChangedEventHandle(IntPtr ptr, IntPtr shape);

    /// <summary>
    /// Invoked when the animation preview has been changed.
    /// </summary>
    /// <param name="ptr">The pointer that is return by dradarel_svc_set_animate_shape_list_sink_events.</param>
    /// <param name="previewing">Indicates whether previewing.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AnimateShapeListPreviewChangedEventHandle(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool previewing);

    /// <summary>
    /// Invoked when the animate shape list has a removed shape.
    /// </summary>
    /// <param name="ptr">The pointer that is returned by dradarel_svc_set_animate_shape_list_sink_events.</param>
    /// <param name="shape">The removed shape.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AnimateShapeListRemovedEventHandle(IntPtr ptr, IntPtr shape);

    /// <summary>
    /// Invoked when the animate shape list has an changed order.
    /// </summary>
    /// <param name="ptr">The ptr.</param>
    /// <param name="shape">The shape.</param>
    /// <param name="from">The origin index.</param>
    /// <param name="to">The dest index.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AnimateShapeListSequenceChangedEventHandle(IntPtr ptr, IntPtr shape, int from, int to);

    /// <summary>
    /// Animates the shape list sink event.  动画墨迹列表事件
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelAnimateShapeListSinkEvent
    {
        /// <summary>
        /// 添加动画墨迹事件
        /// </summary>
        /// <value>
        /// The animate shape list appended.
        /// </value>
        public AnimateShapeListAppendedEventHandle AnimateShapeListAppended;

        /// <summary>
        /// 删除动画墨迹事件
        /// </summary>
        /// <value>
        /// The animate shape list removed.
        /// </value>
        public AnimateShapeListRemovedEventHandle AnimateShapeListRemoved;

        /// <summary>
        /// 移动动画墨迹事件
        /// </summary>
        /// <value>
        /// The animate shape list sequence changed.
        /// </value>
        public AnimateShapeListSequenceChangedEventHandle AnimateShapeListSequenceChanged;

        /// <summary>
        /// 动画墨迹相关改变事件
        /// </summary>
        /// <value>
        /// The animate shape list effect changed.
        /// </value>
        public AnimateShapeListEffectChangedEventHandle AnimateShapeListEffectChanged;

        /// <summary>
        /// 动画墨迹预览修改事件
        /// </summary>
        /// <value>
        /// The animate shape list preview changed.
        /// </value>
        public AnimateShapeListPreviewChangedEventHandle AnimateShapeListPreviewChanged;
    }

    /// <summary>
    /// 音视频控制列表添加墨迹事件
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AvControlListAppendedEventHandle(IntPtr list, IntPtr shape);

    /// <summary>
    /// The dradarel av control list removed event handle
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AvControlListRemovedEventHandle(IntPtr list, IntPtr shape);

    /// <summary>
    /// The dradarel av controll list shape state changed event handle
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int AvControlListShapeStateChangedEventHandle(IntPtr list, IntPtr shape, int index, DradarelAvShapeState state);

    /// <summary>
    /// The dradarel av controll list sink event
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelAvControlListSinkEvent
    {
        /// <summary>
        /// av墨迹添加成功事件
        /// </summary>
        /// <value>
        /// The av control list appended.
        /// </value>
        public AvControlListAppendedEventHandle AvControlListAppended;

        /// <summary>
        /// av墨迹删除事件
        /// </summary>
        /// <value>
        /// The av control list removed.
        /// </value>
        public AvControlListRemovedEventHandle AvControlListRemoved;

        /// <summary>
        /// av墨迹状态修改事件
        /// </summary>
        /// <value>
        /// The av control list shape state changed.
        /// </value>
        public AvControlListShapeStateChangedEventHandle AvControlListShapeStateChanged;
    }

    /// <summary>
    /// The dradarel draw whiteboard event
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelWhiteboardEvent
    {
        /// <summary>
        /// whiteboard模式改变事件
        /// </summary>
        /// <value>
        /// The whiteboard mode changed callback.
        /// </value>
        public WhiteboardModeChangedEventHandle WhiteboardModeChangedCallback;

        /// <summary>
        /// 编辑模式改变事件
        /// </summary>
        /// <value>
        /// The edit mode changed callback.
        /// </value>
        public EditModeChangedEventHandle EditModeChangedCallback;

        /// <summary>
        /// 录击视频时间事件
        /// </summary>
        /// <value>
        /// The get record time callback.
        /// </value>
        public GetRecordTimeEventHandle GetRecordTimeCallback;

        /// <summary>
        /// 触发undo按钮可点击事件
        /// </summary>
        /// <value>
        /// The can undo changed callback.
        /// </value>
        public CanUndoChangedEventHandle CanUndoChangedCallback;

        /// <summary>
        /// 触发redo按钮可点击事件
        /// </summary>
        /// <value>
        /// The can redo changed callback.
        /// </value>
        public CanRedoChangedEventHandle CanRedoChangedCallback;

        /// <summary>
        /// 白板媒体页码改变事件
        /// </summary>
        /// <value>
        /// The page index changed callback.
        /// </value>
        public PageIndexChangedEventHandle PageIndexChangedCallback;

        /// <summary>
        /// 白板媒体页码数量改变事件
        /// </summary>
        /// <value>
        /// The page count changed callback.
        /// </value>
        public PageCountChangedEventHandle PageCountChangedCallback;

        /// <summary>
        /// 根据这个值将所有墨迹移动到相应位置-偏移改变事件
        /// </summary>
        /// <value>
        /// The screen offset changed callback.
        /// </value>
        public ScreenOffsetChangedEventHandle ScreenOffsetChangedCallback;

        /// <summary>
        /// 白板媒体页屏数量事件
        /// </summary>
        /// <value>
        /// The screen count changed callback.
        /// </value>
        public ScreenCountChangedEventHandle ScreenCountChangedCallback;

        /// <summary>
        /// 画布墨迹沉淀事件
        /// </summary>
        /// <value>
        /// The invalidate rect callback.
        /// </value>
        public InvalidateRectEventHandle InvalidateRectCallback;

    }

    /// <summary>
    /// bridger 获取当前时间事件
    /// </summary>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int GetRecordTimeEventHandle();

    /// <summary>
    /// 触发undo按钮可点击事件
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int CanUndoChangedEventHandle([MarshalAs(UnmanagedType.I1)] bool can);

    /// <summary>
    /// 触发redo按钮可点击事件
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int CanRedoChangedEventHandle([MarshalAs(UnmanagedType.I1)] bool can);

    /// <summary>
    /// 白板模式改变事件
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int WhiteboardModeChangedEventHandle(DradarelWhiteboardMode mode);

    /// <summary>
    /// 编辑模式改变事件
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int EditModeChangedEventHandle(DradarelWhiteboardEditMode mode);

    /// <summary>
    /// 白板媒体页码改变事件
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int PageIndexChangedEventHandle(int index);

    /// <summary>
    /// 白板媒体页码数量改变事件
    /// </summary>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int PageCountChangedEventHandle(int count);

    /// <summary>
    /// 根据这个值将所有墨迹移动到相应位置-偏移改变事件
    /// </summary>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int ScreenOffsetChangedEventHandle(ref DradarelPoint offset, [MarshalAs(UnmanagedType.I1)] bool user);

    /// <summary>
    /// 白板媒体页屏数量事件
    /// </summary>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int ScreenCountChangedEventHandle(int count);

    /// <summary>
    /// 画布墨迹沉淀事件
    /// </summary>
    /// <param name="image">例如笔锋，宽度，颜色等的重绘会将之前的墨迹重绘，需要将重绘结果更新到UI层</param>
    /// <param name="rect">image的范围(RectF(0, 0, img.width, img.height))</param>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int InvalidateRectEventHandle(ref DradarelImage image, ref DradarelRect rect);

    /// <summary>
    /// 文本墨迹修改事件
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelTextShapeEvent
    {
        /// <summary>
        /// 文本预览图改变
        /// </summary>
        /// <value>
        /// The text shape preview changed callback.
        /// </value>
        public TextShapePreviewChangedEventHandle TextShapePreviewChangedCallback;
    }

    /// <summary>
    /// 文本墨迹修改事件
    /// </summary>
    /// <param name="image"></param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void TextShapePreviewChangedEventHandle(ref DradarelImage image);

    /// <summary>
    /// 导入Office
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelImportOfficeFileEvent
    {
        /// <summary>
        /// 导入进度更新
        /// </summary>
        /// <value>
        /// The import progress inner callback.
        /// </value>
        public ImportProgressInnerEventHandle ImportProgressInnerCallback;
    }

    /// <summary>
    /// 导入Office文件进度更新
    /// </summary>
    /// <param name="suc"></param>
    /// <param name="progress"></param>
    /// <param name="desc"></param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ImportProgressInnerEventHandle([MarshalAs(UnmanagedType.I1)] bool suc , float progress , IntPtr desc);

    /// <summary>
    /// 导入Office文件进度更新
    /// </summary>
    /// <param name="suc"></param>
    /// <param name="progress"></param>
    /// <param name="desc"></param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ImportProgressEventHandle([MarshalAs(UnmanagedType.I1)] bool suc, float progress, string desc);
}

/*
 * Exposes a native whiteboard engine to managed code through a set of StdCall P/Invoke entry
 * points and one public wrapper method for most of them. The constructor builds a table of managed
 * callbacks and passes it to CreateWhiteboard, which writes the new board handle into the
 * inherited BasePtr field. Every later call forwards BasePtr, so the handle is the state all
 * members share. Engine notifications come in through private callbacks, go through protected
 * virtual On methods, and raise public events; when no handler is attached, the engine gets 0.
 * Native pointers that come back are wrapped in managed objects, or turned into null when they are
 * zero. Dispose and the finalizer free the board and zero the handle.
 */
using System;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Converter;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// Wraps one native board whose handle lives in BasePtr, inherited from DradarelRef. Every public
    /// method passes that handle to the engine, so use the wrapper only between construction and
    /// Dispose.
    /// </summary>
    public class DradarelWhiteboard : DradarelRef,IDisposable
    {
        /// <summary>
        /// Every import below binds to this one library with the StdCall convention. A declaration
        /// whose convention does not match the native export can corrupt the stack on 32-bit
        /// callers, so any new entry point should keep the same attribute.
        /// </summary>
        private const string DllName = "fc_whiteboard.dll";

        /// <summary>
        /// Holds the callback table that Init() gives to CreateWhiteboard. Keeping it in a field
        /// keeps its delegates reachable for as long as the wrapper lives, so the garbage collector
        /// cannot reclaim a delegate the engine may still call.
        /// </summary>
        private DradarelWhiteboardEvent _whiteboardEvent;
        /// <summary>
        /// Holds the progress table for the most recent ImportOfficeFle call, so its delegate stays
        /// reachable after that call has returned to managed code.
        /// </summary>
        private DradarelImportOfficeFileEvent _importOfficeFileEvent;

        #region dll import
        /* Create And Release */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int CreateWhiteboard(ref IntPtr whiteboard, DradarelWhiteboardEvent sender);

        /// <summary>
        /// The handle goes by ref, so the engine can write to the field itself. Release still
        /// zeroes BasePtr afterwards, whatever the engine leaves there.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseWhiteboard(ref IntPtr whiteboard);

        /* Regular Attribute */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Init(IntPtr whiteboard, ref DradarelWhiteboardInitInfo info);

        /// <summary>
        /// Returns the size struct by value instead of through an out pointer; the public
        /// GetDisplaySize passes it straight on.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelSize GetDisplaySize(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetDisplaySize(IntPtr whiteboard, ref DradarelSize size);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetMode(IntPtr whiteboard, DradarelWhiteboardMode mode);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelWhiteboardMode Mode(IntPtr whiteboard);

        /// <summary>
        /// Returns a raw plugin pointer. RecorderPlugin() wraps it only when it is non-zero.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RecorderPlugin(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetEditMode(IntPtr whiteboard, DradarelWhiteboardEditMode mode);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelWhiteboardEditMode EditMode(IntPtr whiteboard);

        /// <summary>
        /// Every bool that crosses this boundary is marshalled as one byte (I1), in both arguments
        /// and returns. The default marshalling is a four-byte Win32 BOOL, so an I1 attribute left
        /// off one side would misread the value.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetPressure(IntPtr whiteboard, [MarshalAs(UnmanagedType.I1)] bool pressure);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Pressure(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetSmooth(IntPtr whiteboard, [MarshalAs(UnmanagedType.I1)] bool smooth);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Smooth(IntPtr whiteboard);


        /// <summary>
        /// Like most entry points here, this returns an int that the public wrapper hands back
        /// unchanged, without reading it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int AppendPage(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int PageCount(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetPageIndex(IntPtr whiteboard, int index);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int PageIndex(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelSize PageSize(IntPtr whiteboard);


        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int ScreenCount(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int AppendScreen(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int OffsetScreen(IntPtr whiteboard, ref DradarelPoint offset);


        /* Select Erase */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void ReleaseSelectedShape(DradarelSelectedShape obj);

        /// <summary>
        /// The point goes in by ref, and the selected-shape struct goes by ref so the engine can
        /// fill the caller's own struct. typeFilter is a bit mask of shape types combined with OR.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int SelectAt(IntPtr whiteboard, ref DradarelPoint at, ushort typeFilter,
            ref DradarelSelectedShape obj);

        /// <summary>
        /// These three erase calls share one pattern: whole board, a start-to-end sweep given as
        /// two points, or one shape by its ushort id.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int EraseAll(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Erase(IntPtr whiteboard, ref DradarelPoint start, ref DradarelPoint end);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int EraseShape(IntPtr whiteboard, ushort id);


        /* Undo */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern byte BackgroundPattern(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetBackgroundPattern(IntPtr whiteboard, byte pattern);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CanUndo(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Undo(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CanRedo(IntPtr whiteboard);

        /// <summary>
        /// Redo returns a long while Undo returns an int. The public Redo keeps the long return
        /// type, so callers read the two results at different widths.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern long Redo(IntPtr whiteboard);


        /* Draw Stroke */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetPenMode(IntPtr whiteboard, byte mode);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern byte PenMode(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetPenColor(IntPtr whiteboard, ref DradarelRgb24 color);

        /// <summary>
        /// Returns a pointer to a color, not the color itself. DradarelPenColor() turns it into a
        /// managed DradarelRgb24.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PenColor(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetPenSize(IntPtr whiteboard, float size);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern float PenSize(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int BeginStroke(IntPtr whiteboard, [MarshalAs(UnmanagedType.I1)] bool pressure);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int AddStrokeSegment(IntPtr whiteboard, ref DradarelStrokeSegment seg);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int EndStroke(IntPtr whiteboard, [MarshalAs(UnmanagedType.I1)] bool cancel);

        /* Draw Other */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int InsertImage(IntPtr whiteboard, ref DradarelImage image, ref DradarelPolygon pos,
            DradarelFixedPos fixedPos);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int SetShapePos(IntPtr whiteboard, ushort id, ushort type,
            ref DradarelPolygon pos, DradarelFixedPos fixedPos);

        /// <summary>
        /// The ref overload sends a pointer to one rectangle. The IntPtr overload just below lets
        /// RedrawAll send a zero pointer instead.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Redraw(IntPtr whiteboard, ref DradarelRect rect);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Redraw(IntPtr whiteboard, IntPtr rect);

        /* Timer */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int OnTimer(IntPtr whiteboard, int time);

        /* Indicator & Watermarks */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetIndicatorIcon(IntPtr whiteboard, byte icon);

        /// <summary>
        /// Takes a raw image pointer. The wrappers send either a converted DradarelImage, a
        /// caller's own pointer, or zero from DeleteWatermark.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetWatermark(IntPtr whiteboard, IntPtr image);

        /* Save Load */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Save(IntPtr whiteboard, IntPtr whiteboardDir);

        /// <summary>
        /// Save and Load both take the native pointer of a DradarelWhiteboardDirectory, obtained
        /// through its Ptr().
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Load(IntPtr whiteboard, IntPtr whiteboardDir);

        /// <summary>
        /// Receives zero when SetTemplate is called with a null template.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int SetTemplate(IntPtr whiteboard, IntPtr whiteboardTemplate);


        /* Answer Package */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int LoadFromAnswerPackage(IntPtr whiteboard, IntPtr package);

        /* Store Marking Package */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int LoadFromMarkingPackage(IntPtr whiteboard, IntPtr package);

        /* Background */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetBackgroundColor(IntPtr whiteboard, ref DradarelRgb24 color);

        /// <summary>
        /// Background color and image are both sent by ref to the struct; neither call returns a
        /// status.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void SetBackgroundImage(IntPtr whiteboard, ref DradarelImage image);

        /* GraphicsShape */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int InsertGraphicsShape(IntPtr whiteboard, IntPtr shape, ref DradarelPolygon pos);


        /* Text Shape */
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CreateTextShape(IntPtr whiteboard);

        /// <summary>
        /// Returns a pointer to an existing text shape by id. GetTextShape wraps it, and a zero
        /// pointer becomes null.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetTextShape(IntPtr whiteboard, ushort shapeId);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int InsertTextShape(IntPtr whiteboard, IntPtr ptr, ref DradarelPolygon pos);

        /* 文件是否有变化 */

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Dirty(IntPtr whiteboard);

        /* From Microsoft Office File */

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int ImportOfficeFle(IntPtr whiteboard, DradarelMsOfficeFileType type, IntPtr fileName,
            DradarelImportOfficeFileEvent sender);

        /// <summary>
        /// Clear, InsertPage and RemovePage each return the engine's int. The page variants choose
        /// their behaviour through the enum type argument.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int Clear(IntPtr whiteboard);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int InsertPage(IntPtr whiteboard,DradarelWhiteboardInsertPageType type);


        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int RemovePage(IntPtr whiteboard,DradarelWhiteboardRemovePageType type);

        /* Gif Show */

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CreateGifShape(IntPtr whiteboard, IntPtr fileName);

        /// <summary>
        /// GetGifShape mirrors GetTextShape: look up by id, get back a raw pointer or zero.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetGifShape(IntPtr whiteboard, ushort shapeId);

        /// <summary>
        /// Receives the Ptr() of any DradarelAvShape, not only a gif wrapper.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int InsertGifShape(IntPtr whiteboard, IntPtr shape, ref DradarelPolygon pos);

        /* 视音频 */

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CurrentAvControlList(IntPtr whiteboard);

        /// <summary>
        /// The animation and AV entry points below name their first parameter ptr, but each wrapper
        /// passes the board handle BasePtr to it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void ResumeAnimate(IntPtr ptr);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern void PauseAnimate(IntPtr ptr);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr SelectAnimateShapeInRect(IntPtr ptr, ref DradarelRect rect);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CurrentAnimateShapeList(IntPtr ptr);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int SelectRect(IntPtr ptr, ref DradarelRect rect, ref DradarelSelectedShape obj);

        /// <summary>
        /// Returns the polygon by value for an AV shape given by its native pointer.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelPolygon GetAVShapePos(IntPtr ptr, IntPtr shape);

        /// <summary>
        /// ShowGrid and SwitchPageTransition take a one-byte bool toggle and return the engine's
        /// int.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int ShowGrid(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool on);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        private static extern int SwitchPageTransition(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool on);
        #endregion



        /// <summary>
        /// Construction only allocates the native board and wires up callbacks. After it, BasePtr
        /// holds whatever handle CreateWhiteboard wrote, and Release treats IntPtr.Zero as nothing
        /// to free.
        /// </summary>
        public DradarelWhiteboard()
        {
            LogHelper.Write("构造WktWhiteboard");
            // Construction only creates the native board. Configuration through
            // Init(DradarelWhiteboardInitInfo) is a separate public call.
            Init();
        }

        /// <summary>
        /// 实现IDisposable中的Dispose方法
        /// </summary>
        public void Dispose()
        {
            // The explicit path frees the board now. SuppressFinalize then stops the finalizer
            // from running Dispose(false) later for an object that is already released.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set on the first Dispose and never cleared, so Release is reached at most once through
        /// Dispose, whichever path calls it first.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// 必须，以备程序员忘记了显式调用Dispose方法
        /// </summary>
        private void Dispose(bool disposing)
        {
            //如果已经被析构，则不调用GC了清理工作
            if (!_disposed)
            {
                // The disposing flag does not change the work done: both the explicit path and the
                // finalizer path free the native board the same way.
                Release();
            }
            //标识已经被析构
            _disposed = true;
        }

        /// <summary>
        /// Frees the native board and clears the handle. The zero check at the top makes it a no-op
        /// when creation left no handle or the board is already gone.
        /// </summary>
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            LogHelper.Write("Release DradarelWhiteboard begin");
            // Passing the field by ref lets the engine update the same storage that every other
            // wrapper method reads.
            ReleaseWhiteboard(ref BasePtr);
            LogHelper.Write("Release DradarelWhiteboard end");
            // Once zeroed, later Release calls return at once, and any other wrapper call passes a
            // zero handle to the engine.
            BasePtr = IntPtr.Zero;
        }

        //必须，防止程序员忘记了调用Dispos
        ~DradarelWhiteboard()
        {
            // Runs only if Dispose was never called, because Dispose suppresses finalization. The
            // native board is then freed here instead.
            Dispose(false);
        }



        /// <summary>
        /// Builds the callback table first, because CreateWhiteboard needs it at creation time.
        /// Each entry is a delegate bound to this instance's private callback method.
        /// </summary>
        private void Init()
        {
            _whiteboardEvent = new DradarelWhiteboardEvent
            {
                WhiteboardModeChangedCallback = WhiteboardModeChangedCallback,
                EditModeChangedCallback = EditModeChangedCallback,
                GetRecordTimeCallback = GetRecordTimeCallback,

                CanUndoChangedCallback = CanUndoChangedCallback,
                CanRedoChangedCallback = CanRedoChangedCallback,

                PageIndexChangedCallback = PageIndexChangedCallback,
                PageCountChangedCallback = PageCountChangedCallback,

                ScreenOffsetChangedCallback = ScreenOffsetChangedCallback,
                ScreenCountChangedCallback = ScreenCountChangedCallback,

                InvalidateRectCallback = InvalidateRectCallback
            };

            LogHelper.Write("CreateWhiteboard");

            // Writes the new handle into BasePtr through the ref argument. The int result is not
            // kept, so a failed creation shows up only as whatever BasePtr then holds.
            CreateWhiteboard(ref BasePtr, _whiteboardEvent);
        }


        /// <summary>
        /// Each event below is paired with a protected virtual On method and a private callback.
        /// The engine calls the callback, the callback calls the On method, and the On method
        /// raises the event.
        /// </summary>
        public event WhiteboardModeChangedEventHandle WhiteboardModeChanged;

        /// <summary>
        /// Gives the engine 0 when no one subscribes. With several subscribers, a multicast
        /// delegate returns the last handler's value, so earlier handlers' results are lost.
        /// </summary>
        protected virtual int OnWhiteboardModeChanged(DradarelWhiteboardMode mode)
        {
            return WhiteboardModeChanged != null ? WhiteboardModeChanged(mode) : 0;
        }

        /// <summary>
        /// This is the method the delegate in _whiteboardEvent points at. Routing through the
        /// virtual On method lets a subclass change the reply without attaching to the event.
        /// </summary>
        private int WhiteboardModeChangedCallback(DradarelWhiteboardMode mode)
        {
            return OnWhiteboardModeChanged(mode);
        }

        public event EditModeChangedEventHandle EditModeChanged;

        protected virtual int OnEditModeChanged(DradarelWhiteboardEditMode mode)
        {
            return EditModeChanged != null ? EditModeChanged(mode) : 0;
        }

        private int EditModeChangedCallback(DradarelWhiteboardEditMode mode)
        {
            return OnEditModeChanged(mode);
        }

        public event GetRecordTimeEventHandle GetRecordTime;

        /// <summary>
        /// Unlike the other notifications, this one asks the managed side for a value. With no
        /// GetRecordTime handler, the engine is told 0.
        /// </summary>
        protected virtual int OnGetRecordTime()
        {
            return GetRecordTime != null ? GetRecordTime() : 0;
        }

        private int GetRecordTimeCallback()
        {
            return OnGetRecordTime();
        }

        public event CanUndoChangedEventHandle CanUndoChanged;

        protected virtual int OnCanUndoChanged(bool can)
        {
            return CanUndoChanged != null ? CanUndoChanged(can) : 0;
        }

        private int CanUndoChangedCallback(bool can)
        {
            // The local only holds the handler result before returning it; nothing else reads ret.
            int ret = OnCanUndoChanged(can);
            return ret;
        }

        public event CanRedoChangedEventHandle CanRedoChanged;

        protected virtual int OnCanRedoChanged(bool can)
        {
            return CanRedoChanged != null ? CanRedoChanged(can) : 0;
        }

        private int CanRedoChangedCallback(bool can)
        {
            int ret = OnCanRedoChanged(can);
            return ret;
        }

        public event PageIndexChangedEventHandle PageIndexChanged;

        protected virtual int OnPageIndexChanged(int index)
        {
            return PageIndexChanged != null ? PageIndexChanged(index) : 0;
        }

        private int PageIndexChangedCallback(int index)
        {
            return OnPageIndexChanged(index);
        }

        public event PageCountChangedEventHandle PageCountChanged;

        protected virtual int OnPageCountChanged(int count)
        {
            return PageCountChanged != null ? PageCountChanged(count) : 0;
        }

        private int PageCountChangedCallback(int count)
        {
            int ret = OnPageCountChanged(count);
            return ret;
        }

        public event ScreenOffsetChangedEventHandle ScreenOffsetChanged;

        /// <summary>
        /// offset travels by ref from the callback through this method to the handler, so a handler
        /// that writes to it changes the callback's own argument. user is passed along unchanged.
        /// </summary>
        protected virtual int OnScreenOffsetChanged(ref DradarelPoint offset, bool user)
        {
            return ScreenOffsetChanged != null ? ScreenOffsetChanged(ref offset, user) : 0;
        }

        private int ScreenOffsetChangedCallback(ref DradarelPoint offset, bool user)
        {
            return OnScreenOffsetChanged(ref offset, user);
        }

        public event ScreenCountChangedEventHandle ScreenCountChanged;

        protected virtual int OnScreenCountChanged(int count)
        {
            return ScreenCountChanged != null ? ScreenCountChanged(count) : 0;
        }

        private int ScreenCountChangedCallback(int count)
        {
            return OnScreenCountChanged(count);
        }

        public event InvalidateRectEventHandle InvalidateRect;

        /// <summary>
        /// Hands both structs on by ref. With no InvalidateRect subscriber, the engine gets 0.
        /// </summary>
        protected virtual int OnInvalidateRect(ref DradarelImage image, ref DradarelRect rect)
        {
            return InvalidateRect != null ? InvalidateRect(ref image, ref rect) : 0;
        }

        private int InvalidateRectCallback(ref DradarelImage image, ref DradarelRect rect)
        {
            int ret = OnInvalidateRect(ref image, ref rect);
            return ret;
        }

        /* Regular Attribute */

        public int Init(DradarelWhiteboardInitInfo info)
        {
            // Configures the board that the constructor created, so it has to run after
            // construction and before Dispose. The engine's result code comes back unchanged.
            int ret = Init(BasePtr, ref info);
            return ret;
        }

        public DradarelSize GetDisplaySize()
        {
            return GetDisplaySize(BasePtr);
        }

        public void SetDisplaySize(DradarelSize size)
        {
            SetDisplaySize(BasePtr, ref size);
        }

        public void SetMode(DradarelWhiteboardMode mode)
        {
            SetMode(BasePtr, mode);
        }

        public DradarelWhiteboardMode Mode()
        {
            return Mode(BasePtr);
        }

        public DradarelPlugin RecorderPlugin()
        {
            // A zero pointer from the engine becomes null, so callers must null-check the plugin
            // before using it.
            IntPtr basePtr = RecorderPlugin(BasePtr);
            return basePtr == IntPtr.Zero ? null : new DradarelPlugin(basePtr);
        }


        public void SetEditMode(DradarelWhiteboardEditMode mode)
        {
            SetEditMode(BasePtr, mode);
        }

        public DradarelWhiteboardEditMode EditMode()
        {
            return EditMode(BasePtr);
        }

        public void SetPressure(bool pressure)
        {
            SetPressure(BasePtr, pressure);
        }

        public bool Pressure()
        {
            return Pressure(BasePtr);
        }

        public void SetSmooth(bool smooth)
        {
            SetSmooth(BasePtr, smooth);
        }

        public bool Smooth()
        {
            return Smooth(BasePtr);
        }

        public int AppendPage()
        {
            return AppendPage(BasePtr);
        }

        public int PageCount()
        {
            return PageCount(BasePtr);
        }

        public void SetPageIndex(int index)
        {
            SetPageIndex(BasePtr, index);
        }

        public int PageIndex()
        {
            return PageIndex(BasePtr);
        }

        public DradarelSize PageSize()
        {
            return PageSize(BasePtr);
        }

        public int ScreenCount()
        {
            return ScreenCount(BasePtr);
        }

        public int AppendScreen()
        {
            return AppendScreen(BasePtr);
        }

        public int OffsetScreen(DradarelPoint offset)
        {
            // The wrappers that take a struct by value get their own copy, and that copy is the
            // one sent by ref to the engine.
            int ret = OffsetScreen(BasePtr, ref offset);
            return ret;
        }

        /// <summary>
        /// Selects at.
        /// </summary>
        /// <param name="at">At.</param>
        /// <param name="typeFilter">假设你想要  GraphicsShape|TextShape这两种，那么就传(byte)DradarelShapeType.GraphicsShape | (byte)DradarelShapeType.TextShape这个参数 </param>
        /// <param name="shape">ID should be in this function to generate</param>
        /// <returns></returns>
        public int SelectAt(DradarelPoint at, ushort typeFilter, ref DradarelSelectedShape shape)
        {
            // The engine writes the selection into the caller's shape through the ref chain. The
            // static ReleaseShape accepts such a selected-shape struct.
            int ret = SelectAt(BasePtr, ref at, typeFilter, ref shape);
            return ret;
        }

        public int EraseAll()
        {
            return EraseAll(BasePtr);
        }

        public int Erase(DradarelPoint start, DradarelPoint end)
        {
            // start and end are local copies, so nothing the engine writes through these refs
            // reaches the caller.
            int ret = Erase(BasePtr, ref start, ref end);
            return ret;
        }

        public int EraseShape(ushort id)
        {
            return EraseShape(BasePtr, id);
        }

        public byte BackgroundPattern()
        {
            return BackgroundPattern(BasePtr);
        }

        public void SetBackgroundPattern(byte pattern)
        {
            SetBackgroundPattern(BasePtr, pattern);
        }



        public bool CanUndo()
        {
            return CanUndo(BasePtr);
        }

        public int Undo()
        {
            return Undo(BasePtr);
        }

        public bool CanRedo()
        {
            return CanRedo(BasePtr);
        }

        public long Redo()
        {
            return Redo(BasePtr);
        }

        public void SetPenMode(byte mode)
        {
            SetPenMode(BasePtr, mode);
        }

        public byte DradarelPenMode()
        {
            // Returns the engine's raw byte, with no mapping to an enum.
            return PenMode(BasePtr);
        }

        public void SetPenColor(DradarelRgb24 color)
        {
            SetPenColor(BasePtr, ref color);
        }

        public DradarelRgb24 DradarelPenColor()
        {
            // This fresh instance only supplies the type for the conversion and is replaced by the
            // converted value at once.
            var color = new DradarelRgb24();
            var ptr = PenColor(BasePtr);
            // IntPtrStructConverter turns the engine's color pointer into a managed DradarelRgb24,
            // which is what this method returns.
            color = (DradarelRgb24)IntPtrStructConverter.StructPtrToStruct(ptr, color.GetType());
            return color;
        }

        public void SetPenSize(float size)
        {
            SetPenSize(BasePtr, size);
        }

        public float PenSize()
        {
            return PenSize(BasePtr);
        }

        public int BeginStroke(bool pressure)
        {
            // BeginStroke, AddStrokeSegment and EndStroke form the stroke path. Each one forwards
            // its argument to the engine and returns the engine's code; the cancel flag goes
            // through unchanged.
            return BeginStroke(BasePtr, pressure);
        }

        public int AddStrokeSegment(DradarelStrokeSegment seg)
        {
            return AddStrokeSegment(BasePtr, ref seg);
        }

        public int EndStroke(bool cancel)
        {
            int ret = EndStroke(BasePtr, cancel);
            return ret;
        }

        public int InsertImage(DradarelImage image, DradarelPolygon pos, DradarelFixedPos fixedPos)
        {
            // image and pos are copies of the caller's structs sent by ref, and fixedPos is sent
            // by value.
            return InsertImage(BasePtr, ref image, ref pos, fixedPos);
        }

        public int SetShapePos(ushort id, ushort type, DradarelPolygon pos, DradarelFixedPos fixedPos)
        {
            // Moves an existing shape: it needs both the shape's id and its type value, and, like
            // SelectAt's typeFilter, the type is a raw ushort.
            return SetShapePos(BasePtr, id, type, ref pos, fixedPos);
        }

        public int Redraw(DradarelRect rect)
        {
            // Redraws only the given rectangle. RedrawAll below covers the whole board.
            return Redraw(BasePtr, ref rect);
        }

        public int RedrawAll()
        {
            // A DradarelRect passed by ref can never be null. The IntPtr overload exists so a zero rect
            // pointer can be sent for a whole-board redraw.
            return Redraw(BasePtr, IntPtr.Zero);
        }

        public int OnTimer(int time)
        {
            // Despite the name, this raises no event. It calls into the engine and forwards the
            // caller's time value.
            return OnTimer(BasePtr, time);
        }

        public void SetIndicatorIcon(byte icon)
        {
            SetIndicatorIcon(BasePtr, icon);
        }

        public void SetWatermark(ref DradarelImage image)
        {
            // The image is converted to a native pointer by BitmapImageConvertFunc before the
            // call. The ref parameter is never written back to.
            IntPtr imagePtr = BitmapImageConvertFunc.DradarelImageToIntPtr(image);
            SetWatermark(BasePtr, imagePtr);
        }

        public void SetWatermark(ref IntPtr ptr)
        {
            // The caller's pointer is sent as is. The ref is only read here, so the caller's
            // variable is left unchanged.
            SetWatermark(BasePtr, ptr);
        }

        public void DeleteWatermark()
        {
            // A zero image pointer is the value this wrapper uses to remove the watermark.
            SetWatermark(BasePtr, IntPtr.Zero);
        }

        public int Save(DradarelWhiteboardDirectory whiteboardDir)
        {
            // whiteboardDir must be non-null. Calling Ptr() on null throws NullReferenceException
            // before the engine is reached, and the same holds for Load.
            int ret = Save(BasePtr, whiteboardDir.Ptr());
            return ret;
        }

        public int Load(DradarelWhiteboardDirectory whiteboardDir)
        {
            int ret = Load(BasePtr, whiteboardDir.Ptr());
            return ret;
        }

        public int SetTemplate(DradarelWhiteboardTemplate whiteboardTemplate)
        {
            // Unlike Save and Load, a null template is accepted here and is sent to the engine as
            // a zero pointer.
            IntPtr basePtr = whiteboardTemplate == null ? IntPtr.Zero : whiteboardTemplate.Ptr();
            int ret = SetTemplate(BasePtr, basePtr);
            return ret;
        }

        public int LoadFromAnswerPackage(DradarelAnswerPackage package)
        {
            // Both package loaders call Ptr() on their argument, so a null package throws before
            // any native call.
            int ret = LoadFromAnswerPackage(BasePtr, package.Ptr());
            return ret;
        }

        public int LoadFromMarkingPackage(DradarelMarkingPackage package)
        {
            int ret = LoadFromMarkingPackage(BasePtr, package.Ptr());
            return ret;
        }

        public void SetBackgroundColor(DradarelRgb24 color)
        {
            SetBackgroundColor(BasePtr, ref color);
        }

        public void SetBackgroundImage(DradarelImage image)
        {
            SetBackgroundImage(BasePtr, ref image);
        }

        public int InsertGraphicsShape(DradarelGraphicsShape shape, DradarelPolygon pos)
        {
            // The shape must be non-null. Only its native pointer and a copy of pos reach the
            // engine.
            int ret = InsertGraphicsShape(BasePtr, shape.Ptr(), ref pos);
            return ret;
        }

        public static void ReleaseShape(DradarelSelectedShape obj)
        {
            // Static because it never touches BasePtr, so it can run without a board instance.
            ReleaseSelectedShape(obj);
        }

        public DradarelTextShape CreateTextShape()
        {
            IntPtr basePtr = CreateTextShape(BasePtr);
            // A new text shape is wrapped with false as its second argument, while GetTextShape
            // below passes true. A zero pointer gives null either way.
            DradarelTextShape shape = basePtr == IntPtr.Zero ? null : new DradarelTextShape(basePtr, false);
            return shape;
        }

        public DradarelTextShape GetTextShape(ushort shapeId)
        {
            IntPtr basePtr = GetTextShape(BasePtr, shapeId);
            DradarelTextShape shape = basePtr == IntPtr.Zero ? null : new DradarelTextShape(basePtr, true);
            return shape;
        }

        public int InsertTextShape(DradarelTextShape shape, DradarelPolygon pos)
        {
            // Like the other inserts, this needs a non-null shape, because Ptr() is called on it.
            int ret = InsertTextShape(BasePtr, shape.Ptr(), ref pos);
            return ret;
        }

        /*
        文件是否有变化
        */

        public bool Dirty()
        {
            // Asks the engine for its changed flag; the bool arrives as a single byte.
            bool ret = Dirty(BasePtr);
            return ret;
        }


        /* From Microsoft Office File */

        public int ImportOfficeFle(DradarelMsOfficeFileType type, string fileName)
        {
            // StringToHGlobalAnsi copies the name into unmanaged memory in the system ANSI code
            // page, so characters outside that page do not reach the engine as typed.
            IntPtr fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            // A new table is built for every import. The field keeps it reachable while the engine
            // may still report progress through it.
            _importOfficeFileEvent = new DradarelImportOfficeFileEvent();
            _importOfficeFileEvent.ImportProgressInnerCallback = ImportProgressInnerCallback;
            // Progress comes back through ImportProgressInnerCallback and is raised as the
            // ImportProgress event.
            int ret = ImportOfficeFle(BasePtr, type, fileNamePtr, _importOfficeFileEvent);
            return ret;
        }

        public int Clear()
        {
            int ret = Clear(BasePtr);
            return ret;
        }

        private void ImportProgressInnerCallback(bool suc, float progress, IntPtr desc)
        {
            // PtrToStringAnsi returns null for a zero pointer, so handlers can receive a null
            // description.
            string descStr = Marshal.PtrToStringAnsi(desc);
            OnImportProgress(suc, progress, descStr);
        }
        
        public event ImportProgressEventHandle ImportProgress;

        protected virtual void OnImportProgress(bool suc, float progress, String desc)
        {
            // With no subscriber, the progress report is dropped. Unlike the board notifications,
            // this handler returns nothing to the engine.
            if (ImportProgress != null) ImportProgress(suc, progress, desc);
        }

        public int RemovePage(DradarelWhiteboardRemovePageType type)
        {
            // RemovePage and InsertPage choose their behaviour only through the enum value, which
            // is passed straight on.
            int ret = RemovePage(BasePtr, type);
            return ret;
        }

        public int InsertPage(DradarelWhiteboardInsertPageType type)
        {
            int ret = InsertPage(BasePtr, type);
            return ret;
        }


        /* Gif Show */

        public DradarelGifShape CreateGifShape(string fileName)
        {
            // The file name is converted to ANSI inline, as in ImportOfficeFle. A created gif is
            // wrapped with false, and a zero pointer gives null.
            IntPtr basePtr = CreateGifShape(BasePtr, Marshal.StringToHGlobalAnsi(fileName));
            DradarelGifShape gif = basePtr == IntPtr.Zero ? null : new DradarelGifShape(basePtr, false);
            return gif;
        }

        public DradarelGifShape GetGifShape(ushort shapeId)
        {
            // A looked-up gif is wrapped with true, matching GetTextShape, while CreateGifShape
            // passes false.
            IntPtr basePtr = GetGifShape(BasePtr, shapeId);
            DradarelGifShape gif = basePtr == IntPtr.Zero ? null : new DradarelGifShape(basePtr, true);
            return gif;
        }

        public int InsertGifShape(DradarelAvShape shape, DradarelPolygon pos)
        {
            // Any DradarelAvShape subclass is accepted here, since only its Ptr() reaches the engine.
            int ret = InsertGifShape(BasePtr, shape.Ptr(), ref pos);
            return ret;
        }


        /* 视音频 */

        public DradarelAvControlList CurrentAvControlList()
        {
            IntPtr basePtr = CurrentAvControlList(BasePtr);
            // A zero pointer gives null. A list that comes back is wrapped with true, like the
            // other lookup results.
            DradarelAvControlList list = basePtr == IntPtr.Zero ? null : new DradarelAvControlList(basePtr, true);
            return list;
        }

        public void ResumeAnimate()
        {
            // ResumeAnimate and PauseAnimate apply to the whole board, since they take only the
            // board handle.
            ResumeAnimate(BasePtr);
        }

        public void PauseAnimate()
        {
            PauseAnimate(BasePtr);
        }

        public DradarelAnimateShape SelectAnimateShapeInRect(DradarelRect rect)
        {
            IntPtr basePtr = SelectAnimateShapeInRect(BasePtr, ref rect);
            // Wrapped with false, like the Create methods, although the shape comes from a search
            // of the board. The engine returns zero when the search finds nothing, and that gives
            // null.
            DradarelAnimateShape shape = basePtr == IntPtr.Zero ? null : new DradarelAnimateShape(basePtr, false);
            return shape;
        }

        public DradarelAnimateShapeList CurrentAnimateShapeList()
        {
            IntPtr basePtr = CurrentAnimateShapeList(BasePtr);
            DradarelAnimateShapeList list = basePtr == IntPtr.Zero ? null : new DradarelAnimateShapeList(basePtr, true);
            return list;
        }

        public int SelectRect(DradarelRect rect, ref DradarelSelectedShape shape)
        {
            // Works like SelectAt but over a rectangle and without a type filter. The engine fills
            // the caller's shape through the ref chain.
            int ret = SelectRect(BasePtr, ref rect, ref shape);
            return ret;
        }

        public DradarelPolygon GetAvShapePos(DradarelAvShape shape)
        {
            // shape must be non-null for Ptr(). The polygon comes back from the engine by value.
            DradarelPolygon ret = GetAVShapePos(BasePtr, shape.Ptr());
            return ret;
        }

        public int ShowGrid(bool on)
        {
            // Each toggle returns the engine's int code unchanged.
            int ret = ShowGrid(BasePtr, on);
            return ret;
        }

        public int SwitchPageTransition(bool on)
        {
            // Forwards the on flag as a one-byte bool.
            int ret = SwitchPageTransition(BasePtr, on);
            return ret;
        }
    }
}

/*
 * Wraps a native whiteboard text shape from fc_whiteboard.dll and relays its preview-image
 * callback to WPF code. The constructor adopts an existing pointer, or adds a reference to it, and
 * then registers a callback struct with the native shape. The native side calls back with a
 * DradarelImage, which is brought onto the UI thread and raised as the TextShapePreviewChanged
 * event. Text, font, style, colour and size accessors forward directly to native calls, with
 * strings crossing as UTF-8 pointers. Release first tears down the native shape registration, then
 * drops the reference.
 */
using VeldaRel.Common;
using VeldaRel.Log;
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    public class DradarelTextShape : DradarelRef, IDisposable
    {
        /// <summary>
        /// Holds the callback struct for the wrapper's lifetime, so the delegate it carries stays
        /// reachable while native code may still call it.
        /// </summary>
        private DradarelTextShapeEvent _event;

        #region Extern Method

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int CreateFcTextShape(IntPtr ptr, DradarelTextShapeEvent sender);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int ReleaseFcTextShape(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static void TextShapeSetEditMode(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool edit);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private extern static bool TextShapeEditMode(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static void TextShapeSetText(IntPtr ptr, IntPtr text);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr TextShapeText(IntPtr ptr); 

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static void TextShapeSetFontName(IntPtr ptr, IntPtr text);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr TextShapeFontName(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int TextShapeSetBold(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool bold);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool TextShapeBold(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static void TextShapeSetItalic(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool italic);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private extern static bool TextShapeItalic(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static void TextShapeSetColor(IntPtr ptr, ref DradarelRGB24 color);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr TextShapeColor(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int TextShapeWidth(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int TextShapeHeight(IntPtr ptr);
        #endregion

        /// <summary>
        /// There is no factory here, so the shape must already exist natively. addRef defaults to
        /// false, so by default the wrapper adopts the caller's reference and releases it on
        /// Dispose.
        /// </summary>
        public DradarelTextShape(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }

            // The delegate is stored in the _event field before registration. A temporary would
            // leave nothing holding it after the constructor returns.
            _event = new DradarelTextShapeEvent { TextShapePreviewChangedCallback = TextShapePreviewChangedCallback };
            
            // Registration comes after the reference is taken, so the handle passed here is
            // already held by this wrapper.
            CreateFcTextShape(BasePtr, _event);
        }

        /// <summary>
        /// Native code may call this from any thread. On the UI thread the event is raised
        /// directly. Elsewhere, Dispatcher.Invoke runs the handler on the UI thread and blocks
        /// until it finishes. On that path the image is boxed into the argument array, so changes a
        /// handler makes do not reach the native caller's ref.
        /// </summary>
        public void TextShapePreviewChangedCallback(ref DradarelImage image)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                OnTextShapePreviewChanged(ref image);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new TextShapePreviewChangedEventHandle(OnTextShapePreviewChanged), new object[] { image });
            }
        }

        public event TextShapePreviewChangedEventHandle TextShapePreviewChanged;
        /// <summary>
        /// The null-conditional call turns a preview with no subscribers into a no-op.
        /// </summary>
        protected virtual void OnTextShapePreviewChanged(ref DradarelImage image)
        {
            TextShapePreviewChanged?.Invoke(ref image);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        private void Dispose(bool disposing)
        {
            // The explicit Dispose and the finalizer both reach Release, and the flag stops any
            // repeat from doing so.
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                }

                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;

            // Native shape teardown runs while this wrapper still holds its reference, before
            // Release drops it and BasePtr is zeroed.
            ReleaseFcTextShape(BasePtr);
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelTextShape()
        {
            Dispose(false);
        }
        #endregion

        public void SetEditMode(bool edit)
        {
            TextShapeSetEditMode(BasePtr, edit);
        }

        public bool EditMode()
        {
            bool ret = TextShapeEditMode(BasePtr);
            return ret;
        }

        public void SetText(string text)
        {
            // The text becomes a UTF-8 buffer, and only the buffer's pointer crosses to native
            // code.
            String2Utf8PtrConverter converter = new String2Utf8PtrConverter(text);
            IntPtr ptr = converter.Ptr();

            TextShapeSetText(BasePtr, ptr);
        }

        public string Text()
        {
            // Decodes the native UTF-8 text pointer into a .NET string.
            IntPtr ret = TextShapeText(BasePtr);

            string retString = DradarelStringConverter.Utf8IntPtrToUnicodeString(ret);
            return retString;
        }

        public void SetFontName(string text)
        {
            // The font name crosses as UTF-8, the same way the text does.
            String2Utf8PtrConverter converter = new String2Utf8PtrConverter(text);
            IntPtr ptr = converter.Ptr();

            TextShapeSetFontName(BasePtr, ptr);
        }

        public string FontName()
        {
            // The native font name pointer is decoded from UTF-8 into a .NET string.
            IntPtr ret = TextShapeFontName(BasePtr);

            string retString = DradarelStringConverter.Utf8IntPtrToUnicodeString(ret);
            return retString;
        }

        public void SetBold(bool bold)
        {
            TextShapeSetBold(BasePtr, bold);
        }

        public bool Bold()
        {
            bool ret = TextShapeBold(BasePtr);
            return ret;
        }

        public void SetItalic(bool italic)
        {
            TextShapeSetItalic(BasePtr, italic);
        }

        public bool Italic()
        {
            bool ret = TextShapeItalic(BasePtr);
            return ret;
        }

        public void SetColor(DradarelRGB24 color)
        {
            // color is passed by reference, but it is the method's own copy of the argument, so
            // any native write to it is not seen by the caller.
            TextShapeSetColor(BasePtr, ref color);
        }

        /// <summary>
        /// The native call returns a pointer to the colour. Its contents are copied into a managed
        /// DradarelRGB24; the initial value only supplies the type.
        /// </summary>
        public DradarelRGB24 Color()
        {
            DradarelRGB24 color = new DradarelRGB24();

            IntPtr pColor = TextShapeColor(BasePtr);
            color = (DradarelRGB24)IntPtrStructConverter.StructPtrToStruct(pColor, color.GetType());

            return color;
        }

        /// <summary>
        /// Width and Height are read from native code on each call, and nothing is cached on the
        /// managed side.
        /// </summary>
        public int Width()
        {
            int ret = TextShapeWidth(BasePtr);
            return ret;
        }

        public int Height()
        {
            int ret = TextShapeHeight(BasePtr);
            return ret;
        }
    }
}

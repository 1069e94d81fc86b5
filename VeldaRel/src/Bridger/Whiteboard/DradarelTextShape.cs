/*
 * Wraps a native whiteboard text shape and forwards its text, font name, font size, bold, italic,
 * colour, measured size and edit-mode switches to fc_whiteboard.dll. On construction it registers
 * a preview callback with the engine. Previews the engine raises come back through
 * TextShapePreviewChangedCallback, which moves them onto the WPF UI thread before raising
 * TextShapePreviewChanged. Text and font name cross the boundary as UTF-8 pointers, and font-size
 * names are read as ANSI. Disposal calls ReleaseFcTextShape, then drops this wrapper's reference
 * and zeroes BasePtr.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Converter;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Bridger.Whiteboard
{
    public class DradarelTextShape : DradarelRef, IDisposable
    {
        /// <summary>
        /// Holds the callback struct for the object's lifetime, so its delegate is not
        /// garbage-collected while native code may still call it. A collected delegate would leave
        /// the engine holding a dangling function pointer.
        /// </summary>
        private DradarelTextShapeEvent _event;
        private bool _disposed;

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CreateFcTextShape(IntPtr ptr, DradarelTextShapeEvent sender);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseFcTextShape(IntPtr ptr);

        /// <summary>
        /// Both imports bind the same export. The out form is used when leaving edit mode, where
        /// the engine fills the polygon. The ref form is used when entering edit mode, where the
        /// caller's polygon is copied in.
        /// </summary>
        [DllImport("fc_whiteboard.dll", EntryPoint = "TextShapeSetEditMode", CallingConvention = CallingConvention.StdCall)]
        private static extern void TextShapeSetEditModeFalse(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool edit,
            IntPtr whiteboard, out DradarelPolygon polygon);

        [DllImport("fc_whiteboard.dll", EntryPoint = "TextShapeSetEditMode", CallingConvention = CallingConvention.StdCall)]
        private static extern void TextShapeSetEditModeTrue(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool edit,
            IntPtr whiteboard, ref DradarelPolygon polygon);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool TextShapeEditMode(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void TextShapeSetText(IntPtr ptr, IntPtr text);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TextShapeText(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void TextShapeSetFontName(IntPtr ptr, IntPtr text);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TextShapeFontName(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int TextShapeSetBold(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool bold);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TextShapeBold(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void TextShapeSetItalic(IntPtr ptr, [MarshalAs(UnmanagedType.I1)] bool italic);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool TextShapeItalic(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void TextShapeSetColor(IntPtr ptr, ref DradarelRgb24 color);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TextShapeColor(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int TextShapeGetSize(IntPtr ptr, IntPtr whiteboard, out DradarelSize size);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int TextShapeGetFontSizeCount(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr TextShapeGetFontSizeNameByIndex(IntPtr ptr, int index);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int TextShapeGetFontSizeNumByIndex(IntPtr ptr, int index);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int TextShapeGetFontSizeIndexByNum(IntPtr ptr, int num);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void TextShapeSetFontSizeNum(IntPtr ptr, int num);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int TextShapeFontSizeNum(IntPtr ptr);


        /// <summary>
        /// Uses the same ownership rule as DradarelGraphicsShape. The preview callback is registered
        /// against the stored handle straight away.
        /// </summary>
        public DradarelTextShape(IntPtr ptr, bool addRef = false)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
            BindEvent();
        }

        /// <summary>
        /// The engine may invoke this off the UI thread. On the UI thread, handlers run directly.
        /// Otherwise Dispatcher.Invoke runs them on the UI thread and blocks the calling thread
        /// until they return.
        /// </summary>
        public void TextShapePreviewChangedCallback(ref DradarelImage image)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                OnTextShapePreviewChanged(ref image);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new TextShapePreviewChangedEventHandle(OnTextShapePreviewChanged), image);
            }
        }

        public event TextShapePreviewChangedEventHandle TextShapePreviewChanged;

        /// <summary>
        /// Handlers receive the image by ref, and the null-conditional call makes a preview with no
        /// subscribers a no-op.
        /// </summary>
        protected virtual void OnTextShapePreviewChanged(ref DradarelImage image)
        {
            TextShapePreviewChanged?.Invoke(ref image);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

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

        /// <summary>
        /// ReleaseFcTextShape runs while BasePtr still holds the handle. Then Release drops this
        /// wrapper's reference, and BasePtr is cleared so repeated calls return early.
        /// </summary>
        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            ReleaseFcTextShape(BasePtr);
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelTextShape()
        {
            Dispose(false);
        }

        /// <summary>
        /// Builds the callback struct and hands it to CreateFcTextShape with the current BasePtr,
        /// so this must run after BasePtr is set, as the constructor does.
        /// </summary>
        private void BindEvent()
        {
            _event = new DradarelTextShapeEvent
            {
                TextShapePreviewChangedCallback = TextShapePreviewChangedCallback
            };
            CreateFcTextShape(BasePtr, _event);
        }

        /// <summary>
        /// The engine returns the shape's placement as three points with short coordinates. These
        /// are copied into WPF Points and wrapped in a ShapePosition for the caller.
        /// </summary>
        public void SetEditModeFalse(DradarelWhiteboard whiteboard, out ShapePosition pos)
        {
            DradarelPolygon polygon;
            TextShapeSetEditModeFalse(BasePtr, false, whiteboard.Ptr(), out polygon);
            var pt0 = new Point
            {
                X = polygon.Pt0.x,
                Y = polygon.Pt0.y
            };
            var pt1 = new Point
            {
                X = polygon.Pt1.x,
                Y = polygon.Pt1.y
            };
            var pt2 = new Point
            {
                X = polygon.Pt2.x,
                Y = polygon.Pt2.y
            };
            pos = new ShapePosition(pt0, pt1, pt2);
        }

        /// <summary>
        /// Does the reverse of SetEditModeFalse: the ShapePosition doubles are cast to short, which
        /// truncates toward zero. For example, a point at (12.7, -3.4) reaches the engine as (12,
        /// -3).
        /// </summary>
        public void SetEditModeTrue(DradarelWhiteboard whiteboard, ShapePosition pos)
        {
            var polygon = new DradarelPolygon
            {
                Pt0 = new DradarelPoint
                {
                    x = (short) pos.Pt0.X,
                    y = (short) pos.Pt0.Y
                },
                Pt1 = new DradarelPoint
                {
                    x = (short) pos.Pt1.X,
                    y = (short) pos.Pt1.Y
                },
                Pt2 = new DradarelPoint
                {
                    x = (short) pos.Pt2.X,
                    y = (short) pos.Pt2.Y
                }
            };
            TextShapeSetEditModeTrue(BasePtr, true, whiteboard.Ptr(), ref polygon);
        }

        public bool EditMode()
        {
            var edit = TextShapeEditMode(BasePtr);
            return edit;
        }

        /// <summary>
        /// String2Utf8PtrConverter turns the string into a UTF-8 pointer just before the call, and
        /// Text reads it back with the matching UTF-8 decoder.
        /// </summary>
        public void SetText(string text)
        {
            var converter = new String2Utf8PtrConverter(text);
            var ptr = converter.Ptr();
            TextShapeSetText(BasePtr, ptr);
        }

        public string Text()
        {
            var ptr = TextShapeText(BasePtr);
            var text = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return text;
        }

        public void SetFontName(string text)
        {
            var converter = new String2Utf8PtrConverter(text);
            var ptr = converter.Ptr();
            TextShapeSetFontName(BasePtr, ptr);
        }

        public string FontName()
        {
            var ptr = TextShapeFontName(BasePtr);
            var text = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
            return text;
        }

        public void SetBold(bool bold)
        {
            TextShapeSetBold(BasePtr, bold);
        }

        /// <summary>
        /// Unlike the other imports, TextShapeBold is public, so callers can also query a raw
        /// handle directly.
        /// </summary>
        public bool Bold()
        {
            var bold = TextShapeBold(BasePtr);
            return bold;
        }

        public void SetItalic(bool italic)
        {
            TextShapeSetItalic(BasePtr, italic);
        }

        public bool Italic()
        {
            var italic = TextShapeItalic(BasePtr);
            return italic;
        }

        public void SetColor(DradarelRgb24 color)
        {
            TextShapeSetColor(BasePtr, ref color);
        }

        /// <summary>
        /// The engine returns a pointer to a colour struct, which is copied into a managed
        /// DradarelRgb24. The first new DradarelRgb24 only supplies the type for the copy.
        /// </summary>
        public DradarelRgb24 Color()
        {
            var color = new DradarelRgb24();
            var temp = TextShapeColor(BasePtr);
            color = (DradarelRgb24) IntPtrStructConverter.StructPtrToStruct(temp, color.GetType());
            return color;
        }

        /// <summary>
        /// Measures the text against the given whiteboard's handle. The engine writes the size
        /// through the out parameter, and its int status is returned unchanged.
        /// </summary>
        public int GetSize(DradarelWhiteboard board, out DradarelSize size)
        {
            var ret = TextShapeGetSize(BasePtr, board.Ptr(), out size);
            return ret;
        }

        /// <summary>
        /// The font-size list is read by index: GetFontSizeCount gives its length, and each index
        /// has a display name and a numeric size. GetFontSizeIndexByNum maps a numeric size back to
        /// its index.
        /// </summary>
        public int GetFontSizeCount()
        {
            var num = TextShapeGetFontSizeCount(BasePtr);
            return num;
        }

        /// <summary>
        /// The name is read as an ANSI string, not as UTF-8 like Text and FontName, and a zero
        /// pointer gives null.
        /// </summary>
        public string GetFontSizeNameByIndex(int index)
        {
            var ptr = TextShapeGetFontSizeNameByIndex(BasePtr,index);
            var name = Marshal.PtrToStringAnsi(ptr);
            return name;
        }

        public int GetFontSizeNumByIndex(int index)
        {
            var num = TextShapeGetFontSizeNumByIndex(BasePtr,index);
            return num;
        }

        public int GetFontSizeIndexByNum(int num)
        {
            var index = TextShapeGetFontSizeIndexByNum(BasePtr,num);
            return index;
        }

        /// <summary>
        /// Sets the size by its number, not by its list index, and FontSizeNum reads the number
        /// back.
        /// </summary>
        public void SetFontSizeNum(int num)
        {
            TextShapeSetFontSizeNum(BasePtr,num);
        }

        public int FontSizeNum()
        {
            var num = TextShapeFontSizeNum(BasePtr);
            return num;
        }

    }
}

/*
 * Drives native loading of whiteboard background patterns, with the images supplied from managed
 * code. The constructor fetches the native manager handle from DradarelKernel. Init then registers
 * two callbacks: native code requests images by file name through OnDradarelLoadPattern and hands
 * them back through OnDradarelReleaseImage. Between those two calls, each loaded image lives in a
 * DradarelImagePtrConverter kept in _converterList. Pattern count and entries are read back from
 * native code, and Dispose releases the manager handle once.
 */
using VeldaRel.Common;
using VeldaRel.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using VeldaRel.Common.BitmapConvert;

namespace VeldaRel.Bridger
{
    public class DradarelWhiteboardBackgroundPatternManager : IDisposable
    {
        // Define events structs
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct DradarelWhiteboardBackgroundPatternEvent
        {
            /// <summary>
            /// Marshalled as function pointers in declaration order, with the load callback first
            /// and the release callback second.
            /// </summary>
            public DradarelLoadPatternEventHandle LoadPattern;
            public DradarelReleaseImageEventHandle ReleaseImage;
        }

        // Define events delegate
        public delegate IntPtr DradarelLoadPatternEventHandle(IntPtr filename);
        public delegate void DradarelReleaseImageEventHandle(IntPtr image);

        /// <summary>
        /// Kept as a field so the LoadPattern and ReleaseImage delegates stay referenced after Init returns.
        /// </summary>
        private DradarelWhiteboardBackgroundPatternEvent _event;
        private readonly string _path;
        /// <summary>
        /// Holds each image buffer handed to native code, found by its pointer, until native code
        /// releases it.
        /// </summary>
        private readonly IList<DradarelImagePtrConverter> _converterList = new List<DradarelImagePtrConverter>();

        // Define the methods to call dll
        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int WhiteboardBackgroundPatternInit(IntPtr ptr, IntPtr path,
            DradarelWhiteboardBackgroundPatternEvent sender);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int WhiteboardBackgroundPatternPatternCount(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static DradarelWhiteboardBackgroundPattern WhiteboardBackgroundPatternPattern(IntPtr ptr, int index);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private extern static int ReleaseWhiteboardBackgroundPattern(IntPtr ptr);

        /// <summary>
        /// The native manager handle. Release zeroes it, so a second release does nothing.
        /// </summary>
        private IntPtr _ptr = IntPtr.Zero;

        public DradarelWhiteboardBackgroundPatternManager(string path)
        {
            // The handle comes from DradarelKernel rather than from a create call in this class.
            // Only Release gives it up.
            _ptr = DradarelKernel.DradarelGetWhiteboardBackgroundPattern();

            _path = path;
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
            if (_ptr == IntPtr.Zero) return;

            ReleaseWhiteboardBackgroundPattern(_ptr);
            _ptr = IntPtr.Zero;
        }

        ~DradarelWhiteboardBackgroundPatternManager()
        {
            Dispose(false);
        }
        #endregion

        public IntPtr Ptr()
        {
            return _ptr;
        }

        /// <summary>
        /// Must run before native code loads patterns, because the callbacks it registers are how
        /// images get supplied. Calling it again replaces _event with new delegates.
        /// </summary>
        public void Init()
        {
            _event = new DradarelWhiteboardBackgroundPatternEvent { LoadPattern = OnDradarelLoadPattern, ReleaseImage = OnDradarelReleaseImage };
            // Zero is passed as the native path. File names are resolved against _path in
            // OnDradarelLoadPattern instead.
            WhiteboardBackgroundPatternInit(_ptr, IntPtr.Zero, _event);
        }

        /// <summary>
        /// The file name arrives as an ANSI string. The returned pointer belongs to a converter that
        /// is kept listed until native code hands it back through OnDradarelReleaseImage.
        /// </summary>
        protected virtual IntPtr OnDradarelLoadPattern(IntPtr ptr)
        {
            string filename = Marshal.PtrToStringAnsi(ptr);

            // _path and the file name are joined by plain concatenation, so _path needs its
            // trailing separator. For example, "C:\p\" plus "grid.png" gives "C:\p\grid.png".
            System.Windows.Media.Imaging.BitmapImage img = BitmapLoader.CreateNoPosition(_path + filename, UriKind.Absolute);
            DradarelImagePtrConverter converter = new DradarelImagePtrConverter(img);
            // The converter is listed before the pointer is returned, so the buffer behind that
            // pointer outlives this call.
            _converterList.Add(converter);
            IntPtr imgPtr = converter.Ptr;

            return imgPtr;
        }

        protected virtual void OnDradarelReleaseImage(IntPtr ptr)
        {
            // Converters are matched by pointer value. A pointer that is not in the list is
            // ignored, and if two converters share a pointer only the first is removed.
            DradarelImagePtrConverter converter = _converterList.FirstOrDefault(t => t.Ptr == ptr);
            if (converter == null) return;
            _converterList.Remove(converter);
            // The converter is disposed only after it is removed, so the list never holds a
            // disposed converter.
            converter.Dispose();
        }

        public int PatternCount()
        {
            int ret = WhiteboardBackgroundPatternPatternCount(_ptr);
            return ret;
        }

        public DradarelWhiteboardBackgroundPattern Pattern(int index)
        {
            // The pattern struct is returned by value from native code.
            DradarelWhiteboardBackgroundPattern ret = WhiteboardBackgroundPatternPattern(_ptr, index);
            return ret;
        }
    }
}

/*
 * Manages the engine's background-pattern list as a process-wide singleton, created on the first
 * Instance() call from the site pattern path and torn down by FinalRelease. Init registers two
 * callbacks with the engine. The engine asks LoadPattern to open an image by file name, and the
 * manager keeps the converter that owns that image until ReleaseImage hands back the same pointer.
 * PatternCount and Pattern read the list through the native handle. Disposal frees any images
 * still held before releasing that handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;

namespace VeldaRel.Bridger.Whiteboard
{
    public class DradarelWhiteboardBackgroundPatternManager : IDisposable
    {
        private static DradarelWhiteboardBackgroundPatternManager _manager;

        private IntPtr _ptr;

        /// <summary>
        /// Sequential layout with Pack 1 places the two delegates as consecutive function pointers
        /// in this order, and the native event struct must match that layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DradarelWhiteboardBackgroundPatternEvent
        {
            public DradarelLoadPatternEventHandle LoadPattern;
            public DradarelReleaseImageEventHandle ReleaseImage;
        }

        public delegate IntPtr DradarelLoadPatternEventHandle(IntPtr filename);

        public delegate void DradarelReleaseImageEventHandle(IntPtr image);

        /// <summary>
        /// Stored so both callback delegates stay reachable while the engine can call them.
        /// </summary>
        private DradarelWhiteboardBackgroundPatternEvent _event;
        private bool _disposed;
        private readonly string _path;


        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int WhiteboardBackgroundPatternInit(IntPtr ptr,
            IntPtr path, DradarelWhiteboardBackgroundPatternEvent sender);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int WhiteboardBackgroundPatternPatternCount(IntPtr ptr);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelWhiteboardBackgroundPattern WhiteboardBackgroundPatternPattern(IntPtr ptr,
            int index);

        [DllImport("fc_whiteboard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseWhiteboardBackgroundPattern(IntPtr ptr);

        public static DradarelWhiteboardBackgroundPatternManager Instance()
        {
            return _manager ?? (_manager = new DradarelWhiteboardBackgroundPatternManager(SitePathConst.PatternFilePath));
        }

        /// <summary>
        /// Clearing _manager after Dispose lets a later Instance() call build a fresh manager.
        /// </summary>
        public static void FinalRelease()
        {
            if (_manager != null)
            {
                _manager.Dispose();
                _manager = null;
            }
        }

        /// <summary>
        /// Each entry owns one image handed to the engine. An entry leaves the list only through
        /// OnReleaseImage or Release.
        /// </summary>
        private IList<DradarelImagePtrConverter> _converterList = new List<DradarelImagePtrConverter>();

        public DradarelWhiteboardBackgroundPatternManager(string path)
        {
            _ptr = DradarelKernel.DradarelGetWhiteboardBackgroundPattern();
            _path = path;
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

        private void Release()
        {

            foreach (var converter in _converterList)
            {
                converter?.Dispose();
            }
            _converterList?.Clear();

            if (_ptr == IntPtr.Zero) return;
            ReleaseWhiteboardBackgroundPattern(_ptr);
            _ptr = IntPtr.Zero;
        }

        ~DradarelWhiteboardBackgroundPatternManager()
        {
            Dispose(false);
        }

        public IntPtr Ptr()
        {
            return _ptr;
        }

        public void Init()
        {
            _event = new DradarelWhiteboardBackgroundPatternEvent
            {
                LoadPattern = OnDradarelLoadPattern,
                ReleaseImage = OnReleaseImage
            };
            // No path is passed. File paths are built on the managed side in OnDradarelLoadPattern from
            // _path.
            WhiteboardBackgroundPatternInit(_ptr, IntPtr.Zero, _event);
        }


        /// <summary>
        /// The engine supplies a file name, which is appended to _path by plain concatenation, so
        /// _path needs its trailing separator: "patterns/" plus "grid.png" gives
        /// "patterns/grid.png". The converter is kept in the list so its image stays alive after
        /// this method returns, until the engine releases it.
        /// </summary>
        protected virtual IntPtr OnDradarelLoadPattern(IntPtr ptr)
        {
            var filename = Marshal.PtrToStringAnsi(ptr);
            var file = _path + filename;
            var converter = new DradarelImagePtrConverter(file);
            _converterList.Add(converter);
            var imgPtr = converter.Ptr;
            return imgPtr;
        }

        /// <summary>
        /// Disposes the first converter whose pointer matches, and an unknown pointer is ignored.
        /// The break is required because removing from _converterList while still enumerating the
        /// Where query would throw on the next step.
        /// </summary>
        protected virtual void OnReleaseImage(IntPtr ptr)
        {
            foreach (var converter in _converterList.Where(t => t.Ptr == ptr))
            {
                _converterList.Remove(converter);
                converter?.Dispose();
                break;
            }
        }

        public int PatternCount()
        {
            var count = WhiteboardBackgroundPatternPatternCount(_ptr);
            return count;
        }

        public DradarelWhiteboardBackgroundPattern Pattern(int index)
        {
            var pattern = WhiteboardBackgroundPatternPattern(_ptr, index);
            return pattern;
        }
    }
}

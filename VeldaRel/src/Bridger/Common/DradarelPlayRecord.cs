using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// One user's watched segments, kept by the engine until they are uploaded and cleared.
    /// </summary>
    public class DradarelPlayRecord : DradarelRef, IDisposable
    {
        private bool _disposed;

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PlayRecordRecordJson(IntPtr ptr);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void PlayRecordClear(IntPtr ptr);

        public DradarelPlayRecord(IntPtr ptr, bool addRef)
        {
            BasePtr = ptr;
            if (addRef && BasePtr != IntPtr.Zero)
            {
                AddRef(BasePtr);
            }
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
                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            if (BasePtr == IntPtr.Zero) return;
            Release(BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelPlayRecord()
        {
            Dispose(false);
        }

        /// <summary>
        /// The record as the JSON the server takes for watch records; empty when nothing was
        /// watched.
        /// </summary>
        public string RecordJson()
        {
            return DradarelStringConverter.Utf8IntPtrToUnicodeString(PlayRecordRecordJson(BasePtr));
        }

        public void Clear()
        {
            PlayRecordClear(BasePtr);
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// 语音相关
    /// </summary>
    public class DradarelVoice : DradarelRef, IDisposable
    {
        /// <summary>
        /// Set after the first release, so Dispose and the finalizer release at most once.
        /// </summary>
        private bool _disposed;

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CreateVoice(ref IntPtr voice);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseVoice(ref IntPtr voice);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Init(IntPtr voice, IntPtr capturer);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RecorderPlugin(IntPtr voice);

        public DradarelVoice()
        {
            // If creation leaves BasePtr zero, Release does nothing.
            CreateVoice(ref BasePtr);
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
        /// 释放语音对象的原始dll对象指针
        /// </summary>
        private void Release()
        {
            // Zero means already released or never created.
            if (BasePtr == IntPtr.Zero) return;

            ReleaseVoice(ref BasePtr);
            // Zeroed here as well, so a later Release returns early.
            BasePtr = IntPtr.Zero;
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~DradarelVoice()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public int Init()
        {
            // No capturer is supplied; IntPtr.Zero goes in its place.
            var iRet = Init(BasePtr, IntPtr.Zero);
            return iRet;
        }

        /// <summary>
        /// 获取录音插件句柄
        /// </summary>
        /// <returns></returns>
        public DradarelPlugin RecorderPlugin()
        {
            var ptr = RecorderPlugin(BasePtr);
            // A zero pointer gives null. The plugin wrapper takes no reference, so it does not
            // keep the handle alive.
            return ptr == IntPtr.Zero ? null : new DradarelPlugin(ptr);
        }
    }
}

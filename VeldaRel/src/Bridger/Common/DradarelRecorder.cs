using System;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Bridger.Course;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Wraps the native course recorder of fc_recorder.dll. The whiteboard and voice plugins are
    /// appended after Init; the recording goes into the course given to Init (Save) or into
    /// another course (SaveAs). Both events are raised on the WPF dispatcher.
    /// </summary>
    public class DradarelRecorder : DradarelRef, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Kept in a field so the callback delegates stay reachable while the engine can call them.
        /// </summary>
        private DradarelRecorderEvent _event;

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CreateRecorder(ref IntPtr recorder, DradarelRecorderEvent sender);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseRecorder(ref IntPtr recorder);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Init(IntPtr recorder, IntPtr course);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int AppendPlugIn(IntPtr recorder, IntPtr plugin);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int StartRecord(IntPtr recorder);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PauseRecord(IntPtr recorder);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern DradarelRecorderState State(IntPtr recorder);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int RecordingTime(IntPtr recorder);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SetRecordingTime(IntPtr recorder, int time);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Save(IntPtr recorder);

        [DllImport("fc_recorder.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SaveAs(IntPtr recorder, IntPtr course);

        /// <summary>
        /// Creation failures are logged; BasePtr then stays zero.
        /// </summary>
        public DradarelRecorder()
        {
            try
            {
                _event = new DradarelRecorderEvent
                {
                    RecorderStateChangedCallback = RecorderStateChangedCallback,
                    RecordingTimeCallback = RecordTimeChangedCallback
                };
                CreateRecorder(ref BasePtr, _event);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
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
            ReleaseRecorder(ref BasePtr);
            BasePtr = IntPtr.Zero;
        }

        ~DradarelRecorder()
        {
            Dispose(false);
        }

        public event RecorderStateChangedEventHandle RecorderStateChanged;

        protected virtual int OnRecorderStateChanged(DradarelRecorderState state)
        {
            var handle = RecorderStateChanged;
            return handle != null ? handle(state) : 0;
        }

        /// <summary>
        /// From another thread the handler is queued and the engine gets 0 at once.
        /// </summary>
        private int RecorderStateChangedCallback(DradarelRecorderState state)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                return OnRecorderStateChanged(state);
            }
            Application.Current.Dispatcher.BeginInvoke(new RecorderStateChangedEventHandle(OnRecorderStateChanged), state);
            return 0;
        }

        public event RecordTimeChangedEventHandle RecordTimeChanged;

        protected virtual void OnRecordTimeChanged(int time)
        {
            var handle = RecordTimeChanged;
            if (handle != null) handle(time);
        }

        private void RecordTimeChangedCallback(int time)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnRecordTimeChanged(time);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new RecordTimeChangedEventHandle(OnRecordTimeChanged), time);
            }
        }

        /// <summary>
        /// Binds the recorder to the course it records into.
        /// </summary>
        public int Init(DradarelCourse course)
        {
            return Init(BasePtr, course.Ptr());
        }

        public int AppendPlugIn(DradarelPlugin plugin)
        {
            return AppendPlugIn(BasePtr, plugin.Plugin);
        }

        /// <summary>
        /// 0 on success; -50001 when the audio capture device cannot be opened.
        /// </summary>
        public int StartRecord()
        {
            return StartRecord(BasePtr);
        }

        public int PauseRecord()
        {
            return PauseRecord(BasePtr);
        }

        public DradarelRecorderState State()
        {
            return State(BasePtr);
        }

        /// <summary>
        /// Recorded length in milliseconds.
        /// </summary>
        public int RecordingTime()
        {
            return RecordingTime(BasePtr);
        }

        /// <summary>
        /// Sets the recorded length in milliseconds, from which recording continues.
        /// </summary>
        public void SetRecordingTime(int time)
        {
            SetRecordingTime(BasePtr, time);
        }

        /// <summary>
        /// Writes the recording into the course given to Init.
        /// </summary>
        public int Save()
        {
            return Save(BasePtr);
        }

        /// <summary>
        /// Writes the recording into another course, replacing its content.
        /// </summary>
        public int SaveAs(DradarelCourse course)
        {
            return SaveAs(BasePtr, course.Ptr());
        }
    }
}

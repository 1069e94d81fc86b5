/*
 * Wraps a native voice object from fc_voice.dll together with one background-music handle. The
 * constructor creates the native voice into BasePtr, Init initializes it with no capturer, and
 * every later call passes BasePtr back. SetBackgroundMusic frees any previous music handle,
 * registers progress and completion callbacks, and lets native code write the new handle into
 * _music. Those callbacks are moved onto the WPF dispatcher thread, when needed, before the public
 * events are raised. Release frees the voice handle and then the music handle, reached once
 * through Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Bridger.Common;
using static VeldaRel.Bridger.Common.DradarelStringConverter;

namespace VeldaRel.Bridger.Whiteboard
{
    public class DradarelVoice : DradarelRef, IDisposable
    {
        /// <summary>
        /// Set after the first Dispose call, so later calls skip Release.
        /// </summary>
        private bool _disposed;
        #region interface

        /// <summary>
        /// Native code writes the new voice handle through the ref parameter; the constructor
        /// passes BasePtr here.
        /// </summary>
        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CreateVoice(ref IntPtr voice);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReleaseVoice(ref IntPtr voice);

        /// <summary>
        /// The second argument is a capturer handle; the managed Init always passes IntPtr.Zero.
        /// </summary>
        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Init(IntPtr voice, IntPtr capturer);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RecorderPlugin(IntPtr voice);

        /// <summary>
        /// Receives the file name as ANSI and the nickname as UTF-8, as the managed overload passes
        /// them, writes the music handle through music, and takes the callback set in sender.
        /// </summary>
        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SetBackgroundMusic(IntPtr voice, IntPtr fileName, IntPtr nickName, ref IntPtr music, DradaRelBackgroundMusicEvent sender);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void ReleaseBackgroundMusic(ref IntPtr music);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr BackgroundMusicNickName(IntPtr voice);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SetBackgroundMusicVolume(IntPtr voice, int time, int volume);

        [DllImport("fc_voice.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int BackgroundMusicVolume(IntPtr voice, int time);
        #endregion

        /// <summary>
        /// Holding the callback set in a field keeps its delegates reachable from this object, so
        /// the garbage collector does not collect them while native code may still call them.
        /// </summary>
        private DradaRelBackgroundMusicEvent _event;

        public DradarelVoice()
        {
            // Native code writes the new handle into BasePtr, which every other call in this class
            // passes back.
            CreateVoice(ref BasePtr);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already freed the native handles, so the finalizer is no longer
            // needed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                   
                }

                // Release runs whether disposing is true or false because it frees only native
                // handles, which the finalizer must also free.
                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            // Each handle is checked and then zeroed, so a second pass frees nothing.
            if (BasePtr != IntPtr.Zero)
            {
                ReleaseVoice(ref BasePtr);
                BasePtr = IntPtr.Zero;
            }

            // The music handle is owned separately and freed after the voice handle.
            if (_music != IntPtr.Zero)
            {
                ReleaseBackgroundMusic(ref _music);
                _music = IntPtr.Zero;
            }
        }

        ~DradarelVoice()
        {
            Dispose(false);
        }

        public int Init()
        {
            // No capturer is supplied; the native status code is returned unchanged.
            var ret = Init(BasePtr, IntPtr.Zero);
            return ret;
        }

        public DradarelPlugin RecorderPlugin()
        {
            var ptr = RecorderPlugin(BasePtr);
            // A zero pointer from native code becomes null, so callers must check before use.
            return ptr == IntPtr.Zero ? null : new DradarelPlugin(ptr);
        }

        /// <summary>
        /// Handle of the current background music, written by native code through ref in
        /// SetBackgroundMusic and RemoveMusic; IntPtr.Zero means none is held.
        /// </summary>
        private IntPtr _music = IntPtr.Zero;


        public void SetBackgroundMusic(string fileName, string nickName)
        {
            // Freeing the previous handle first means at most one music handle is held; without it
            // the native call would overwrite the old handle and it would never be released.
            if (_music != IntPtr.Zero)
            {
                ReleaseBackgroundMusic(ref _music);
                _music = IntPtr.Zero;
            }

            // A fresh callback set, pointing at this instance's private callbacks, replaces the
            // previous one in _event.
            _event = new DradaRelBackgroundMusicEvent
            {
                SetBackgroundMusicProgressCallback = SetBackgroundMusicProgressCallback,
                SetBackgroundMusicCompletedCallback = SetBackgroundMusicCompletedCallback
            };
            // The nickname goes to native code as UTF-8, matching the UTF-8 decoding in
            // BackgroundMusicNickName, while the file name below goes as ANSI.
            var nickPtr = new String2Utf8PtrConverter(nickName);


            SetBackgroundMusic(BasePtr, Marshal.StringToHGlobalAnsi(fileName), nickPtr.Ptr(), ref _music, _event);
        }

        public void RemoveMusic()
        {
            // Passes zero pointers for file name and nickname with the current handle and
            // callbacks; it does not release _music first, so whatever handle native code leaves
            // there is freed by Release or the next SetBackgroundMusic.
            SetBackgroundMusic(BasePtr, IntPtr.Zero, IntPtr.Zero, ref _music, _event);
        }

        public event SetBackgroundMusicProgressEventHandle SetBackgroundMusicProgress;

        protected virtual bool OnSetBackgroundMusicProgress(float progress)
        {
            // With no subscriber the result is false; with several, the multicast delegate returns
            // the last handler's value.
            return SetBackgroundMusicProgress?.Invoke(progress) ?? false;
        }

        private bool SetBackgroundMusicProgressCallback(float progress)
        {
            // When already on the UI thread the handler runs directly; otherwise Dispatcher.Invoke
            // blocks until the UI thread runs it, and its boxed bool result is unboxed here.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                return OnSetBackgroundMusicProgress(progress);
            }
            return (bool) Application.Current.Dispatcher.Invoke(new SetBackgroundMusicProgressEventHandle(OnSetBackgroundMusicProgress), progress);
        }

        /// <summary>
        /// suc is marshalled as one byte to match the native bool.
        /// </summary>
        public delegate void SetBackgroundMusicCompletedEventHandle([MarshalAs(UnmanagedType.I1)]bool suc, string desc);
        public event SetBackgroundMusicCompletedEventHandle SetBackgroundMusicCompleted;

        protected virtual void OnSetBackgroundMusicCompleted(bool suc, string desc)
        {
            SetBackgroundMusicCompleted?.Invoke(suc, desc);
        }

        /// <summary>
        /// desc arrives as an ANSI pointer and is copied into a managed string on the calling
        /// thread before any dispatch, so the UI-thread handler never reads the native pointer.
        /// </summary>
        private void SetBackgroundMusicCompletedCallback([MarshalAs(UnmanagedType.I1)]bool suc, IntPtr desc)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnSetBackgroundMusicCompleted(suc, Marshal.PtrToStringAnsi(desc));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new SetBackgroundMusicCompletedEventHandle(OnSetBackgroundMusicCompleted), suc, Marshal.PtrToStringAnsi(desc));
            }
        }

        public string BackgroundMusicNickName()
        {
            var ptr = BackgroundMusicNickName(BasePtr);
            // Decoded as UTF-8, the same encoding SetBackgroundMusic used for the nickname.
            var nickname = Utf8IntPtrToUnicodeString(ptr);
            return nickname;
        }

        public void SetBackgroundMusicVolume(int time, int volume)
        {
            // Both values pass to native code unchanged, together with the current voice handle.
            SetBackgroundMusicVolume(BasePtr,time, volume);
        }

        public int BackgroundMusicVolume(int time)
        {
            return BackgroundMusicVolume(BasePtr, time);
        }
    }
}

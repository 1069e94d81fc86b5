/*
 * Watches the master volume of the default multimedia output device and raises VolumeChanged with
 * the new level on the UI thread. SetVolume must only be called after Init has succeeded, since
 * both depend on the device that Init obtains.
 */
using CoreAudioApi;
using VeldaRel.Log;
using System;
using System.Windows;

namespace VeldaRel.Common
{
    /// <summary>
    /// WIN10下的音量条会有抖动现象
    /// 封装MMDeviceEnumeratorClass来检测系统音量的变换。
    /// </summary>
    public class CoreAudio
    {
        private MMDevice _device;

        public CoreAudio()
        {
           
        }
 

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            try
            {
                // The device is looked up and the handler attached only once, so calling Init
                // again adds no duplicate subscription.
                if (null == _device)
                {
                    var deviceEnumerator = new MMDeviceEnumerator();
                    _device = deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
                    _device.AudioEndpointVolume.OnVolumeNotification += AudioEndpointVolume_OnVolumeNotification;
                }

                // Every Init raises the event with the current level, so listeners get a starting
                // value without waiting for a change.
                OnVolumeChanged(_device.AudioEndpointVolume.MasterVolumeLevelScalar);
                return true;

            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return false;
            }
            

        }
        /// <summary>
        /// 系统音量改变。
        /// </summary>
        /// <param name="data"></param>
        private void AudioEndpointVolume_OnVolumeNotification(AudioVolumeNotificationData data)
        {
            //主线程才会更新音量条。
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnVolumeChanged(data.MasterVolume);
            }
            else
            {
                // When the handler runs on another thread, Invoke re-runs it on the dispatcher and
                // blocks until the listeners have finished.
                Application.Current.Dispatcher.Invoke(new AudioEndpointVolumeNotificationDelegate(AudioEndpointVolume_OnVolumeNotification), data);
            }
        }

        /// <summary>
        /// 系统音量改变后的回调函数
        /// </summary>
        public event VolumeChangedEventHandle VolumeChanged;

        protected virtual void OnVolumeChanged(float volume)
        {
            var handler = VolumeChanged;
            if (null != handler) handler(volume);
        }

        /// <summary>
        /// 设置系统音量。
        /// </summary>
        /// <param name="volume"></param>
        public void SetVolume(float volume)
        {
            // The scalar level runs from 0.0 (silent) to 1.0 (full).
            _device.AudioEndpointVolume.MasterVolumeLevelScalar = volume;
        }

    }
}

/*
 * Tracks the master volume of the default playback device through NAudio and raises VolumeChanged
 * with its scalar level on the WPF UI thread. Init binds the device on its first success and
 * reports the current level on every call; SetVolume does nothing until that has happened.
 */
using System;
using NAudio.CoreAudioApi;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using VeldaRel.Log;

namespace VeldaRel.Common.Other
{
    public delegate void VolumeChangedEventHandle(float volume);

    public class CoreAudio
    {
        private MMDevice _device;


        public bool Init()
        {
            try
            {
                if (_device == null)
                {
                    var deviceEnumerator = new MMDeviceEnumerator();
                    _device = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    // Subscribed inside the null check, so repeated Init calls add no further
                    // handlers.
                    _device.AudioEndpointVolume.OnVolumeNotification += AudioEndpointVolume_OnVolumeNotification;
                }
                OnVolumeChanged(_device.AudioEndpointVolume.MasterVolumeLevelScalar);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return false;
            }
        }

        private void AudioEndpointVolume_OnVolumeNotification(AudioVolumeNotificationData data)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnVolumeChanged(data.MasterVolume);
            }
            else
            {
                // Notifications may come from another thread; the synchronous Invoke re-enters
                // this handler on the dispatcher thread, where CheckAccess passes and the event is
                // raised.
                Application.Current.Dispatcher.Invoke(new AudioEndpointVolumeNotificationDelegate(AudioEndpointVolume_OnVolumeNotification), data);
            }

        }

        public event VolumeChangedEventHandle VolumeChanged;

        protected virtual void OnVolumeChanged(float volume)
        {
            VolumeChangedEventHandle handler = VolumeChanged;
            if (handler != null) handler(volume);
        }


        public void SetVolume(float volume)
        {
            if (_device == null)
            {
                return;
            }

            _device.AudioEndpointVolume.MasterVolumeLevelScalar = volume;
        }
    }
}

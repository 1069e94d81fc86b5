/*
 * Shared callbacks for a download result, download progress, timer ticks that return a bool, and
 * volume changes.
 */
namespace VeldaRel.Common
{
    public delegate void DownloadCompletedEventHandler(bool successed, string errorDescription);

    public delegate void DownloadProgressEventHandler(double percentage);

    public delegate bool TimerTickEventHandle();

    public delegate void VolumeChangedEventHandle(float volume);
}

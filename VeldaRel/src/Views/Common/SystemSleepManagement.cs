using System.Runtime.InteropServices;

namespace VeldaRel.Views.Common
{
    /// <summary>
    /// 播放时阻止系统休眠和关闭屏幕，停止播放后恢复。
    /// </summary>
    public static class SystemSleepManagement
    {
        private const uint EsContinuous = 0x80000000;
        private const uint EsSystemRequired = 0x00000001;
        private const uint EsDisplayRequired = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        public static void PreventSleep(bool prevent)
        {
            // With ES_CONTINUOUS the state lasts until the next call on this thread; passing it
            // alone clears the system and display requirements.
            SetThreadExecutionState(prevent ? EsContinuous | EsSystemRequired | EsDisplayRequired : EsContinuous);
        }
    }
}

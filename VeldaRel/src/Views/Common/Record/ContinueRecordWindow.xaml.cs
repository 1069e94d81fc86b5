/*
 * Asks the user how to resume a recording, showing the recorded duration and the current position,
 * and reports the chosen action to subscribers of Notify. SetTime must be called to fill the
 * description text. Each button hides the window rather than closing it, so the same instance can
 * be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// ContinueRecordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ContinueRecordWindow : Window
    {
        #region 字段

        private int _currentTime;
        private int _duration;

        #endregion

        public ContinueRecordWindow()
        {
            InitializeComponent();
        }

        public void SetTime(int currentTime, int duration)
        {
            _currentTime = currentTime;
            _duration = duration;
            try
            {
                // Seconds are not zero-padded: duration 125 gives durationMinutes "2" and
                // durationSeconds 5, shown as "2分5秒".
                var durationMinutes = Convert.ToString(_duration / 60);
                var durationSeconds = _duration%60;

                var currentMinutes = Convert.ToString(_currentTime / 60);
                var currentSeconds = _currentTime % 60;

                DescTextBlock.Text = "  已录制时长为：" + durationMinutes + "分" + durationSeconds + "秒" +
                                     ",当前时长为：" + currentMinutes + "分" + currentSeconds + "秒" + "，从当前录制将丢失该位置后原微课内容及关键点试题";

            }
            catch (Exception ex)
            {
                DescTextBlock.Text = "参数转换错误";
                Log.LogHelper.WriteException(ex);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Hide();
            // Cancel hides before notifying, while Continue and Cover notify first and then hide,
            // so their handlers run while the window is still visible.
            OnNotify(ContinueRecordFlag.Cancel);
        }

        public event NotifyEventHandle Notify;
        protected virtual void OnNotify(ContinueRecordFlag flag)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler unsubscribes in between.
            var handle = Notify;
            if (handle != null) handle(flag);
        }

        private void OnContinueRecord(object sender, RoutedEventArgs e)
        {
            OnNotify(ContinueRecordFlag.Continue);
            Hide();
        }

        private void OnCoverRecord(object sender, RoutedEventArgs e)
        {
            OnNotify(ContinueRecordFlag.Cover);
            Hide();
        }
    }
}

/*
 * Displays a single notice preview: SetNoticeInfo shows the text and date, or a placeholder with a
 * blank date when the text is empty or whitespace. The routed click handler raises WatchMoreNotice
 * for the owner to handle.
 */
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Common.Notice
{
    /// <summary>
    /// 查看通知.
    /// </summary>
    public partial class WatchNoticeControl
    {
        public WatchNoticeControl()
        {
            InitializeComponent();
        }

        #region 订阅事件

        private void OnWatchMoreInfo(object sender, RoutedEventArgs e)
        {
            OnWatchMoreNotice();
        }

        public event WatchMoreNoticeEventHandle WatchMoreNotice;

        protected virtual void OnWatchMoreNotice()
        {
            if (WatchMoreNotice != null)
            {
                WatchMoreNotice();
            }
        }

        #endregion

        public void SetNoticeInfo(string notice, string noticeDate)
        {
            // A date passed with a blank notice is dropped, so the placeholder never shows a date.
            if (string.IsNullOrWhiteSpace(notice))
            {
                NoticeTextBlock.Text = "暂无通知";

                NoticeDateTextBlock.Text = string.Empty;
            }
            else
            {
                NoticeTextBlock.Text = notice;

                NoticeDateTextBlock.Text = noticeDate;
            }
        }
    }

    /// <summary>
    /// Parameterless, so WatchMoreNotice carries no data about which notice is shown.
    /// </summary>
    public delegate void WatchMoreNoticeEventHandle();

}

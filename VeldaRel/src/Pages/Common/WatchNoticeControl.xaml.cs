/*
 * Shows the latest notice with its date and raises WatchMoreNotice when the user asks for more
 * notices.
 */
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// WatchNoticeControl.xaml 的交互逻辑
    /// </summary>
    public partial class WatchNoticeControl : UserControl
    {
        public WatchNoticeControl()
        {
            InitializeComponent();
        }

        private void OnWatchMoreInfo(object sender, RoutedEventArgs e)
        {
            OnWatchMoreNotice();
        }

        public event WatchMoreNoticeEventHandle WatchMoreNotice;

        protected virtual void OnWatchMoreNotice()
        {
            var handler = WatchMoreNotice;
            if (handler != null) handler();
        }


        public void SetNoticeInfo(string notice, string noticeDate)
        {
            // A null or whitespace notice shows a fixed "no notice" text and blanks the date, and
            // the supplied date is ignored in that case.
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
}

/*
 * Tells the user that their class expired on the given date and offers a recharge link or a way
 * back. For school payment the recharge button is hidden and the text asks the user to notify an
 * administrator. For any other payment type the text asks for prompt renewal. Show returns true
 * only when the recharge button was pressed, even if the link failed to open. It returns false on
 * go-back, on any other way of closing the window, or on an exception, which is also shown as a
 * toast and logged.
 */
using System;
using System.Windows;
using VeldaRel.Business;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// 到期提醒窗口
    /// </summary>
    public partial class ExpirationReminderWindow : Window
    {
        private bool _suc;

        public ExpirationReminderWindow()
        {
            InitializeComponent();
        }

        public static bool Show(string date, PaymentType type)
        {
            try
            {
                var window = new ExpirationReminderWindow { Owner = Application.Current.MainWindow };
                var hin = string.Format("您所在的班级已于{0}过期，", date);
                // Hiding the button leaves go-back as the only button a school user can press, so
                // Show returns false for them.
                if (type == PaymentType.School)
                {
                    window.RechargeButton.Visibility = Visibility.Collapsed;
                    hin += "请通知管理员续费！";
                }
                else
                {
                    hin += "请即时续费！";
                }
                window._suc = false;
                window.HinTextBlock.Text = hin;
                window.ShowDialog();
                return window._suc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return false;
            }
        }

        #region Command

        /// <summary>
        /// Opens the top-up URL in a browser and shows a toast if that fails. The result is still
        /// set to true, so the caller learns that recharge was chosen, not that the page opened.
        /// </summary>
        private void OnRecharge(object sender, RoutedEventArgs e)
        {
            var link = PublicBusiness.RootUrlListModel.TopUpLoginUrl;
            if (!Browser.OpenLink(link))
            {
                Toaster.Toast("打开链接失败:" + link);
            }
            _suc = true;
            Close();
        }
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _suc = false;
            Close();
        }

        #endregion
    }
}

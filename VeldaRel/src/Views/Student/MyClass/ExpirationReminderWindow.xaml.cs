/*
 * Shows a modal notice that the user's class expired on the given date and reports whether the
 * user chose to renew. Show sets the message and the button set by payment type, then blocks on
 * ShowDialog. After that it returns the flag that the two button handlers set. Any exception is
 * toasted, logged and treated as no renewal.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using static VeldaRel.ViewModel.Account.PublicBusiness;

namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    ///     ExpirationReminderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExpirationReminderWindow
    {
        /// <summary>
        /// 是否选择了续费
        /// </summary>
        private bool _suc;

        public ExpirationReminderWindow()
        {
            InitializeComponent();
        }

        public static bool Show(string date, PaymentType type)
        {
            try
            {
                var window = new ExpirationReminderWindow {Owner = Application.Current.MainWindow};
                var hin = string.Format("您所在的班级已于{0}过期，", date);
                // For school payment the recharge button is collapsed, so only the go-back path
                // remains.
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
                // Closing the window another way leaves _suc false.
                return window._suc;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return false;
            }
        }

        private void OnRecharge(object sender, RoutedEventArgs e)
        {
            if (!Browser.OpenLink(RootUrlListModel.TopUpLoginUrl))
            {
                Toaster.Toast("打开链接失败:" + RootUrlListModel.TopUpLoginUrl);
            }
            // Renewal counts as chosen even when the link failed to open.
            _suc = true;
            Close();
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _suc = false;
            Close();
        }
    }
}

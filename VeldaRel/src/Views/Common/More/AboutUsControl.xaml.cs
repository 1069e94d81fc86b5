/*
 * User control with buttons that open the official website, the user agreement and the privacy
 * policy in a browser, reporting a failed open by message box or toast, plus a completion button
 * that raises Complete so the host can react.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

// ReSharper disable once CheckNamespace

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    ///     AboutUsControl.xaml 的交互逻辑
    /// </summary>
    public partial class AboutUsControl : UserControl
    {
        public AboutUsControl()
        {
            InitializeComponent();
        }

        private void OnCompleteAboutUs(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }

        /// <summary>
        /// Raised with no arguments through OnComplete; the invocation is null-checked, so having
        /// no subscriber is fine.
        /// </summary>
        public event System.Action Complete;

        private void OnGoOfficialWebsite(object sender, RoutedEventArgs e)
        {
            if (!Browser.OpenLink(SiteConst.OfficialWebsite))
            {
                MessageBox.Show(Application.Current.MainWindow, "打开网址失败:" + SiteConst.OfficialWebsite);
            }
        }

        private void OnLookUserAgreement(object sender, RoutedEventArgs e)
        {
            if (!Browser.OpenLink(SiteConst.UserProtocol))
            {
                Toaster.Toast(this, "打开用户协议失败");
            }
        }

        private void OnLookPrivacyPolicy(object sender, RoutedEventArgs e)
        {
            if (!Browser.OpenLink(SiteConst.PrivacyPolicy))
            {
                Toaster.Toast(this, "打开隐私政策失败");
            }
        }

        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }
    }
}

/*
 * Backs a WPF login control: checking or unchecking the protocol box writes true or false into the
 * shared UserConfigInfos instance and saves it straight away, while two link handlers open the
 * user agreement or privacy policy and show a toast when opening fails.
 */
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// ProtocolPolicyControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProtocolPolicyControl : UserControl
    {
        public ProtocolPolicyControl()
        {
            InitializeComponent();
        }

        private void OnCheckedProtocol(object sender, RoutedEventArgs e)
        {
            // Each toggle sets the flag and then saves, so the stored choice tracks the latest
            // state.
            UserConfigInfos.Instance().IsAgreeProtocol = true;
            UserConfigInfos.Instance().SaveIsAgreeProtocol();
        }

        private void OnUncheckedProtocol(object sender, RoutedEventArgs e)
        {
            UserConfigInfos.Instance().IsAgreeProtocol = false;
            UserConfigInfos.Instance().SaveIsAgreeProtocol();
        }
        private void OnLookUserAgreement(object sender, RoutedEventArgs e)
        {
            // OpenLink returns false on failure; only then is a toast shown on this control.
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
    }
}

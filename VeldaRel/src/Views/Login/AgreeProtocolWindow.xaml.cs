/*
 * Modal dialog that stores whether the user accepts or refuses the user agreement and privacy
 * policy in UserConfigInfos. Callers open it through the static Show, which blocks until the
 * dialog closes. Each answer button writes and saves the protocol flags, then closes the dialog,
 * while two links open the policy pages in a browser.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Login
{
    public partial class AgreeProtocolWindow
    {
        public AgreeProtocolWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示协议同意窗体对话框
        /// </summary>
        /// <param name="owner">调用窗体</param>
        /// <returns>是否显示成功</returns>
        public static bool Show(Window owner)
        {
            try
            {
                var window = new AgreeProtocolWindow() {Owner = owner};
                // ShowDialog blocks until one of the handlers below calls Close.
                window.ShowDialog();
                return true;
            }
            catch (Exception e)
            {
                // Errors while creating or showing the dialog are toasted and logged rather than
                // passed to the caller.
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return true;
            }
        }

        /// <summary>
        /// 同意协议
        /// </summary>
        private void OnAgree(object sender, RoutedEventArgs e)
        {
            // Each flag is saved by its own call right after being set. Refusal below does the
            // same and differs only in storing false for IsAgreeProtocol.
            UserConfigInfos.Instance().IsNotifyProtocol = false;
            UserConfigInfos.Instance().SaveIsNotifyProtocol();
            UserConfigInfos.Instance().IsAgreeProtocol = true;
            UserConfigInfos.Instance().SaveIsAgreeProtocol();
            Close();
        }
        
        /// <summary>
        /// 拒绝协议
        /// </summary>
        private void OnRefuse(object sender, RoutedEventArgs e)
        {
            UserConfigInfos.Instance().IsNotifyProtocol = false;
            UserConfigInfos.Instance().SaveIsNotifyProtocol();
            UserConfigInfos.Instance().IsAgreeProtocol = false;
            UserConfigInfos.Instance().SaveIsAgreeProtocol();
            Close();
        }
        
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this event ensures.
            DragMove();
        }

        /// <summary>
        /// 查看用户协议
        /// </summary>
        private void OnLookUserAgreement(object sender, MouseButtonEventArgs e)
        {
            if (!Browser.OpenLink(SiteConst.UserProtocol))
            {
                Toaster.Toast(this, "打开用户协议失败");
            }
        }

        /// <summary>
        /// 查看隐私政策
        /// </summary>
        private void OnLookPrivacyPolicy(object sender, MouseButtonEventArgs e)
        {
            if (!Browser.OpenLink(SiteConst.PrivacyPolicy))
            {
                Toaster.Toast(this, "打开隐私政策失败");
            }
        }
    }
}

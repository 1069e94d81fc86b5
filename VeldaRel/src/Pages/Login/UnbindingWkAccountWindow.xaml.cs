/*
 * Runs a modal confirmation dialog that unbinds the current Wk account
 * (UserConfigInfos.Instance().Id) from the agency code and agency account in the view model passed
 * to Show. OK starts CommandOfThirdUnBinding with the window disabled. Its callback enables the
 * window again, then either toasts the error and stays open, or sets _suc and closes. Show returns
 * _suc after ShowDialog returns: true only after a successful unbind, and false on cancel, on any
 * other close or on an exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;

namespace VeldaRel.Pages.Login
{
    /// <summary>
    /// 解除绑定walkingTec账号窗口
    /// </summary>
    public partial class UnbindingWkAccountWindow
    {
        /// <summary>
        /// bool值，解绑定是否成功
        /// </summary>
        private bool _suc;

        /// <summary>
        /// 初始化
        /// </summary>
        public UnbindingWkAccountWindow()
        {
            InitializeComponent();
        }

        #region UI元件事件相关

        #region 窗体按钮相关

        /// <summary>
        /// 取消按钮，事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // An explicit false, so the caller of Show knows nothing was unbound.
            _suc = false;
            Close();
        }

        /// <summary>
        /// 确定按钮，事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            PostNewCommandOfThirdUnBinding();
        }

        #endregion 窗体按钮相关

        #endregion UI元件事件相关

        #region 静态实例相关

        /// <summary>
        /// 界面信息数据
        /// </summary>
        private Business.ViewModel.AgencyAccountBindingInfoItemViewModel _info;

        /// <summary>
        /// 打开窗体，以对话框方式显示
        /// </summary>
        /// <param name="info">界面信息数据实体</param>
        /// <returns>解绑定是否成功</returns>
        public static bool Show(Business.ViewModel.AgencyAccountBindingInfoItemViewModel info)
        {
            try
            {
                // _info is set only here, and the unbind request reads its agency code and
                // account.
                var win = new UnbindingWkAccountWindow
                {
                    Owner = Application.Current.MainWindow,
                    _info = info
                };
                win.ShowDialog();
                // _suc is still false unless the success callback ran before the window closed.
                return win._suc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
            }

            // Reached only after an exception, which is reported as a failed unbind.
            return false;
        }

        #endregion 静态实例相关

        /// <summary>
        /// 窗体左键拖拽移动窗口
        /// </summary>
        /// <param name="sender">事件提交者</param>
        /// <param name="e">事件参数</param>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Post解绑定请求
        /// </summary>
        private void PostNewCommandOfThirdUnBinding()
        {
            // 加载中UI处理
            LoadingWaiting.Visibility = Visibility.Visible;
            // Disabling the window blocks repeated OK clicks while the request is pending.
            IsEnabled = false;

            // 请求解绑定
            var cmd = new Business.Cmd.CommandOfThirdUnBinding
            {
                UriParam = new Business.Params.ThirdUnBindingParams
                {
                    Thirdcode = _info.AgencyCode,
                    ThirdAccount = _info.AgencyAccount,
                    WkAccountId = UserConfigInfos.Instance().Id
                }
            };

            // 设置消息返回回调
            cmd.NotifyResult += ThirdUnBinding_NotifyResult;

            // 启动命令
            Business.Cmd.BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 解绑定请求返回处理
        /// </summary>
        /// <param name="cmd">请求命令</param>
        private void ThirdUnBinding_NotifyResult(Business.Cmd.Command cmd)
        {
            // 加载中UI处理
            LoadingWaiting.Visibility = Visibility.Hidden;
            // The window is enabled again before the result is checked, so the UI recovers on both
            // failure and success.
            IsEnabled = true;

            // 处理请求失败
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // The failure toast is anchored to this window, which stays open so the user can
                // retry or cancel.
                Toaster.Toast(this, cmd.GetErrorMessage());
                return;
            }

            // 处理请求成功
            if (!UserConfigInfos.Instance().IsAgencyLogin)
            {
                // A success message appears only when the login is not an agency login; it is not
                // anchored, because this window is about to close.
                Toaster.Toast("解除绑定成功。");
            }

            // Setting _suc before Close lets Show return true once ShowDialog returns.
            _suc = true;
            Close();
        }
    }
}

/*
 * Modal dialog for the signed-in account's profile: nickname editing, email verification and
 * access to the password dialog. Show first fills the nickname and email rows from its arguments.
 * When the phone or the email is blank, Show also disables the content and fetches both values
 * from the server, and LoadingWaiting offers a retry if that fails. For an agency login that has
 * not set its own password, each password, phone or email action first requires
 * SetWkAccountPasswordWindow to succeed; after that the title and button text switch to the
 * modify-profile wording. Nickname edits switch between a button that shows the name and an edit
 * panel, and are saved through a command.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Component.Control;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Account;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// ModifyUserInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyUserInfoWindow
    {
        public ModifyUserInfoWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// An agency login without its own password is sent to SetWkAccountPasswordWindow, and the
        /// labels change only if it reports success. Every other login opens ModifyPasswordWindow.
        /// </summary>
        private void OnModifyPassword(object sender, RoutedEventArgs e)
        {
            if (UserConfigInfos.Instance().IsAgencyLogin && !UserConfigInfos.Instance().IsSetPasswordByAgency)
            {
                if(SetWkAccountPasswordWindow.Show())
                {
                    TitleTextBlock.Text = "修改资料";
                    ModifyPasswordButton.Content = "修改资料";
                }
            }
            else
                ModifyPasswordWindow.Show();
        }

        /// <summary>
        /// If the set-password step is cancelled, binding is not attempted. A blank or whitespace
        /// result from the bind dialog is treated as cancel and leaves the stored phone unchanged.
        /// </summary>
        private void OnAuthenPhone(object sender, RoutedEventArgs e)
        {
            if (UserConfigInfos.Instance().IsAgencyLogin && !UserConfigInfos.Instance().IsSetPasswordByAgency)
            {
                if(!SetWkAccountPasswordWindow.Show())
                    return;
                TitleTextBlock.Text = "修改资料";
                ModifyPasswordButton.Content = "修改资料";
            }
            string str = AccountBindPhoneWindow.Show();
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }
            UserConfigInfos.Instance().AuthenPhone = str;
            // ChangeLayout redraws only the email row, so the new phone is stored but the layout
            // does not change.
            ChangeLayout(UserConfigInfos.Instance().AuthenPhone, UserConfigInfos.Instance().AuthenEmail);
        }

        private void OnAuthenEmail(object sender, RoutedEventArgs e)
        {
            if (UserConfigInfos.Instance().IsAgencyLogin && !UserConfigInfos.Instance().IsSetPasswordByAgency)
            {
                if(!SetWkAccountPasswordWindow.Show())
                    return;
                TitleTextBlock.Text = "修改资料";
                ModifyPasswordButton.Content = "修改资料";
            }
            // The email row is not redrawn after this dialog returns.
            AccountBindEmailWindow.Show(this, UserConfigInfos.Instance().AuthenAccount, true);
        }

        /// <summary>
        /// Example: phone set and email "" means the rows are drawn from the arguments first, then
        /// the grid is disabled and a fetch starts. When both values are present, no fetch happens.
        /// For agency logins the title becomes 修改资料 or 账号验证 and the button 修改密码 or 设置密码, depending
        /// on IsSetPasswordByAgency. All of this runs before ShowDialog, which blocks.
        /// </summary>
        public static void Show(Window owner, string nickName, string authenPhone, string authenEmail)
        {
            try
            {
                var view = new ModifyUserInfoWindow
                               {
                                   Owner = owner
                               };
                view.ChangeNickNameEdit(false, nickName);
                view.ChangeLayout(authenPhone, authenEmail);
                if (string.IsNullOrWhiteSpace(authenPhone) 
                    || string.IsNullOrWhiteSpace(authenEmail))
                {
                    view.ShowLoadStateLayout(LoadState.Loading);
                    view.PostIsActivePhoneOrEmailCommand();
                }
                if (UserConfigInfos.Instance().IsAgencyLogin)
                {
                    view.TitleTextBlock.Text = UserConfigInfos.Instance().IsSetPasswordByAgency ? "修改资料" : "账号验证";
                    view.ModifyPasswordButton.Content = UserConfigInfos.Instance().IsSetPasswordByAgency ? "修改密码" : "设置密码";
                }
                view.ShowDialog();
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
        }

        #region 账号认证
        /// <summary>
        /// A whitespace-only email counts as unverified. The phone argument does not affect the
        /// layout.
        /// </summary>
        private void ChangeLayout(string authenPhone, string authenEmail)
        {
            if (string.IsNullOrWhiteSpace(authenEmail))
            {
                AuthenEmailButton.Content = "立即验证";
                AuthenEmailTextBlock.Text = "未验证";
            }
            else
            {
                AuthenEmailButton.Content = "修改";
                AuthenEmailTextBlock.Text = authenEmail;
            }
        }
        #region 账号认证命令
        /// <summary>
        /// Uses the account from the shared UserConfigInfos instance, not an argument.
        /// </summary>
        private void PostIsActivePhoneOrEmailCommand()
        {
            #region 服务内容类型：IsActivePhoneOrEmail
            var cmd = new CommandOfGetActivePhoneOrEmail
            {
                UriParam = UserConfigInfos.Instance().AuthenAccount
            };
            #endregion

            cmd.NotifyResult += IsActivePhoneOrEmail_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On failure the Repeat state lets LoadingWaiting offer a retry, which runs
        /// LoadingWaiting_OnTryLoad. On success only the email is written back to the user config.
        /// </summary>
        private void IsActivePhoneOrEmail_NotifyResult(Business.Cmd.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(this, cmd.GetErrorMessage());
                ShowLoadStateLayout(LoadState.Repeat);
                return;
            }
            ShowLoadStateLayout(LoadState.Complete);
            var model = (AuthenPhoneEmailModel) cmd.Model;
            ChangeLayout(model.Phone, model.Email);
            UserConfigInfos.Instance().AuthenEmail = model.Email;
        }
        #endregion
        #endregion

        #region ShowLoadState
        /// <summary>
        /// The content is enabled only in Complete; Loading and Repeat both leave it disabled.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            ContentGrid.IsEnabled = (state == LoadState.Complete);
            LoadingWaiting.State = state;
        }

        private void LoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostIsActivePhoneOrEmailCommand();
        }
        #endregion

        #region 昵称修改
        /// <summary>
        /// In editing mode the text box is filled from the button's current text and nickName is
        /// ignored. Outside editing mode a blank nickName shows an empty button.
        /// </summary>
        private void ChangeNickNameEdit(bool editing, string nickName = "")
        {
            if (editing)
            {
                NickNameButton.Visibility = Visibility.Collapsed;
                NickNameStackPanel.Visibility = Visibility.Visible;
                NickNameTextBox.Text = NickNameButton.Content.ToString();
                FocusHelper.FocusLast(NickNameTextBox, Dispatcher);
            }
            else
            {
                NickNameButton.Content = string.IsNullOrWhiteSpace(nickName) ? string.Empty : nickName;
                NickNameButton.Visibility = Visibility.Visible;
                NickNameStackPanel.Visibility = Visibility.Collapsed;
            }
        }
        private void OnEditNickName(object sender, RoutedEventArgs e)
        {
            ChangeNickNameEdit(true);
        }

        /// <summary>
        /// Restores the name from the button, discarding whatever was typed.
        /// </summary>
        private void OnCancelModifyNickName(object sender, RoutedEventArgs e)
        {
            ChangeNickNameEdit(false, NickNameButton.Content.ToString());
        }

        /// <summary>
        /// The nickname is trimmed before the empty check and before it is sent.
        /// </summary>
        private void OnModifyNickName(object sender, RoutedEventArgs e)
        {
            string nickName = NickNameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(nickName))
            {
                Toaster.Toast(this, "昵称不能为空");
                return;
            }
            PostNewModifyNickNameCommand(UserConfigInfos.Instance().AuthenAccount, nickName);
        }

        #region 昵称修改命令
        /// <summary>
        /// The Loading state disables the content grid for the duration of the request.
        /// </summary>
        private void PostNewModifyNickNameCommand(string account, string nickName)
        {
            ShowLoadStateLayout(LoadState.Loading);
            var cmd = new CommandOfModifyNickName
            {
                UriParam = new ModifyNcikNameParam
                {
                    Account = account,
                    NickName = nickName
                }
            };
            cmd.NotifyResult += ModifyNickName_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Re-enables the content first. A disconnection closes the dialog, and other failures
        /// toast and stay in edit mode. On success the name comes from the command's own parameter
        /// rather than the text box, so the stored and shown name is exactly the one that was sent.
        /// </summary>
        private void ModifyNickName_NotifyResult(Business.Cmd.Command cmd)
        {
            ShowLoadStateLayout(LoadState.Complete);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                Toaster.Toast(this, cmd.GetErrorMessage());
                return;
            }
            var param = (ModifyNcikNameParam) cmd.UriParam;
            UserConfigInfos.Instance().NickName = param.NickName;
            ChangeNickNameEdit(false, param.NickName);
        }
        #endregion
        #endregion
    }
}

/*
 * Shows a modal dialog where the signed-in user views and edits their nickname and the phone and
 * email bound to their account. The static Show builds the window and fills in the nickname and
 * the two verification rows. When either phone or email is blank, it also sends a lookup command,
 * and the command's handler redraws the rows and writes both values to App.UserConfigInfos(). The
 * phone, email and password actions first send agency-login users who have no password yet through
 * SetWkAccountPasswordWindow. A nickname edit swaps the button for a text box, and saving posts a
 * rename command whose handler updates the shared config and returns to display mode.
 */
using System;
using System.Linq;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Waiting;

namespace VeldaRel.Pages.Common
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;

    using Business;
    using Business.Params;
    using Log;

    /// <summary>
    /// ModifyUserInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyUserInfoWindow : Window
    {
        public ModifyUserInfoWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts a window drag from the element this handler is attached to; DragMove needs the
        /// left mouse button held down, which is the event that raises this handler.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Agency-login users without a password get the set-password dialog instead of the
        /// change-password dialog. A true result means a password was set, so the title and button
        /// text are updated in place and no second dialog opens.
        /// </summary>
        private void OnModifyPassword(object sender, RoutedEventArgs e)
        {
			// 未设置密码，弹出设置密码界面
			if (App.UserConfigInfos().IsAgencyLogin && !App.UserConfigInfos().IsSetPasswordByAgency)
			{
				var result = SetWkAccountPasswordWindow.Show();
				// 切换修改密码窗口
				if (result)
				{
					TitleTextBlock.Text = "修改资料";
					ModifyPasswordButton.Content = "修改资料";
				}
				// 关闭
				else
				{
				}
			}
			// 弹出修改密码窗口
			else
			{
				ModifyPasswordWindow.Show();
			}
        }

        /// <summary>
        /// Uses the same password gate as OnModifyPassword, but cancelling the set-password dialog
        /// aborts the phone binding. The bind dialog returns the new phone; a blank result leaves
        /// config and layout unchanged, otherwise the number is stored in App.UserConfigInfos() and
        /// both rows are redrawn with the stored email.
        /// </summary>
        private void OnAuthenPhone(object sender, RoutedEventArgs e)
        {
			// 未设置密码，先弹出设置密码界面
			if (App.UserConfigInfos().IsAgencyLogin && !App.UserConfigInfos().IsSetPasswordByAgency)
			{
				var result = SetWkAccountPasswordWindow.Show();
				// 切换修改密码窗口
				if (result)
				{
					TitleTextBlock.Text = "修改资料";
					ModifyPasswordButton.Content = "修改资料";
				}
				if (!result)
				{
					return;
				}
			}
			// Reached when the user is not an agency login, already has a password, or has just
			// set one.
			var phone = AccountBindPhoneWindow.Show();
            if (string.IsNullOrWhiteSpace(phone))
            {
            }
            else
            {
                App.UserConfigInfos().AuthenPhone = phone;
                this.ChangeLayout(App.UserConfigInfos().AuthenPhone, App.UserConfigInfos().AuthenEmail);
            }
        }

        /// <summary>
        /// Uses the same password gate as OnAuthenPhone, then opens the email dialog with this
        /// window as owner and the stored account.
        /// </summary>
        private void OnAuthenEmail(object sender, RoutedEventArgs e)
        {
			// 未设置密码，先弹出设置密码界面
			if (App.UserConfigInfos().IsAgencyLogin && !App.UserConfigInfos().IsSetPasswordByAgency)
			{
				var result = SetWkAccountPasswordWindow.Show();
				// 切换修改密码窗口
				if (result)
				{
					TitleTextBlock.Text = "修改资料";
					ModifyPasswordButton.Content = "修改资料";
				}
				if (!result)
				{
					return;
				}
			}
			AccountBindEmailWindow.Show(this, App.UserConfigInfos().AuthenAccount, true);
        }

        /// <summary>
        /// 设置昵称、教师认证手机、认证邮箱
        /// </summary>
        /// <param name="owner">需设置父窗口，以显示加载等待中</param>
        /// <param name="nickName">昵称修改后的值</param>
        /// <param name="authenPhone">教师认证手机修改后的值</param>
        /// <param name="authenEmail">教师认证邮箱修改后的值</param>
        public static void Show(Window owner, string nickName, string authenPhone, string authenEmail)
        {
            try
            {
                var window = new ModifyUserInfoWindow();
                window.Owner = owner;
                // Starts in display mode, with the given nickname on the button.
                window.ChangeNickNameEdit(false, nickName);
                window.ChangeLayout(authenPhone, authenEmail);
                // A blank phone or email triggers a server lookup by account; its handler later
                // overwrites both rows and the config values.
                if (string.IsNullOrWhiteSpace(authenPhone) ||
                    string.IsNullOrWhiteSpace(authenEmail))
                {
                    window.ShowLoadStateLayout(LoadState.Loading);
                    window.PostIsActivePhoneOrEmailCommand();
                }
				// For agency logins, the title and password-button text depend on whether a
				// password has been set; other logins keep the text from the XAML.
				if(App.UserConfigInfos().IsAgencyLogin) {
					window.TitleTextBlock.Text = App.UserConfigInfos().IsSetPasswordByAgency ? "修改资料" : "账号验证";
					window.ModifyPasswordButton.Content = App.UserConfigInfos().IsSetPasswordByAgency ? "修改密码" : "设置密码";
				}
				window.ShowLoadStateLayout(LoadState.Success);
				window.ShowDialog();
            }
            catch (Exception e)
            {
                // Any exception while building or showing the dialog is toasted and logged instead
                // of reaching the caller.
                Toaster.Toast("出现异常：" + e.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Each row shows its value with a change button when the value is non-blank, and otherwise
        /// the not-verified text with a verify-now button. For example, a phone of " " counts as
        /// blank.
        /// </summary>
        private void ChangeLayout(string authenPhone, string authenEmail)
        {
            if (string.IsNullOrWhiteSpace(authenPhone))
            {
                AuthenPhoneButton.Content = "立即验证";
                AuthenPhoneTextBlock.Text = "未验证";
            }
            else
            {
                AuthenPhoneButton.Content = "修改";
                AuthenPhoneTextBlock.Text = authenPhone;
            }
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

        private void ShowContentGrid(bool visible)
        {

            ContentGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When loading is given, the waiting control switches between its busy and failed look
        /// before its visibility is set; null keeps the current look, which is what the Success
        /// case passes.
        /// </summary>
        private void ShowLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                LoadingWaiting.SetLayoutState(loading.Value);
            }
            LoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Queries by the stored account, and the result arrives through
        /// IsActivePhoneOrEmail_NotifyResult.
        /// </summary>
        private void PostIsActivePhoneOrEmailCommand()
        {
            var cmd = new CommandOfGetActivePhoneOrEmail();
            cmd.UriParam = App.UserConfigInfos().AuthenAccount;
            cmd.NotifyResult += this.IsActivePhoneOrEmail_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On failure the error is toasted and the waiting control stays visible in its failed
        /// state with the content hidden. On success the returned phone and email replace both rows
        /// and are written to config, blank values included.
        /// </summary>
        private void IsActivePhoneOrEmail_NotifyResult(Business.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(this, cmd.GetErrorMessage(), false, 0, 0, PlacementMode.Center, 2000);
                this.ShowLoadStateLayout(LoadState.Failed);
                return;
            }
            this.ShowLoadStateLayout(LoadState.Success);
            var model = (Business.Model.AuthenPhoneEmailModel)cmd.Model;
            this.ChangeLayout(model.Phone, model.Email);
            App.UserConfigInfos().AuthenPhone = model.Phone;
            App.UserConfigInfos().AuthenEmail = model.Email;
        }

        /// <summary>
        /// Loading and Failed hide the content and show the waiting control as busy or failed.
        /// Success shows the content and hides the waiting control. Any other value changes
        /// nothing.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    this.ShowContentGrid(false);
                    this.ShowLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    this.ShowContentGrid(false);
                    this.ShowLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    this.ShowContentGrid(true);
                    this.ShowLoadWaiting(false);
                    break;
            }
        }


        /// <summary>
        /// Edit mode copies the button text into the text box and puts the caret at the end. Focus
        /// and caret are set again in a Background-priority dispatcher call so they apply after the
        /// panel becomes visible and is laid out. Display mode puts nickName on the button, using
        /// an empty string for a blank value.
        /// </summary>
        private void ChangeNickNameEdit(bool editing, string nickName = "")
        {
            if (editing)
            {
                this.NickNameButton.Visibility = Visibility.Collapsed;
                this.NickNameStackPanel.Visibility = Visibility.Visible;
                this.NickNameTextBox.Text = this.NickNameButton.Content.ToString();
                NickNameTextBox.Select(NickNameTextBox.Text.Count(), 0);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(this.NickNameTextBox);
                    this.NickNameTextBox.Select(NickNameTextBox.Text.Length, 0);
                }));
            }
            else
            {
                this.NickNameButton.Content = string.IsNullOrWhiteSpace(nickName) ? string.Empty : nickName;
                this.NickNameButton.Visibility = Visibility.Visible;
                this.NickNameStackPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void OnEditNickName(object sender, RoutedEventArgs e)
        {
            this.ChangeNickNameEdit(true);
        }

        /// <summary>
        /// Cancelling returns to display mode with the nickname already on the button, so the typed
        /// text is discarded.
        /// </summary>
        private void OnCancelModifyNickName(object sender, RoutedEventArgs e)
        {
            this.ChangeNickNameEdit(false, this.NickNameButton.Content.ToString());
        }

        /// <summary>
        /// The text is trimmed first, so input made only of spaces is rejected with a toast and no
        /// command is sent.
        /// </summary>
        private void OnModifyNickName(object sender, RoutedEventArgs e)
        {
            var nickName = this.NickNameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(nickName))
            {
                Toaster.Toast(this, "昵称不能为空", false, 0, 0, PlacementMode.Center, 2000);
            }
            else
            {
                this.PostNewModifyNickNameCommand(App.UserConfigInfos().AuthenAccount, nickName);
            }
        }

        /// <summary>
        /// Shows the waiting control and disables the content so no second edit can start while the
        /// rename is pending; ModifyNickName_NotifyResult undoes both.
        /// </summary>
        private void PostNewModifyNickNameCommand(string account, string nickName)
        {
            this.LoadingWaiting.Visibility = Visibility.Visible;
            this.ContentGrid.IsEnabled = false;
            var cmd = new CommandOfModifyNickName();
            cmd.UriParam = new ModifyNcikNameParam()
            {
                Account = account,
                NickName = nickName
            };
            cmd.NotifyResult += this.ModifyNickName_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failed call closes the window if the command reports a disconnect; otherwise it toasts
        /// the error and the text box stays open. On success the nickname is read back from the
        /// command's own parameter, so the value shown and stored is exactly the trimmed text that
        /// was sent.
        /// </summary>
        private void ModifyNickName_NotifyResult(Business.Command cmd)
        {
            this.LoadingWaiting.Visibility = Visibility.Collapsed;
            this.ContentGrid.IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    this.Close();
                }
                else
                    Toaster.Toast(this, cmd.GetErrorMessage(), false, 0, 0, PlacementMode.Center, 2000);

            }
            else
            {
                var param = (ModifyNcikNameParam)cmd.UriParam;
                App.UserConfigInfos().NickName = param.NickName;
                this.ChangeNickNameEdit(false, param.NickName);
            }
        }
    }
}

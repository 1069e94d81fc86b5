/*
 * A modal dialog collects the old, new and confirmation passwords, checks them locally, and then
 * sends a change-password command without waiting for it. Show opens the dialog owned by the main
 * window. Pressing Return in a password box and the OK button both go through GoModifyPassword.
 * That method posts a CommandOfModifyPassword whose NotifyResult handler decides whether to close
 * the dialog. After a success, a non-agency user is logged out and the view is replaced by the
 * login page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Common;

namespace VeldaRel.Pages.Common
{
	/// <summary>
	/// ModifyPasswordWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ModifyPasswordWindow
	{
		public ModifyPasswordWindow()
		{
			InitializeComponent();
		}

		private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void Password_OnGotFocus(object sender, RoutedEventArgs e)
		{
			App.VirtualKeyboard().TryRun();
		}

		public static void Show()
		{
			try
			{
				var window = new ModifyPasswordWindow { Owner = Application.Current.MainWindow };
				window.ShowDialog();
			}
			catch (Exception ex)
			{
				Toaster.Toast("出现异常：" + ex.Message);
				Log.LogHelper.WriteException(ex);
			}
		}

		private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				GoModifyPassword();
			}
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
			GoModifyPassword();
		}

		/// <summary>
		/// Checks run in a fixed order and stop at the first failure. The old password is compared
		/// untrimmed against the trimmed new one, so old "abc" and new " abc " are rejected as
		/// identical. The length check counts the characters of the trimmed new password.
		/// </summary>
		private void GoModifyPassword()
		{
			var oldPassword = OldPasswordBox.Password;
			if (string.IsNullOrEmpty(oldPassword))
			{
				ToastMessage("密码不能为空");
				return;
			}

			var newPassword = NewPasswordBox.Password;
			var confirmPassword = ConfirmPasswordBox.Password;
			if (oldPassword == newPassword.Trim())
			{
				ToastMessage("新密码跟旧密码一样");
				return;
			}

			if (string.IsNullOrWhiteSpace(newPassword))
			{
				ToastMessage("新密码不能为空或空格");
				return;
			}

			// This comparison uses the raw texts, so "abc " and "abc" count as different even
			// though both trim to the same value.
			if (!string.Equals(newPassword, confirmPassword))
			{
				ToastMessage("新密码与确认密码不一致");
				return;
			}

			if (newPassword.Trim().Count<char>() < SiteConst.MinPasswordLength)
			{
				ToastMessage("新密码位数不能少于" + SiteConst.MinPasswordLength + "位");
				return;
			}

			// Only the trimmed new password is sent; the old password goes out exactly as typed.
			newPassword = newPassword.Trim();
			PostNewModifyPasswordCommand(App.UserConfigInfos().AuthenAccount, oldPassword, newPassword);
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void PostNewModifyPasswordCommand(string account, string oldPassword, string newPassword)
		{
			var cmd = new CommandOfModifyPassword
			{
				UriParam = new Business.Params.ModifyPasswordParam
				{
					Account = account,
					OldPassword = oldPassword,
					NewPassword = newPassword
				}
			};

			// The result arrives later through this handler, so the dialog stays open until the
			// command reports back.
			cmd.NotifyResult += ModifyPassword_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}


		/// <summary>
		/// A failure caused by disconnection closes the dialog without a message. Any other failure
		/// shows the error as a toast and leaves the dialog open for another try.
		/// </summary>
		private void ModifyPassword_NotifyResult(Business.Command cmd)
		{
			if (cmd.LoadResult == LoadResult.Failed)
			{
				if (cmd.Disconnected)
				{
					Close();
				}
				else
				{
					Toaster.Toast(this, cmd.GetErrorMessage());
				}
			}
			else
			{
				Close();
				if (App.UserConfigInfos().IsAgencyLogin)
				{
					Toaster.Toast("修改密码成功。");
				}
				else
				{
					MessageBox.Show(this, SiteConst.ModifyPasswordHintText);
					// The session is ended and per-user course data is cleared before the login
					// page replaces the current view.
					App.UserConfigInfos().Logout(false);
					App.ClearUserCourseManager();
					App.ViewContainer().Replace(new Pages.Login.LoginPage());
				}
			}
		}

		private void ToastMessage(string str)
		{
			Toaster.Toast(this, str);
		}
	}
}

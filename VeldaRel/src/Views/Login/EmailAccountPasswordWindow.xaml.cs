/*
 * Runs a password-recovery dialog for an email account, gated by a picture verification code. Each
 * time the window becomes visible, or the loading indicator asks to retry, it resets the view
 * model and requests an auth code. The reply fills the view model's code lists, draws the right
 * code as an image and stores the token. Code buttons feed VerifyInputBox, and OnGetBack checks
 * the email and the entered code before sending a retrieve-password command. Two layout helpers
 * switch between the code-entry grid, the result grid and the shared LoadingWaiting state.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Log;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// EmailAccountPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EmailAccountPasswordWindow
    {
        /// <summary>
        /// Used as the DataContext, it holds the fetched codes, the token and the success flag for
        /// the current attempt.
        /// </summary>
        private readonly VerifyInfosViewModel _verifyInfos = new VerifyInfosViewModel();

        public EmailAccountPasswordWindow()
        {
            InitializeComponent();
            DataContext = _verifyInfos;
        }

        private void OnGetBack(object sender, RoutedEventArgs e)
        {
            // The trimmed account is used for the check and the request, but the result screen
            // later copies the untrimmed text.
            var account = AccountTextBlock.Text.Trim();
            if (!FunConst.IsValidEmail(account))
            {
                ToastMessage("请输入常用邮箱。");
                return;
            }
            // Only the text entered through VerifyInputBox is checked; the view model's Verify
            // decides whether it matches.
            var code = VerifyInputBox.FirstTextBlock.Text;
            if (_verifyInfos.Verify(code))
            {
                PostNewGetBackPasswordCommand(account);
            }
            else
            {
                ToastMessage("输入的验证码错误.");
            }
        }

        private void OnClickVerifyCode(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Each code button carries its code string in Tag, and a button whose Tag is not a
            // string adds nothing.
            var img = btn.Tag as string;
            if (img != null)
            {
                VerifyInputBox.Input(img);
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }

        private void VerifyInputBox_OnInputComplete(string input)
        {
        }

        private void RetrievePasswordWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fetching runs on every change to visible, not only on the first show, so each
            // reappearance restarts the code flow.
            if ((bool) e.NewValue)
            {
                ShowLoadStateLayout(LoadState.Loading);
                GetVerifyInfos();
            }
        }

        private void GetVerifyInfos()
        {
            // Reset comes before the request so that the reply's codes go into empty lists instead
            // of being added to an earlier set.
            _verifyInfos.Reset();
            PostNewGetAuthCodeCommand();
        }

        private void PostNewGetAuthCodeCommand()
        {
            var command = new CommandOfGetAuthCode();
            command.NotifyResult += GetAuthCode_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void GetAuthCode_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A disconnect closes the dialog. Other failures show the error and set
                // LoadingWaiting to Repeat, so the user can retry through
                // LoadingWaiting_OnTryLoad.
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    ToastMessage(cmd.GetErrorMessage());
                    ShowLoadStateLayout(LoadState.Repeat);
                }
            }
            else
            {
                var model = (AuthCodeModel) cmd.Model;
                foreach (var item in model.FullAuthCode)
                {
                    _verifyInfos.Codes.Add(item);
                }
                foreach (var item in model.RightAuthCode)
                {
                    _verifyInfos.RightCodes.Add(item);
                }
                ShowLoadStateLayout(LoadState.Complete);
                // The view model converts the codes only after the grid is shown. The picture
                // shows the right codes joined together, and the list selection and the entered
                // text are cleared so a new attempt starts blank.
                _verifyInfos.Convert();
                VerificationCodeImage.Source = new ValidCode(4, ValidCode.CodeType.Words, string.Concat(model.RightAuthCode)).CreateCheckCodeImage();
                _verifyInfos.AuthCodeToken = model.AuthCodeToken;
                ListBox.SelectedIndex = -1;
                VerifyInputBox.Reset();
            }
        }

        private void PostNewGetBackPasswordCommand(string account)
        {
            // Input is blocked while the request runs, and GetBackPassword_NotifyResult turns it
            // back on for both outcomes.
            IsHitTestVisible = false;
            ShowGetResultLoadStateLayout(LoadState.Loading);
            // The request sends the server's right codes joined in order, not the user's entry:
            // "a","b","c","d" become "abcd". The typed entry only decides whether the request is
            // sent.
            var authCode = _verifyInfos.RightCodes.Aggregate(string.Empty, (current, code) => current + code);
            var command = new CommandOfGetBackPassword
            {
                UriParam = new RetrievePasswordParam()
                {
                    Account = account,
                    AuthCode = authCode,
                    AuthCodeToken = _verifyInfos.AuthCodeToken
                }
            };
            command.NotifyResult += GetBackPassword_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void GetBackPassword_NotifyResult(Command cmd)
        {
            IsHitTestVisible = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    ToastMessage(cmd.GetErrorMessage());
                    ShowGetResultLoadStateLayout(LoadState.Repeat);
                }
            }
            else
            {
                ShowGetResultLoadStateLayout(LoadState.Complete);
                // On success the result grid shows the address, and UpdateWindow(false) hides OK
                // and relabels the title and the tip button for finishing.
                ShowGetPasswordResultGrid(true);
                EmailText.Text = AccountTextBlock.Text;
                UpdateWindow(false);
                _verifyInfos.RetrieveSuccess = true;
            }
        }

        private void OnFinish(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowGetAuthCodeGrid(bool visible)
        {
            GetAuthCodeGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowGetPasswordResultGrid(bool visible)
        {
            GetPasswordResultGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// True restores the code-entry labels, but within this class it is only called with false.
        /// </summary>
        private void UpdateWindow(bool getAuthCode)
        {
            if (getAuthCode)
            {
                OkButton.Visibility = Visibility.Visible;
                TitleTextBlock.Text = "邮箱找回";
                TipButton.Content = "取消";
            }
            else
            {
                OkButton.Visibility = Visibility.Collapsed;
                TitleTextBlock.Text = "找回密码";
                TipButton.Content = "完成";
            }
        }

        /// <summary>
        /// Used for the auth-code request. It shows the code-entry grid only when the state is
        /// Complete and always hides the result grid, sharing one LoadingWaiting with the other
        /// helper.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            ShowGetAuthCodeGrid(state == LoadState.Complete);
            ShowGetPasswordResultGrid(false);
            LoadingWaiting.State = state;
        }

        /// <summary>
        /// Used for the retrieve request. It hides the code-entry grid and shows the result grid
        /// only when the state is Complete.
        /// </summary>
        private void ShowGetResultLoadStateLayout(LoadState state)
        {
            ShowGetAuthCodeGrid(false);
            ShowGetPasswordResultGrid(state == LoadState.Complete);
            LoadingWaiting.State = state;
        }

        private void LoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(LoadState.Loading);
            GetVerifyInfos();
        }

        /// <summary>
        /// Prefills the account with the given email and blocks until the dialog closes. Exceptions
        /// are toasted and logged, not passed on.
        /// </summary>
        public static void Show(string email)
        {
            try
            {
                var window = new EmailAccountPasswordWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                window.AccountTextBlock.Text = email;
                window.ShowDialog();
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the left button on the element that raises this starts dragging the window.
            DragMove();
        }
    }
}

/*
 * Drives a modal dialog that recovers a password by email in two steps. When the window becomes
 * visible, it requests an auth code puzzle from the server through a business command. The result
 * fills the shared VerifyInfosViewModel, which is also the DataContext, and the user builds an
 * answer in VerifyInputBox by clicking code buttons. OnGetBack checks the email and the answer,
 * then posts the recovery command with the account, the joined RightCodes and the server token.
 * ShowLoadStateLayout switches between the loading panel, the code form (step 0) and the result
 * panel (step 1) as each command starts and reports back.
 */
using System.Windows;
using System.Windows.Input;

using VeldaRel.Log;

using VeldaRel.Common;

using VeldaRel.Business;
using VeldaRel.Business.ViewModel;

namespace VeldaRel.Pages.Login
{
    using System;
    using System.Linq;
    using System.Windows.Controls;

    public partial class EmailAccountPasswordWindow
    {
        /// <summary>
        /// Holds the puzzle codes, the right combination and the token between the auth code
        /// request and the recovery request.
        /// </summary>
        private readonly VerifyInfosViewModel _verifyInfos = new VerifyInfosViewModel();
        
        public EmailAccountPasswordWindow()
        {
            this.InitializeComponent();
            // Bindings read from this single instance for the window's lifetime; GetVerifyInfos
            // resets and refills it instead of replacing it, so the DataContext never has to
            // change.
            this.DataContext = this._verifyInfos;
            
        }

        #region GUI事件

        /// <summary>
        /// 找回邮箱账号
        /// 先验证
        /// 再发通知服务器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBack(object sender, RoutedEventArgs e)
        {
            // The text is trimmed before the email check, so surrounding spaces do not fail
            // validation; an invalid address stops here with a toast and sends no request.
            var account = this.AccountTextBlock.Text.Trim();
            if (!account.IsValidEmail())
            {
                ToastMessage("请输入常用邮箱。");
                return;
            }

            // Reads whatever the input box holds, which may be fewer than four characters; the
            // view model's Verify decides whether it matches.
            var code = this.VerifyInputBox.FirstTextBlock.Text;
            if (this._verifyInfos.Verify(code))
            {
                // Step 1 with Loading hides both forms and shows the spinner until
                // GetBackPassword_NotifyResult reports.
                this.ShowLoadStateLayout(1,LoadState.Loading);
                this.PostNewGetBackPasswordCommand(account);
                return;
            }

            // A wrong answer only shows a toast; the puzzle and the typed code stay as they are.
            this.ToastMessage("输入的验证码错误.");
        }

        private void OnClickVerifyCode(object sender, RoutedEventArgs e)
        {
            // Each code button carries its character in Tag, and a Tag that is not a string is
            // ignored; VerifyInputBox.Input drops further input once it holds four characters.
            var code = (sender as Button).Tag as string;
            if (code != null)
            {
                this.VerifyInputBox.Input(code);
            }
        }
        #endregion

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }
      

        private void VerifyInputBox_OnInputComplete(string code)
        {
            
           
        }

        /// <summary>
        /// 当窗口可见的时候 
        /// 先请求验证码 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RetrievePasswordWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true only when the window becomes visible, so hiding it does not start
            // another request.
            if ((bool)e.NewValue)
            {
                this.ShowLoadStateLayout(0,LoadState.Loading);
                this.GetVerifyInfos();
            }
        }

        /// <summary>
        /// 加载找回输入表单
        /// </summary>
        private void GetVerifyInfos()
        {
            // Reset runs before every request, on the first load and on each retry from
            // LoadingWaiting_OnTryLoad, before the result handler adds the new codes.
            this._verifyInfos.Reset();
            this.PostNewGetAuthCodeCommand();
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        private void PostNewGetAuthCodeCommand()
        {
            var cmd = new CommandOfGetAuthCode();
            // A fresh command is built for each request, and the handler is attached before Start.
            cmd.NotifyResult += this.GetAuthCode_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 处理获取验证码结果
        /// 初始化加载表单
        /// </summary>
        /// <param name="cmd"></param>
        private void GetAuthCode_NotifyResult(Command cmd)
        {
            // A failed request splits two ways: a lost connection closes the dialog outright, and
            // any other failure toasts the server's message and shows the step 0 failed panel,
            // from which LoadingWaiting_OnTryLoad can ask again.
            if (cmd.LoadResult==LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    this.Close();
                    return;
                }

                this.ToastMessage(cmd.GetErrorMessage());
                this.ShowLoadStateLayout(0,LoadState.Failed);
                return;
            }

            // FullAuthCode fills the clickable code list and RightAuthCode fills the expected
            // answer, both appended in server order.
            var model = cmd.Model as Business.Model.AuthCodeModel;

            //表单数据
            foreach (var value in model.FullAuthCode)
            {
                this._verifyInfos.Codes.Add(value);
                
            }
            //正确组合
            foreach (var value in model.RightAuthCode)
            {
                this._verifyInfos.RightCodes.Add(value);
                
            }

           

            // The form becomes visible only after both lists are filled; Convert then runs on
            // them, and clearing the ListBox selection and the input box starts the new puzzle
            // with nothing chosen or typed.
            this.ShowLoadStateLayout(0,LoadState.Success);
            this._verifyInfos.Convert();
            this._verifyInfos.AuthCodeToken = model.AuthCodeToken;
            this.ListBox.SelectedIndex = -1;
            this.VerifyInputBox.Reset();
        }

        /// <summary>
        /// 声请找回密码
        /// </summary>
        /// <param name="account"></param>
        private void PostNewGetBackPasswordCommand(string account)
        {
            // Concatenates RightCodes in order with no separator, e.g. codes "A", "7", "k", "2"
            // become "A7k2", and sends that with the token from the last auth code result.
            var code = this._verifyInfos.RightCodes.Aggregate(string.Empty, (current, code1) => current + code1);
            var param = new VeldaRel.Business.Params.RetrievePasswordParam()
            {
                Account = account,
                AuthCode = code,
                AuthCodeToken = this._verifyInfos.AuthCodeToken
            };

            var cmd = new CommandOfGetBackPassword()
            {
                UriParam = param
            };

            cmd.NotifyResult += this.GetBackPassword_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 处理找回密码返回结果
        /// </summary>
        /// <param name="cmd"></param>
        private void GetBackPassword_NotifyResult(Command cmd)
        {
            // Failures mirror the auth code handler: a disconnection closes the dialog, and
            // anything else toasts and shows the step 0 failed panel, so a retry starts again from
            // a new auth code instead of resending this request.
            if (cmd.LoadResult==LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    this.Close();
                    return;
                }

                ToastMessage(cmd.GetErrorMessage());
                this.ShowLoadStateLayout(0,LoadState.Failed);
                return;

            }

            // On success the step 1 panel shows the entered address, UpdateWindow(false) hides OK
            // and relabels TipButton, and the view model is flagged with RetrieveSuccess.
            this.ShowLoadStateLayout(1, LoadState.Success);
            this.EmailText.Text = this.AccountTextBlock.Text;
            this.UpdateWindow(false);
            this._verifyInfos.RetrieveSuccess = true;
           
        }

        private void OnFinish(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region State Layout
        /// <summary>
        /// 加载提示
        /// visible=true; -->   visibility=visible;  else-->visibility=collapsed;
        /// </summary>
        /// <param name="visible"> 是否可见</param>
        /// <param name="loading">加载状态 true=加载中，false=加载失败，null=保持不变</param>
        private void ShowLoadingWaiting(bool visible, bool? loading = null)
        {
            // A null loading value leaves the panel's current state untouched and changes only its
            // visibility.
            if (loading != null) this.LoadingWaiting.SetLayoutState((bool)loading);
            this.LoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 加载填写表单
        /// visible=true;--->visibility=visible;else-->visibility=collapsed;
        /// </summary>
        /// <param name="visible"></param>
        private void ShowGetAuthCodeGrid(bool visible)
        {
            this.GetAuthCodeGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowGetPasswordGrid(bool visible)
        {
            this.GetPasswordGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// True sets the recovery form's title and shows OK; false, used after a successful
        /// request, hides OK and changes the title and TipButton's label.
        /// </summary>
        private void UpdateWindow(bool getAuthCode)
        {
            if (getAuthCode)
            {
                this.OkButton.Visibility = Visibility.Visible;
                this.TitleTextBlock.Text = "邮箱找回";
                this.TipButton.Content = "取消";
            }
            else
            {
                this.OkButton.Visibility = Visibility.Collapsed;
                this.TitleTextBlock.Text = "找回密码";
                this.TipButton.Content = "完成";
            }
        }

        /// <summary>
        /// 加载不同状态显示不同的布局
        /// </summary>
        /// <param name="step"></param>
        /// <param name="state"></param>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            // Both steps hide every form and show the spinner for Loading and the failed panel for
            // Failed; they differ only on Success, where step 0 reveals GetAuthCodeGrid and step 1
            // (any nonzero value) reveals GetPasswordGrid.
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        this.ShowGetAuthCodeGrid(false);
                        this.ShowGetPasswordGrid(false);
                        this.ShowLoadingWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        this.ShowGetAuthCodeGrid(false);
                        this.ShowGetPasswordGrid(false);
                        this.ShowLoadingWaiting(true, false);
                        break;
                    case LoadState.Success:
                        this.ShowGetAuthCodeGrid(true);
                        this.ShowGetPasswordGrid(false);
                        this.ShowLoadingWaiting(false);
                        break;
                }
            }
            else
            {
                switch (state)
                {
                    case LoadState.Loading:
                        this.ShowGetAuthCodeGrid(false);
                        this.ShowGetPasswordGrid(false);
                        this.ShowLoadingWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        this.ShowGetAuthCodeGrid(false);
                        this.ShowGetPasswordGrid(false);
                        this.ShowLoadingWaiting(true, false);
                        break;
                    case LoadState.Success:
                        this.ShowGetAuthCodeGrid(false);
                        this.ShowGetPasswordGrid(true);
                        this.ShowLoadingWaiting(false);
                        break;
                }
            }
        }




        #endregion

        /// <summary>
        /// Retrying reloads a new auth code, whichever step failed.
        /// </summary>
        private void LoadingWaiting_OnTryLoad()
        {
            this.GetVerifyInfos();
        }

        /// <summary>
        /// Static entry point that sets the main window as owner, prefills the account box with the
        /// email, and blocks in ShowDialog; any exception during construction or while the dialog
        /// runs is toasted and logged instead of propagating.
        /// </summary>
        public static void Show(string email)
        {
            try
            {
                var window = new EmailAccountPasswordWindow
                {
                    Owner = Application.Current.MainWindow
                };
                window.AccountTextBlock.Text = email;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging the element wired to this handler.
            this.DragMove();
        }
    }
}

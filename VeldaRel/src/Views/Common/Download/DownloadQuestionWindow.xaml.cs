/*
 * Modal progress window that fetches a question's details, downloads it into the local question
 * library, and reports success through its return value and a toast. Show sets the id and opens
 * the dialog. The Loaded handler posts one info command, whose result builds an
 * FcQuestionDownloadTask from the model, the local question manager and the shared downloader. The
 * task's progress and completion events call back here, and completion closes the window so Show
 * can return _downloadSuc. A cancel sets _canceled, which every callback checks first.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Component.Waiting;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Teacher.MyCourse.Question;
using VeldaRel.Common.Const;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;

namespace VeldaRel.Views.Common.Download
{
    /// <summary>
    /// DownloadQuestionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadQuestionWindow : Window
    {
        #region Private Member

        /// <summary>
        /// Loaded may be raised more than once, so this flag limits the info request to one post.
        /// </summary>
        private bool _loaded = false;
        private bool _downloadSuc = false;
        /// <summary>
        /// Set when the user cancels, so later results no longer act on this window.
        /// </summary>
        private bool _canceled = false;

        /// <summary>
        /// Null until question info arrives and a manager is found; OnCancel cancels it only when
        /// it is set.
        /// </summary>
        private FcQuestionDownloadTask _downloadTask;

        private int _questionId = 0;
        #endregion

        #region Ctor

        public DownloadQuestionWindow()
        {
            InitializeComponent();

            this.Loaded += DownloadQuestionWindow_Loaded;
        }
        #endregion

        #region Private Method

        private void _dradarelDownloader_DownloadProgress(DradarelDownloadTask task, float progress)
        {
            if (_canceled) return;
            ShowProgress(progress, true);
        }

        /// <summary>
        /// Stores the outcome and closes the dialog so Show can return it, then toasts a message
        /// chosen by suc and by whether a description came back. The message is a fixed success
        /// text, the description plus the hint, or the failure text with the description.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (_canceled) return;
            _downloadSuc = suc;

            this.Close();
            string msg;
            if (suc)
            {
                if (string.IsNullOrWhiteSpace(errorDescription))
                {
                    msg = "试题下载成功，请到本地试题查看。";
                }
                else
                {
                    msg = errorDescription + "\r\n请到本地试题查看。";
                }
            }
            else
            {
                msg = "试题下载失败。\r\n" + errorDescription;
            }
            // No owner is given because this window has just closed.
            Toaster.Toast(msg, null, false, 0, 0, PlacementMode.Center, 2000);
        }
        #endregion

        #region Event Handler
        private void DownloadQuestionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._loaded)
            {
                this.PostNewGetCourseDownloadInfoCommand(this._questionId);
                this._loaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }


        #endregion

        #region Public Method
        /// <summary>
        /// Download progress p fills the 20%–100% range that follows the info step. For example, p
        /// = 0.25 gives 0.2 + 0.2 = 0.4, which the "P" format shows as 40%. When downloading is
        /// false, the value is used unchanged.
        /// </summary>
        private void ShowProgress(float progress, bool downloading = false)
        {
            float progressValue = progress;

            if (downloading)
            {
                progressValue = 0.2f + progress * 0.8f;
            }

            this.ProgressTextBlock.Text = progressValue.ToString("P");
            this.ProgressBar.Value = progressValue;
        }

        /// <summary>
        /// Returns true only when the download completed successfully and was not cancelled.
        /// Exceptions while showing are toasted and logged and give false.
        /// </summary>
        public static bool Show(int questionId)
        {
            try
            {
                DownloadQuestionWindow window = new DownloadQuestionWindow();
                window.Owner = Application.Current.MainWindow;
                window._questionId = questionId;
                window.UpdateLayout(LoadState.Loading);
                window.ShowDialog();
                return window._downloadSuc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return false;
            }
        }

        #endregion

        #region Button Event

        /// <summary>
        /// Setting _canceled first makes any later info, progress or completion callback return
        /// early; the task is null if info has not arrived yet.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _canceled = true;
            _downloadSuc = false;
            if (_downloadTask != null)
            {
                _downloadTask.Cancel();
            }
            Close();
        }

        #endregion

        #region Operation Command

        private void PostNewGetCourseDownloadInfoCommand(int qusetionId)
        {
            //获取题目信息
            CommandOfGetCloudQuestionInfo cmd = new CommandOfGetCloudQuestionInfo();
            cmd.UriParam = qusetionId;
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        #endregion

        #region Notify

        /// <summary>
        /// A failed fetch closes the window when disconnected, or otherwise shows the retry state
        /// and toasts the error.
        /// </summary>
        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (_canceled) return;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    this.Close(); //在不可连接时，关闭窗口
                }
                else
                {
                    UpdateLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                }

                return;
            }
            UpdateLayout(LoadState.Complete);
            ShowProgress(0.2f);
            //开始下载
            QuestionDetailModel model = (QuestionDetailModel)cmd.Model;

            // The task needs the local question manager, so a null one stops here with the retry
            // state and a message instead of starting the download.
            DradarelQuestionManager manager = App.LocalDradarelCourseManager().QuestionLibrary();
            if (manager == null)
            {
                UpdateLayout(LoadState.Repeat);
                ToastMessage("QuestionManager不能为空。");
                return;
            }
            QuestionTaskInfo taskInfo = new QuestionTaskInfo(model);
            FcQuestionDownloadTask task = new FcQuestionDownloadTask(taskInfo, manager, DradarelDownloader.Instance());
            task.DownloadProgress += _dradarelDownloader_DownloadProgress;
            task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
            // Kept before Start so OnCancel can reach a running download.
            _downloadTask = task;
            task.Start();
        }

        private void ToastMessage(String message)
        {
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, 2000);
        }

        #endregion

        #region Operation Result

        private void OnTryLoadCourseInfo()
        {
        }
        #endregion

        #region Layout
        /// <summary>
        /// Overloads the parameterless UIElement.UpdateLayout rather than replacing it. Loading
        /// shows the fetch title and hides the progress grid, and Repeat only changes the waiting
        /// control's state. Complete shows the download title and progress grid and hides the
        /// waiting control. Every state is then set on that control.
        /// </summary>
        private void UpdateLayout(LoadState state)
        {
            switch(state)
            {
                case LoadState.Loading:
                {
                    this.SetCourseInfoWaitingVisible(true, true);
                    this.TitleTextBlock.Text = "正在获取下载信息...";
                    this.ProgressGird.Visibility = Visibility.Hidden;
                    this.CancelButton.Visibility = Visibility.Visible;
                    break;
                }
                case LoadState.Repeat:
                {
                    this.SetCourseInfoWaitingVisible(true, false);
                    break;
                }
                case LoadState.Complete:
                {
                    this.SetCourseInfoWaitingVisible(false);
                    this.TitleTextBlock.Text = "正在下载试题到本地...";
                    this.CourseInfoLoadWaiting.Visibility = Visibility.Hidden;
                    this.ProgressGird.Visibility = Visibility.Visible;
                    this.CancelButton.Visibility = Visibility.Visible;
                    break;
                }
            }
            this.CourseInfoLoadWaiting.State = state;
        }

        private void SetCourseInfoWaitingVisible(bool visible, bool? loading = null)
        {
        }
        #endregion
    }
}

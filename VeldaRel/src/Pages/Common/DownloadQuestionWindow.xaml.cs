/*
 * Runs a modal dialog that fetches a cloud question's details and downloads the question into the
 * local question library. Show stores the question id and opens the dialog, and the Loaded handler
 * posts the info command once. That command's result handler creates a question task with this
 * window as sponsor and starts it. DownloadCompleted closes the window and toasts the outcome.
 * Show returns true only when that completion reports success; cancelling, a disconnect or an
 * exception give false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// DownloadQuestionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadQuestionWindow : IDownloadTaskSponsor
    {
        /// <summary>
        /// Prevents a repeated Loaded event from posting the info command again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Value returned by Show, set only by DownloadCompleted or cleared by OnCancel.
        /// </summary>
        private bool _downloadSuc;

        /// <summary>
        /// Makes DownloadCompleted and the info result return without acting once the user has
        /// cancelled.
        /// </summary>
        private bool _cancelled;

        private int _questionId;
        private string _name;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DownloadQuestionWindow()
        {
            InitializeComponent();
            Loaded += DownloadQuestionWindow_Loaded;
        }

        private void DownloadQuestionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                PostNewGetCourseDownloadInfoCommand(_questionId);
                _loaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #region 实现下载进度回调的接口
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        /// <summary>
        /// Download progress is scaled into the upper 80% of the bar. For example, 0.25 becomes 0.2
        /// + 0.25 * 0.8 = 0.4.
        /// </summary>
        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
            ShowProgress(progress, true);
        }

        private void ShowProgress(float progress, bool downloading = false)
        {
            float progressValue = progress;
            if (downloading)
            {
                progressValue = 0.2f + progress * 0.8f;
            }
            ProgressTextBlock.Text = progressValue.ToString("P");
            ProgressBar.Value = progressValue;
        }

        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (_cancelled)
                return;
            // Stored before Close so that the value ShowDialog's caller reads matches the reported
            // outcome.
            _downloadSuc = suc;
            Close();

            string message;
            if (suc)
            {
                // A success may still carry a description, which then replaces the default success
                // text.
                if (string.IsNullOrWhiteSpace(errorDescription))
                    message = "试题下载成功，请到本地试题查看。";
                else
                    message = errorDescription + "\r\n请到本地试题查看。";
            }
            else
            {
                message = "试题下载失败。\r\n" + errorDescription;
            }
            // The toast is raised after the window has closed, so the message outlives the dialog.
            Toaster.Toast(message, null, false, 0, 0, PlacementMode.Center, 2000);
        }
        #endregion

        /// <summary>
        /// 显示
        /// </summary>
        /// <returns></returns>
        public static bool Show(int questionId)
        {
            try
            {
                var window = new DownloadQuestionWindow {Owner = Application.Current.MainWindow};
                window._questionId = questionId;
                // Opens in the loading layout so the waiting indicator shows while the info
                // command runs.
                window.UpdateLayout(0, LoadState.Loading);
                window.ShowDialog();
                // Read after ShowDialog returns, which happens only once the window has closed.
                return window._downloadSuc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return false;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _cancelled = true;
            // Cancelling always makes Show return false.
            _downloadSuc = false;
            Close();
        }

        private void PostNewGetCourseDownloadInfoCommand(int qusetionId)
        {
            // The bare question id is the command's only parameter.
            var cmd = new CommandOfGetCloudQuestionInfo
            {
                UriParam = qusetionId
            };
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (_cancelled)
                return;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A disconnect closes the window and Show returns false. Other failures keep it
                // open in the failed layout until the user cancels.
                if (cmd.Disconnected)
                    Close();
                else
                {
                    UpdateLayout(0, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                }
                return;
            }

            // Switches to the download view and starts the bar at 0.2, the share reserved for the
            // info step.
            UpdateLayout(0, LoadState.Success);
            ShowProgress(0.2f);

            var detailModel = (QuestionDetailModel) cmd.Model;

            var questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
            // Without a local question library no task can be created; the window shows the failed
            // layout and stays open.
            if (questionManager == null)
            {
                UpdateLayout(0, LoadState.Failed);
                ToastMessage("QuestionManager不能为空。");
                return;
            }
            var task = App.DownloadTaskManager().CreateQuestionTask(questionManager);

            // The task receives the guid and the version and info version cast to int. It also
            // receives the file URL formed from QuestionFileUrl plus the file name, the question
            // name, and the stage, grade and subject ids with display names looked up through
            // PublicBusiness.
            task.SetInfo(detailModel.Guid, (int)detailModel.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + detailModel.FileName, detailModel.Name, 
                (int)detailModel.InfoVersion, detailModel.SchoolStageId,detailModel.GradeId,detailModel.SubjectId,
                PublicBusiness.GetStageName(detailModel.SchoolStageId),PublicBusiness.GetGradeName(detailModel.GradeId),
                PublicBusiness.GetSubjectName(detailModel.SubjectId));

            _name = detailModel.Name;
            var request = new DownloadRequest
            {
                Sponsor = this,
                Task = task
            };
            // From here, progress and completion arrive through this window's sponsor callbacks.
            App.DownloadTaskManager().StartTask(request);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, 2000);
        }

        private void OnTryLoadCourseInfo()
        {
        }

        /// <summary>
        /// In step 0 the layout follows the load state. Step 1 shows the download view whatever
        /// state is passed, and other step values change nothing.
        /// </summary>
        private void UpdateLayout(int step, LoadState state)
        {
            switch (step)
            {
                case 0:
                {
                    switch (state)
                    {
                        case LoadState.Loading:
                        {
                            SetCourseInfoWaitingVisible(true, true);
                            TitleTextBlock.Text = "正在获取下载信息...";
                            ProgressGird.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        }
                        case LoadState.Failed:
                        {
                            SetCourseInfoWaitingVisible(true, false);
                            break;
                        }
                        case LoadState.Success:
                        {
                            SetCourseInfoWaitingVisible(false);
                            TitleTextBlock.Text = "正在下载试题到本地...";
                            CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                    break;
                }
                case 1:
                {
                    TitleTextBlock.Text = "正在下载试题到本地...";
                    CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                    ProgressGird.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// A null loading changes only visibility and leaves the waiting control's layout state as
        /// it was.
        /// </summary>
        private void SetCourseInfoWaitingVisible(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                CourseInfoLoadWaiting.SetLayoutState(loading.Value);
            }
            CourseInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

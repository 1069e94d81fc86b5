/*
 * Modal progress window that fetches a course's download information, runs the download, and
 * reports the result through its return value and a toast. Show fills in the ids and opens the
 * dialog. The Loaded handler posts one info command, school or cloud depending on _isSchoolCourse,
 * and its result reaches HandleCourseDownloadInfo. On success that method builds an
 * FcCourseDownloadTask whose overwrite, progress and completion events call back into this window.
 * Completion closes the window so Show can return _downloadSuc. Cancelling sets _canceled, which
 * the info-result, progress and completion handlers check before touching the window.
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
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;
using VeldaRel.Views.Teacher.MyCourse.Question;
using VeldaRel.Business.Params;

namespace VeldaRel.Views.Common.Download
{
    /// <summary>
    /// DownloadCourseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadCourseWindow : Window
    {
        #region Private Member

        /// <summary>
        /// Loaded can be raised more than once in a window's life, so this flag keeps the info
        /// request to a single post.
        /// </summary>
        private bool _loaded = false;
        private bool _downloadSuc = false;
        /// <summary>
        /// Set when the user cancels, so later results no longer act on this window.
        /// </summary>
        private bool _canceled = false;

        /// <summary>
        /// Null until the download info arrives; OnCancel only cancels it once it is set.
        /// </summary>
        private FcCourseDownloadTask _downloadTask;

        private int _courseId = 0;
        private bool _isSchoolCourse = false;
        private int _teacherId = 0;
        /// <summary>
        /// Filled from the fetched model and offered as the default name when the user picks
        /// save-as.
        /// </summary>
        private string _courseName = null;
        #endregion

        #region Ctor

        public DownloadCourseWindow()
        {
            InitializeComponent();
            this.Loaded += DownloadCourseWindow_Loaded;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Answers the task's overwrite event by asking the user. It returns -1 to abandon (Cancel,
        /// or the name prompt dismissed) and 0 to overwrite. It returns 1 after the name from the
        /// prompt is set on a DradarelCourseDownloadTask built from the task's pointer. Enum values
        /// outside the three cases fall back to 0.
        /// </summary>
        private int _dradarelDownloader_DownloadOverwrite(DradarelDownloadTask task)
        {
            CoverType coverType = DownloadCourseAskWindow.Show(this);
            switch(coverType)
            {
                case CoverType.SaveAs:
                    {
                        // The name length is limited by SiteConst.MaxCourseNameCount, and the
                        // prompt starts out with the course name.
                        TextInputResult result = TextInputWindow.Show(this, SiteConst.MaxCourseNameCount, "课件名称", _courseName, false, true);
                        if (result.Cancel)
                        {
                            return -1;
                        }
                        DradarelCourseDownloadTask downloadTask = new DradarelCourseDownloadTask(task.Ptr(), true);
                        downloadTask.SetName(result.Content);
                        return 1;
                    }
                case CoverType.Cover:
                    return 0;
                case CoverType.Cancel:
                    return -1;
                default:
                    return 0;
            }

        }

        private void _dradarelDownloader_DownloadProgress(DradarelDownloadTask task, float progress)
        {
            if (_canceled) return;
            ShowProgress(progress, true);
        }

        /// <summary>
        /// Records the outcome and closes the dialog so Show returns it, then toasts one of three
        /// messages. With success and no description it shows a fixed success text; with success
        /// and a description, the description plus the hint; on failure, the failure text followed
        /// by the description.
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
                    msg = "课件下载成功，请到本地课件查看。";
                }
                else
                {
                    msg = errorDescription + "\r\n请到本地课件查看。";
                }
            }
            else
            {
                msg = "课件下载失败。\r\n" + errorDescription;
            }
            // Toasted with no owner window, since this one has already been closed.
            Toaster.Toast(msg, null, false, 0, 0, PlacementMode.Center, 2000);
        }
        #endregion

        #region Event Handler
        private void DownloadCourseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._loaded)
            {
                this.PostNewGetCourseDownloadInfoCommand(this._courseId, this._isSchoolCourse, this._teacherId);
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
        /// The info request counts as the first 20%, so download progress p is scaled into the
        /// remaining 80%. For example, p = 0.5 gives 0.2 + 0.4 = 0.6, which the "P" format shows as
        /// 60% with the culture's decimals. When not downloading, the value is used as is, as with
        /// the 0.2 set once info arrives.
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
        /// Sets the ids and the loading layout before ShowDialog, which blocks until the window
        /// closes. The result is true only when completion reported success and no cancel came
        /// first. Exceptions are toasted and logged and give false.
        /// </summary>
        public static bool Show(int courseId, bool isSchoolCourse, int teacherId = 0)
        {
            try
            {
                DownloadCourseWindow window = new DownloadCourseWindow();
                window.Owner = Application.Current.MainWindow;
                window._courseId = courseId;
                window._isSchoolCourse = isSchoolCourse;
                window._teacherId = teacherId;
                window.UpdateDownloadLayout(LoadState.Loading);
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
        /// Setting _canceled first stops pending info, progress and completion callbacks from
        /// acting on the window; the task exists only once info has arrived.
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

        /// <summary>
        /// School courses send the course and teacher ids, while cloud courses send only the course
        /// id. Either command's result goes to HandleCourseDownloadInfo through the handler it
        /// subscribes.
        /// </summary>
        private void PostNewGetCourseDownloadInfoCommand(int courseId, bool isSchoolCourse, int teacherId)
        {
            if (isSchoolCourse)
            {
                CommandOfGetSchoolCourseDownloadInfo cmd = new CommandOfGetSchoolCourseDownloadInfo();

                cmd.UriParam = new SchoolCourseDownloadParams{ CourseId = courseId, TeacherId = teacherId };
                cmd.NotifyResult += GetCloudCourseDownloadInfo_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
            else
            {
                CommandOfGetCloudCourseDownloadInfo cmd = new CommandOfGetCloudCourseDownloadInfo();
                cmd.UriParam = courseId;
                cmd.NotifyResult += GetSchoolCourseDownloadInfo_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
        }
        #endregion

        #region Notify
        private void GetCloudCourseDownloadInfo_NotifyResult(Command cmd)
        {
            HandleCourseDownloadInfo(cmd);
        }

        private void GetSchoolCourseDownloadInfo_NotifyResult(Command cmd)
        {
            HandleCourseDownloadInfo(cmd, false);
        }
        /// <summary>
        /// A failed fetch closes the window when disconnected; otherwise it switches to the retry
        /// layout and toasts the error. A successful fetch shows 20% and starts the download task.
        /// </summary>
        private void HandleCourseDownloadInfo(Command cmd, bool isCloud = true)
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
                    UpdateDownloadLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                }
                return;
            }
            UpdateDownloadLayout(LoadState.Complete);
            ShowProgress(0.2f);
            //开始下载
            CloudCourseDownloadModel model = isCloud ? (CloudCourseDownloadModel)cmd.Model : (SchoolCourseDownloadModel)cmd.Model;
            _courseName = model.Name;

            var dradarelDownloader = DradarelDownloader.Instance();

            FcCourseDownloadTask task = new FcCourseDownloadTask(model, _courseId, dradarelDownloader);
            task.DownloadOverwrite += _dradarelDownloader_DownloadOverwrite;
            task.DownloadProgress += _dradarelDownloader_DownloadProgress;
            task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
            // Stored before Start so a cancel during the download reaches the task.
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
        /// Loading shows the fetch title with the progress grid hidden, and Repeat only changes the
        /// waiting control's state. Complete swaps to the download title, hides the waiting control
        /// and shows the progress grid. In every case the state is then passed to the waiting
        /// control.
        /// </summary>
        private void UpdateDownloadLayout(LoadState state)
        {
            switch(state)
            {
                case LoadState.Loading:
                {
                    this.SetCourseInfoWaitingVisible(true, true);
                    this.TitleTextBlock.Text = "正在获取下载信息";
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
                    this.TitleTextBlock.Text = "正在下载课件到本地";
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

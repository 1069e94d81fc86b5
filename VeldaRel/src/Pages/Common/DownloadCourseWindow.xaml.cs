/*
 * Fetches a course's download information and then downloads the course into the local library,
 * showing progress in a modal window. Show stores the course identifiers, sets the loading layout
 * and opens the dialog. The first Loaded event posts either the school or the cloud info command.
 * Its result handler builds a course download task with all its questions and starts it with this
 * window as sponsor, so the download manager calls back into DownloadOverwrite, DownloadProgress
 * and DownloadCompleted. _cancelled is shared by these callbacks so that results arriving after
 * the user cancels are ignored. Show returns _downloadSuc once the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Teacher.MyCourse;
using VeldaRel.Waiting;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// 下载课件窗口
    /// </summary>
    public partial class DownloadCourseWindow : Window, IDownloadTaskSponsor
    {
        /// <summary>
        /// Guards against posting the info request a second time if Loaded fires again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Result handed back by Show; it becomes true only when DownloadCompleted reports success.
        /// </summary>
        private bool _downloadSuc;

        /// <summary>
        /// Set only by OnCancel; checked at the top of HandleCourseDownloadInfo and
        /// DownloadCompleted so late callbacks don't touch a closed window.
        /// </summary>
        private bool _cancelled;

        private int _courseId;
        private bool _isSchoolCourse;
        private int _teacherId;
        /// <summary>
        /// Filled from the fetched download info and used as the suggested name in the save-as
        /// prompt.
        /// </summary>
        private string _courseName;

        public DownloadCourseWindow()
        {
            InitializeComponent();
            Loaded += DownloadCourseWindow_Loaded;
        }

        private void DownloadCourseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                PostNewGetCourseDownloadInfoCommand(_courseId, _isSchoolCourse, _teacherId);
                _loaded = true;
            }
        }

        #region 事件

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion

        #region 文件覆盖

        /// <summary>
        /// 文件覆盖
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            // Maps the user's choice to the code returned to the download manager: -1 for cancel
            // (from either the chooser or the name prompt), 0 for overwrite, and 1 after renaming
            // through a course-task wrapper built on the same task pointer. A value that matches
            // no case also returns 0.
            switch (DownloadCourseAskWindow.Show(this))
            {
                case CoverType.SaveAs:
                    var result = TextInputWindow.Show(this, SiteConst.MaxCourseNameCount, "课件名称", _courseName, false, true, true);
                    if (result.Cancel)
                    {
                        return -1;
                    }
                    var courseTask = new DradarelCourseDownloadTask(task.Ptr(), true);
                    courseTask.SetName(result.Content);
                    return 1;
                case CoverType.Cover:
                    return 0;
                case CoverType.Cancel:
                    return -1;
            }
            return 0;
        }

        #endregion

        #region 下载课件到本地

        /// <summary>
        /// Download progress fills the part of the bar above the 20% already used by the info
        /// fetch.
        /// </summary>
        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
            ShowProgress(progress, true);
        }
        private void ShowProgress(float progress, bool downloading = false)
        {
            var real = progress;
            // Rescales download progress into the range 0.2 to 1.0, so that 0.5 becomes 0.2 + 0.4
            // = 0.6 and is shown with the "P" format as a percentage, e.g. 60.00 %. The info-fetch
            // step passes 0.2 with downloading false, so it is shown unchanged.
            if (downloading)
            {
                //下载中
                real = 0.2f + progress * 0.8f;
            }
            ProgressTextBlock.Text = real.ToString("P");
            ProgressBar.Value = real;
        }

        /// <summary>
        /// Does nothing after a user cancel. Otherwise it records the outcome and closes the
        /// dialog, which lets Show return, and then shows a toast with no owner so that it still
        /// appears after the window is gone.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (_cancelled)
                return;
            _downloadSuc = suc;
            Close();
            string message;
            if (suc)
            {
                // On success a non-empty errorDescription is treated as a note and shown in place
                // of the standard success text.
                if (string.IsNullOrWhiteSpace(errorDescription))
                {
                    message = "课件下载成功，请到本地课件查看。";
                }
                else
                {
                    message = errorDescription + "\r\n请到本地课件查看。";
                }
            }
            else
            {
                message = "课件下载失败。\r\n" + errorDescription;
            }
            Toaster.Toast(message);
        }

        #endregion

        /// <summary>
        /// 显示窗口
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="isSchoolCourse"></param>
        /// <param name="teacherId"></param>
        /// <returns></returns>
        public static bool Show(int courseId, bool isSchoolCourse, int teacherId = 0)
        {
            try
            {
                // The identifiers must be set before ShowDialog, because the Loaded handler reads
                // them to build the request.
                var window = new DownloadCourseWindow { Owner = Application.Current.MainWindow };
                window._courseId = courseId;
                window._isSchoolCourse = isSchoolCourse;
                window._teacherId = teacherId;
                // This overload takes a step and a state and sits beside WPF's parameterless
                // UpdateLayout; it puts the window in its waiting state before it appears.
                window.UpdateLayout(0, LoadState.Loading);
                window.ShowDialog();
                return window._downloadSuc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return false;
            }
        }

        #region Command

        /// <summary>
        /// Marks the window as cancelled before closing, so any info result or completion that
        /// arrives later is ignored.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _cancelled = true;
            _downloadSuc = false;
            Close();
        }

        #endregion

        #region 获取下载信息

        /// <summary>
        /// A school course is requested by course and teacher id, a cloud course by course id
        /// alone. Each command reports back through the handler subscribed here.
        /// </summary>
        private void PostNewGetCourseDownloadInfoCommand(int courseId, bool isSchoolCourse, int teacherId)
        {
            if (isSchoolCourse)
            {
                var cmd = new CommandOfGetSchoolCourseDownloadInfo { UriParam = new SchoolCourseDownloadParams { CourseId = courseId, TeacherId = teacherId } };
                cmd.NotifyResult += GetCloudCourseDownloadInfo_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
            else
            {
                var cmd = new CommandOfGetCloudCourseDownloadInfo { UriParam = courseId };
                cmd.NotifyResult += GetSchoolCourseDownloadInfo_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
        }
        private void GetCloudCourseDownloadInfo_NotifyResult(Business.Command cmd)
        {
            HandleCourseDownloadInfo(cmd, true);
        }
        private void GetSchoolCourseDownloadInfo_NotifyResult(Business.Command cmd)
        {
            HandleCourseDownloadInfo(cmd, false);
        }
        /// <summary>
        /// isCloud selects which model type cmd.Model is cast to. A failed request caused by a lost
        /// connection closes the window without a message. Any other failure switches to the failed
        /// layout and shows the server's error as a toast over this window.
        /// </summary>
        private void HandleCourseDownloadInfo(Business.Command cmd, bool isCloud = true)
        {
            if (_cancelled)
                return;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected) { Close(); return; }
                UpdateLayout(0, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                UpdateLayout(0, LoadState.Success);
                ShowProgress(0.2f);

                // Both model types expose the same properties used below, so the rest of the
                // method does not depend on which one was cast.
                var model = isCloud ? (CloudCourseDownloadModel)cmd.Model : (SchoolCourseDownloadModel)cmd.Model;
                // 创建课件下载任务
                var courseTask = App.DownloadTaskManager().CreateCourseTask();
                // The placeholder tag "无" is stored as an empty tag.
                courseTask.SetTag(model.Tag == "无" ? "" : model.Tag);
                // Download URLs are built by appending each file name to the matching root URL
                // from PublicBusiness.RootUrlListModel. Stage, grade and subject are passed both
                // as ids and as display names looked up from those ids.
                courseTask.SetInfo(model.Guid,
                    (int)model.Version,
                    PublicBusiness.RootUrlListModel.StreamMediaSrcUrl + model.FileName,
                    (int)model.InfoVersion,
                    model.Name,
                    _courseId,
                    model.SchoolStageId,
                    model.GradeId,
                    model.SubjectId,
                    PublicBusiness.GetStageName(model.SchoolStageId),
                    PublicBusiness.GetGradeName(model.GradeId),
                    PublicBusiness.GetSubjectName(model.SubjectId),
                    model.ExtendGuid,
                    (int)model.ExtendVersion,
                    PublicBusiness.RootUrlListModel.CourseExtendFileUrl + model.InfoFileName
                    );

                _courseName = model.Name;

                // Each question in the list is added to the same course task with its own category
                // ids, display names and file URL, so it is fetched together with the course.
                foreach (var question in model.CloudQuestionList)
                {
                    var questionCategory = new DradarelCourseCategory
                    {
                        StudyStage = question.SchoolStageId,
                        Grade = question.GradeId,
                        Subject = question.SubjectId
                    };
                    var questionCategoryName = new DradarelCourseCategoryName
                    {
                        study_stage_name = PublicBusiness.GetStageName(question.SchoolStageId),
                        grade_name = PublicBusiness.GetGradeName(question.GradeId),
                        subject_name = PublicBusiness.GetSubjectName(question.SubjectId)
                    };
                    // 添加一题
                    courseTask.AppendQuestion(question.Guid,
                        (int)question.Version,
                        PublicBusiness.RootUrlListModel.QuestionFileUrl + question.FileName,
                        question.Name,
                        questionCategory,
                        questionCategoryName,
                        (int)question.InfoVersion
                        );
                }

                // Passing this window as Sponsor routes the task's overwrite, progress and
                // completion callbacks back to it.
                var request = new DownloadRequest { Sponsor = this, Task = courseTask };
                App.DownloadTaskManager().StartTask(request);
            }
        }
        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }
        private void OnTryLoadCourseInfo()
        {

        }
        /// <summary>
        /// Step 0 covers the info fetch. Loading shows the waiting element and hides the progress
        /// area. Failed leaves the waiting element visible with its state set to false. Success
        /// hides the waiting element and shows the progress bar. Step 1 jumps straight to the
        /// progress layout.
        /// </summary>
        private void UpdateLayout(int step, LoadState state)
        {
            switch (step)
            {
                case 0:
                    switch (state)
                    {
                        case LoadState.Loading:
                            SetCourseInfoWaitingVisible(true, true);
                            TitleTextBlock.Text = "正在获取下载信息";
                            ProgressGird.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        case LoadState.Failed:
                            SetCourseInfoWaitingVisible(true, false);
                            break;
                        case LoadState.Success:
                            SetCourseInfoWaitingVisible(false);
                            TitleTextBlock.Text = "正在下载课件到本地";
                            CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                    }
                    break;
                case 1:
                    TitleTextBlock.Text = "正在下载课件到本地";
                    CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                    ProgressGird.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// A null loading leaves the waiting element's layout state unchanged and only toggles its
        /// visibility.
        /// </summary>
        private void SetCourseInfoWaitingVisible(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                CourseInfoLoadWaiting.SetLayoutState(loading.Value);
            }
            CourseInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}

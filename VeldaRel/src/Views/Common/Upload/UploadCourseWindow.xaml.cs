/*
 * Modal window that runs a CoursePublisher upload of one course and reports the outcome as an
 * UploadResult. Upload creates the window, seeds _ret and the course, then blocks in ShowDialog.
 * The upload starts on Loaded, and publisher events update the hint text and progress bar while it
 * runs. The completion event records success, shows a toast and closes the window, which ends
 * ShowDialog so Upload can return _ret. A move notification can also mark the result as moved and
 * store the course guid.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Views.Common.Upload
{
    /// <summary>
    /// 上传课件到云
    /// </summary>
    public partial class UploadCourseWindow
    {
        /// <summary>
        /// Created and subscribed in the constructor, so the events are wired before Loaded starts
        /// the upload.
        /// </summary>
        private readonly Business.CoursePublish.CoursePublisher _courseUploader;
        private bool _uploaded;
        /// <summary>
        /// Written by the event handlers and returned by Upload; it must be set before ShowDialog,
        /// as Upload does.
        /// </summary>
        private UploadResult _ret;
        private Bridger.Course.DradarelCourse _dradarelCourse;

        public UploadCourseWindow()
        {
            InitializeComponent();
            Loaded += UploadCourseWindow_Loaded;
            _courseUploader = new Business.CoursePublish.CoursePublisher();
            _courseUploader.UploadStep += _courseUploader_UploadStep;
            _courseUploader.UploadProgress += _courseUploader_UploadProgress;
            _courseUploader.UploadCompleted += _courseUploader_UploadCompleted;
            _courseUploader.MoveCourseFromAssociateCourseManagerNotify += _courseUploader_MoveCourseFromAssociateCourseManagerNotify;
        }

        private void UploadCourseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so the flag keeps the upload from starting twice.
            // The upload starts here rather than in the constructor because Upload assigns
            // _dradarelCourse only after construction.
            if (!_uploaded)
            {
                UploadCourse(_dradarelCourse);
                _uploaded = true;
            }
        }

        private void _courseUploader_MoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            // Records the guid reported by the publisher so the caller can find the moved course.
            _ret.Guid = guid;
            _ret.Moved = true;
        }

        /// <summary>
        /// 当按下左键移动窗体
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region 步骤和进度

        private void _courseUploader_UploadStep(string step)
        {
            ShowPublishText(step);
        }

        private void _courseUploader_UploadProgress(double progress)
        {
            ProgressBar.Value = progress;
            // The P format multiplies by 100, so a progress value of 0.25 is shown as 25 percent
            // with two decimals, in the current culture's format.
            ProgressTextBlock.Text = string.Format("{0:P}", progress);
        }

        #endregion

        #region 文件上传结果

        /// <summary>
        /// 文件上传处理
        /// </summary>
        private void _courseUploader_UploadCompleted(Business.CoursePublish.UploadResultType action, string errorMessage,
            Business.CoursePublish.UploadPartType type, bool isPublish)
        {
            string toast;
            // Any result other than Succeed or Failed is reported as a cancelled upload.
            if (action == Business.CoursePublish.UploadResultType.Succeed)
            {
                _ret.Suc = true;
                toast = "上传成功。";
            }
            else if (action == Business.CoursePublish.UploadResultType.Failed)
            {
                _ret.Suc = false;
                // A blank error message falls back to the generic failure text.
                toast = !string.IsNullOrWhiteSpace(errorMessage) ? errorMessage : "上传课件到云失败。\r\n";
            }
            else
            {
                _ret.Suc = false;
                toast = "上传到云被取消。";
            }
            VeldaRel.Common.Other.Toaster.Toast(toast);
            // Closing here is the only way the window closes after a normal upload or a cancel.
            Close();
        }

        #endregion

        #region 公开方法

        /// <summary>
        /// 课件上传
        /// </summary>
        public static UploadResult Upload(Bridger.Course.DradarelCourse dradarelCourse)
        {
            try
            {
                UploadCourseWindow m = new UploadCourseWindow() { Owner = Application.Current.MainWindow };
                // Moved and Suc start false, so a result that no event changes reads as not
                // uploaded and not moved.
                m._ret = new UploadResult() { Moved = false, Suc = false };
                m._dradarelCourse = dradarelCourse;
                m.ShowDialog();
                return m._ret;
            }
            catch (Exception e)
            {
                VeldaRel.Common.Other.Toaster.Toast("出现异常：" + e.Message);
                Log.LogHelper.WriteException(e);
                return new UploadResult() { Suc = false };
            }
        }

        #endregion

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // This only asks the publisher to stop; the window closes when the completion event
            // reports the cancellation.
            _courseUploader.CancelUpload();
        }

        /// <summary>
        /// 课件打包上传
        /// </summary>
        private void UploadCourse(Bridger.Course.DradarelCourse dradarelCourse)
        {
            // Called only from the Loaded handler, and the uploaded course comes from the Local
            // source.
            _courseUploader.UploadCourse(Business.Enum.CourseSourceType.Local, dradarelCourse, 0, null);
        }
            
        private void ShowPublishText(string message)
        {
            HintTextBlock.Text = message;
        }
    }
}

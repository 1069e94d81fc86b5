/*
 * Runs one cloud upload of a course in a modal window and returns its outcome to the caller. The
 * static Upload method creates the window, stores the course and a fresh result, and blocks on
 * ShowDialog. When the window loads, it starts the upload through a CourseUploader. The uploader's
 * events then update the hint text and progress bar and fill in the shared result. The completion
 * handler shows a toast and closes the window, which ends ShowDialog and lets Upload return that
 * result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Teacher;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// UploadCourseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadCourseWindow : Window
    {
        private readonly CourseUploader _courseUploader;
        private bool _uploaded;
        /// <summary>
        /// Shared between the uploader event handlers, which write it while the dialog is open, and
        /// Upload, which reads it once ShowDialog returns.
        /// </summary>
        private UploadResult _ret;
        private DradarelCourse _dradarelCourse;

        public UploadCourseWindow()
        {
            InitializeComponent();

            Loaded += UploadCourseWindow_Loaded;

            _courseUploader = new CourseUploader();
            // All four handlers are attached before the window is shown, so no uploader event can
            // arrive without a listener.
            _courseUploader.UploadStep += _courseUploader_UploadStep;
            _courseUploader.UploadProgress += _courseUploader_UploadProgress;
            _courseUploader.UploadCompleted += _courseUploader_UploadCompleted;
            _courseUploader.MoveCourseFromAssociateCourseManagerNotify +=
                _courseUploader_MoveCourseFromAssociateCourseManagerNotify;
        }

        /// <summary>
        /// The _uploaded flag makes sure the upload starts only once, even if Loaded fires again.
        /// _dradarelCourse is already set here because Upload assigns it before ShowDialog.
        /// </summary>
        private void UploadCourseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_uploaded)
                return;

            UploadCourse(_dradarelCourse);

            _uploaded = true;
        }

        private void _courseUploader_MoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            // Records the guid the uploader reports on a move and flags the result, so the caller
            // sees both even when the upload itself later fails.
            _ret.Guid = guid;
            _ret.Moved = true;
        }


        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        void _courseUploader_UploadStep(string step)
        {
            ShowPublishText(step);
        }

        void _courseUploader_UploadProgress(double progress)
        {
            ProgressBar.Value = progress;

            ProgressTextBlock.Text = string.Format("{0:P}", progress);
        }

        void _courseUploader_UploadCompleted(UploadResultType action, string errorMessage, UploadPartType type)
        {
            string msg;
            // Only Completed counts as success; Failed uses the uploader's message when it is not
            // blank, and any other result type is reported as a cancellation.
            if (action == UploadResultType.Completed)
            {
                _ret.Suc = true;
                msg = "上传成功。";
            }
            else if (action == UploadResultType.Failed)
            {
                _ret.Suc = false;
                msg = !string.IsNullOrWhiteSpace(errorMessage) ? errorMessage : "上传课件到云失败。\r\n";
            }
            else
            {
                _ret.Suc = false;
                msg = "上传到云被取消。";
            }

            Toaster.Toast(msg, null, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);

            // Closing here ends the ShowDialog call inside Upload, which then returns _ret.
            Close();
        }


        public static UploadResult Upload(DradarelCourse dradarelCourse)
        {
            try
            {
                // The dialog is owned by the application's main window.
                UploadCourseWindow win = new UploadCourseWindow {Owner = Application.Current.MainWindow};
                // The result starts as not moved and not successful, so a dialog closed without
                // any uploader event reports failure.
                win._ret = new UploadResult {Moved = false, Suc = false};
                win._dradarelCourse = dradarelCourse;
                win.ShowDialog();

                return win._ret;
            }
            catch (Exception excp)
            {
                // Any exception while creating or showing the dialog is toasted and logged, and
                // the caller gets a result that is not successful, with its other fields left at
                // their defaults.
                Toaster.Toast("出现异常：" + excp.Message, null, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                LogHelper.WriteException(excp);
                return new UploadResult {Suc = false};
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // This handler does not close the window; closing happens in the completion handler
            // once the uploader reports back.
            _courseUploader.CancelUpload();
        }


        private void UploadCourse(DradarelCourse dradarelCourse)
        {
            _courseUploader.UploadCourse(CourseSourceType.Local, dradarelCourse, 0, null);
        }

        private void ShowPublishText(string message)
        {
            HintTextBlock.Text = message;
        }
    }
}

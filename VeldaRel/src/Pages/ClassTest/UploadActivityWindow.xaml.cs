/*
 * Uploads one activity for a class in a modal window that shows the upload steps and progress.
 * Upload builds the window, stores the activity, class id and a failed-by-default result, and
 * blocks in ShowDialog. The Loaded handler starts the upload once. Uploader events update the hint
 * text and progress bar. The completion event sets the result, shows a toast and closes the
 * window, and Upload then returns the result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Pages.Common;
using VeldaRel.Log;
using VeldaRel.Common;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// UploadActivityWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadActivityWindow
    {
        private readonly ActivityUploader _uploader;
        /// <summary>
        /// Guards against starting the upload again if Loaded fires more than once.
        /// </summary>
        private bool _uploaded;
        /// <summary>
        /// Highest progress shown so far; used to keep the bar from moving backwards.
        /// </summary>
        private double _progress;

        private UploadResult _ret;
        private DradarelActivity _activity;
        private int _classId;

        public UploadActivityWindow()
        {
            InitializeComponent();
            Loaded += UploadActivityWindow_Loaded;

            _uploader = new ActivityUploader();
            // The uploader is created and subscribed in the constructor, so its events cannot fire
            // before the handlers are attached.
            _uploader.UploadStep += _courseUploader_UploadStep;
            _uploader.UploadProgress += _courseUploader_UploadProgress;
            _uploader.UploadCompleted += _courseUploader_UploadCompleted;
        }

        private void UploadActivityWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_uploaded)
            {
                UploadActivity(_activity, _classId);
                _uploaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void _courseUploader_UploadStep(string step)
        {
            HintTextBlock.Text = step;
        }

        private void _courseUploader_UploadProgress(double progress)
        {
            //不能回退
            if (progress > _progress || Math.Abs(progress) < SiteConst.Tolerance)
            {
                _progress = progress;

                ProgressBar.Value = progress;
                ProgressTextBlock.Text = string.Format("{0:P}", progress);
            }
        }

        private void _courseUploader_UploadCompleted(UploadResultType action, string errorMessage)
        {
            // A result that is neither Completed nor Failed counts as a cancellation. Every
            // outcome ends with a toast and closes the window.
            string msg;
            if (action == UploadResultType.Completed)
            {
                _ret.Suc = true;
                msg = "活动上传成功！";
            }
            else if (action == UploadResultType.Failed)
            {
                _ret.Suc = false;
                if (!string.IsNullOrWhiteSpace(errorMessage))
                    msg = errorMessage;
                else
                    msg = "活动上传失败！\r\n";
            }
            else
            {
                _ret.Suc = false;
                msg = "上传活动被取消！";
            }

            Toaster.Toast(msg, null, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
            Close();
        }

        public static UploadResult Upload(DradarelActivity activity, int classId)
        {
            try
            {
                // Suc starts false, so closing the window without a completion event returns a
                // failed result.
                var dlg = new UploadActivityWindow
                {
                    Owner = Application.Current.MainWindow,
                    _activity = activity,
                    _classId = classId,
                    _ret = new UploadResult
                    {
                        Moved = false,
                        Suc = false
                    }
                };
                // Blocks until the window closes. The upload itself starts in the Loaded handler.
                dlg.ShowDialog();

                return dlg._ret;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }

            // Reached only when building or showing the window throws; the exception is logged
            // first.
            return new UploadResult { Suc = false };
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Stops the uploader, marks the result as failed and closes the window without waiting
            // for a completion event.
            _uploader.Cancel();
            _ret.Suc = false;
            Close();
        }
        private void UploadActivity(DradarelActivity activity, int classId)
        {
            _uploader.Upload(activity, classId);
        }

    }
}

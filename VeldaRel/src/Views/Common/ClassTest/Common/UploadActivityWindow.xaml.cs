/*
 * Modal window that uploads an activity through ActivityUploader and shows its progress. The
 * static Upload sets the activity, class id and a default failed result, then calls ShowDialog.
 * The Loaded handler starts the upload. The uploader's step, progress and completion events update
 * the hint text and progress bar, and on completion the handler sets the success flag, toasts a
 * message and closes the window. Cancel stops the uploader and closes the window. Upload returns
 * the result after the dialog ends.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using VeldaRel.Business.Upload;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Upload;

namespace VeldaRel.Views.Common.ClassTest.Common
{
    /// <summary>
    /// UploadActivityWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadActivityWindow
    {
        private readonly ActivityUploader _uploader;
        /// <summary>
        /// Keeps the Loaded handler from starting a second upload if Loaded fires again.
        /// </summary>
        private bool _uploaded;
        /// <summary>
        /// Highest progress fraction displayed so far.
        /// </summary>
        private double _progress;
        private UploadResult _ret;
        private Bridger.Activity.DradarelActivity _activity;
        private int _classId;

        public UploadActivityWindow()
        {
            InitializeComponent();
            Loaded += UploadActivityWindow_Loaded;
            _uploader = new ActivityUploader();
            // Handlers are attached in the constructor, before the Loaded handler can start an
            // upload.
            _uploader.UploadStep += new Business.CoursePublish.UploadStepEventHandle(_courseUploader_UploadStep);
            _uploader.UploadProgress += new Business.CoursePublish.UploadProgressEventHandle(_courseUploader_UploadProgress);
            _uploader.UploadCompleted += new System.Action<UploadActivityResultType, string>(_courseUploader_UploadCompleted);
        }

        void UploadActivityWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_uploaded == false)
            {
                // _activity and _classId are set by the object initializer in Upload after
                // construction, and Loaded fires inside ShowDialog, so both hold the caller's
                // values here.
                UploadActivity(_activity, _classId);
                _uploaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        void _courseUploader_UploadStep(string step)
        {
            HintTextBlock.Text = step;
        }

        void _courseUploader_UploadProgress(double progress)
        {
            // Only a larger value or one within SiteConst.Tolerance of zero is shown. For example,
            // after 0.6 a late 0.4 is ignored, but 0.0 resets the bar. "{0:P}" formats the
            // fraction as a percentage with two decimals in the current culture.
            if (progress > _progress || System.Math.Abs(progress) < SiteConst.Tolerance)
            {
                _progress = progress;
                ProgressBar.Value = progress;
                ProgressTextBlock.Text = string.Format("{0:P}", progress);
            }
        }

        void _courseUploader_UploadCompleted(UploadActivityResultType action, string errorMessage)
        {
            string text;
            if (action == UploadActivityResultType.Completed)
            {
                _ret.Suc = true;
                text = "活动上传成功！";
            }
            else if (action == UploadActivityResultType.Failed)
            {
                _ret.Suc = false;
                // A non-blank message from the uploader is shown as is; otherwise a generic
                // failure text is used.
                if(string.IsNullOrWhiteSpace(errorMessage) == false)
                    text = errorMessage;
                else
                    text = "活动上传失败！\r\n";
            }
            else
            {
                _ret.Suc = false;
                text = "上传活动被取消！";
            }
            Toaster.Toast(text);
            // Closing ends ShowDialog in Upload, which then returns _ret.
            this.Close();
        }

        public static UploadResult Upload(Bridger.Activity.DradarelActivity activity,int classId)
        {
            try
            {
                // Moved and Suc start false, so a window closed before completion reports failure.
                var dlg = new UploadActivityWindow
                {
                    Owner = Application.Current.MainWindow,
                    _activity = activity,
                    _classId = classId,
                    _ret = new UploadResult
                    {
                        Moved=false,
                        Suc = false,
                    }
                };
                dlg.ShowDialog();
                return dlg._ret;
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
                // If an exception occurs, the caller gets a new result with Suc false instead of
                // the window's result.
                return new UploadResult { Suc = false };
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Asks the uploader to stop, marks the result as failed and closes the window, which
            // makes Upload return.
            _uploader.Cancel();
            _ret.Suc = false;
            Close();
        }

        private void UploadActivity(Bridger.Activity.DradarelActivity activity,int classId)
        {
            _uploader.Upload(activity,classId);
        }
    }
}

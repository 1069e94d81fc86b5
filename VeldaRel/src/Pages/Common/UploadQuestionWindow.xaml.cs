/*
 * Runs a modal window that uploads a single question and reports the outcome. Upload stores the
 * question and a default result, then shows the window. The Loaded handler starts QuestionUploader
 * once, and the uploader's events drive the hint text, the progress bar and completion. Completion
 * sets Suc from the result type, toasts a message and closes the window, after which Upload
 * returns the result. The Cancel button cancels the uploader and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Teacher;
using MessageBox = VeldaRel.Control.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using VeldaRel.Bridger;

namespace VeldaRel.Pages.Common
{
    public partial class UploadQuestionWindow : Window
    {
        private readonly QuestionUploader _uploader;

        /// <summary>
        /// Loaded can fire more than once for a window, and this flag keeps a second upload from
        /// starting.
        /// </summary>
        private bool _loaded = false;

        private UploadResult _ret;

        private DradarelQuestion _dradarelQuestion;

        public UploadQuestionWindow()
        {
            InitializeComponent();
            // Handlers are attached in the constructor, before Loaded can start an upload, so no
            // event is missed.
            _uploader = new QuestionUploader();
            _uploader.UploadStep += _courseUploader_UploadStep;
            _uploader.UploadProgress += _courseUploader_UploadProgress;
            _uploader.UploadCompleted += _courseUploader_UploadCompleted;
            Loaded += UploadQuestionWindow_Loaded;
        }

        void UploadQuestionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                UploadQuestion(_dradarelQuestion);
                _loaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }


        private void _courseUploader_UploadStep(string step)
        {
            ShowPublishText(step);
        }

        private void _courseUploader_UploadProgress(double progress)
        {
            ProgressBar.Value = progress;
            // The "P" format multiplies by 100, so 0.5 is shown as 50.00% in typical cultures, and
            // the bar receives the same raw fraction.
            ProgressTextBlock.Text = string.Format("{0:P}", progress);
        }

        private void _courseUploader_UploadCompleted(UploadQuestionResultType action, string errorMessage)
        {
            string message;
            if (action == UploadQuestionResultType.Successed)
            {
                _ret.Suc = true;
                message = "上传成功。";
            }
            else if (action == UploadQuestionResultType.Failed)
            {
                _ret.Suc = false;
                // An empty error message is replaced with a generic failure text.
                message = (string.IsNullOrWhiteSpace(errorMessage)) ? "上传试题到云失败。" + "\r\n" : errorMessage;
            }
            else
            {
                // Any result other than Successed or Failed is reported as a cancellation.
                _ret.Suc = false;
                message = "上传到云被取消。";
            }
            Toaster.Toast(message);
            Close();
        }

        /// <summary>
        /// 上传试题到云
        /// </summary>
        public static UploadResult Upload(DradarelQuestion dradarelQuestion)
        {
            try
            {
                var w = new UploadQuestionWindow();
                w.Owner = System.Windows.Application.Current.MainWindow;
                // _ret must exist before ShowDialog, because the Loaded handler starts the upload
                // and the completion handler writes into _ret.
                w._ret = new UploadResult {Moved = false, Suc = false};
                w._dradarelQuestion = dradarelQuestion;
                // Blocks until the completion handler or OnCancel closes the window.
                w.ShowDialog();
                return w._ret;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return new UploadResult() {Suc = false};
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The uploader is told to stop before the window closes, and the result is marked as
            // not successful.
            _uploader.Cancel();
            _ret.Suc = false;
            Close();
        }

        private void UploadQuestion(DradarelQuestion dradarelQuestion)
        {
            _uploader.Upload(dradarelQuestion);
        }


        private void ShowPublishText(string message)
        {
            HintTextBlock.Text = message;
        }
    }
}

/*
 * Modal window that uploads one question through a QuestionUploader and reports the outcome as an
 * UploadResult. Callers use the static Upload, which creates the window, stores the question and a
 * fresh result, and blocks in ShowDialog. The first Loaded then starts the upload. The uploader's
 * step, progress and completion events drive the hint text, the progress bar and the final toast.
 * Completion or Cancel closes the window, which lets Upload return the result. An exception while
 * creating or showing the window is logged and turned into a failed result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.QuestionUpload;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Upload
{
    /// <summary>
    /// 上传试题到云窗口。
    /// </summary>
    public partial class UploadQuestionWindow
    {
        /// <summary>
        /// Created once per window; its three events are wired in the constructor, before any
        /// upload can start.
        /// </summary>
        private readonly QuestionUploader _uploader;
        private bool _loaded;
        /// <summary>
        /// Filled in by Upload before ShowDialog; the handlers here only change Suc on it.
        /// </summary>
        private UploadResult _ret;
        private Bridger.DradarelQuestion _dradarelQuestion;

        public UploadQuestionWindow()
        {
            InitializeComponent();

            _uploader = new QuestionUploader();
            _uploader.UploadStep += _courseUploader_UploadStep;
            _uploader.UploadProgress += _courseUploader_UploadProgress;
            _uploader.UploadCompleted += _courseUploader_UploadCompleted;

            this.Loaded += UploadQuestionWindow_Loaded;
        }

        private void UploadQuestionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The upload starts on the first Loaded only. _dradarelQuestion must be assigned before
            // ShowDialog, as Upload does.
            if (!this._loaded)
            {
                UploadQuestion(this._dradarelQuestion);
                this._loaded = true;
            }
        }

        /// <summary>
        /// 拖动窗口事件处理。
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 上传的各个步骤状态。
        /// </summary>
        /// <param name="step"></param>
        private void _courseUploader_UploadStep(string step)
        {
            ShowPublishText(step);
        }

        /// <summary>
        /// 上传进度。
        /// </summary>
        /// <param name="progress">上传进度，0~1。</param>
        private void _courseUploader_UploadProgress(double progress)
        {
            // progress runs from 0 to 1, so the bar's range must match it. The P format multiplies
            // by 100: 0.375 shows as 37.50 %, with spacing depending on culture.
            ProgressBar.Value = progress;
            ProgressTextBlock.Text = string.Format("{0:P}", progress);
        }

        /// <summary>
        /// 试题上传完成的提示。
        /// </summary>
        private void _courseUploader_UploadCompleted(UploadQuestionResultType action, string errorMessage)
        {
            string msg;
            // Three outcomes are handled. Success sets Suc. Failure shows the uploader's message
            // when it has text, otherwise a default. Anything else is treated as cancelled.
            if (action == UploadQuestionResultType.Successed)
            {
                this._ret.Suc = true;
                msg = "上传成功。";
            }
            else if (action == UploadQuestionResultType.Failed)
            {
                this._ret.Suc = false;
                if (!string.IsNullOrWhiteSpace(errorMessage)) msg = errorMessage;
                else msg = "上传试题到云失败。\r\n";
            }
            else
            {
                this._ret.Suc = false;
                msg = "上传到云被取消。";
            }
            Toaster.Toast(msg);
            // Closing ends ShowDialog, which returns control to Upload with _ret as set above.
            this.Close();
        }

        public static UploadResult Upload(Bridger.DradarelQuestion dradarelQuestion)
        {
            try
            {
                UploadQuestionWindow window = new UploadQuestionWindow()
                {
                    Owner = Application.Current.MainWindow,
                };
                // The result must exist before ShowDialog, because the completion and cancel
                // handlers write into it.
                window._ret = new UploadResult()
                {
                    Moved = false,
                    Suc = false,
                };
                window._dradarelQuestion = dradarelQuestion;
                window.ShowDialog();
                // Read after the dialog closes; Suc stays false unless the completion handler saw
                // success.
                return window._ret;
            }
            catch (Exception e )
            {
                Toaster.Toast("出现异常：" + e.Message);
                VeldaRel.Log.LogHelper.WriteException(e);
                // A fresh result is returned, since the window may not exist when the exception is
                // caught.
                return new UploadResult () { Suc = false };
            }
        }

        /// <summary>
        /// 取消。
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The uploader is cancelled and the window closed at once; the result is marked failed
            // here rather than through a completion event.
            this._uploader.Cancel();
            this._ret.Suc = false;
            Close();
        }

        /// <summary>
        /// 上传试题。
        /// </summary>
        private void UploadQuestion(Bridger.DradarelQuestion dradarelQuestion)
        {
            _uploader.Upload(dradarelQuestion);
        }

        /// <summary>
        /// 显示文字。 
        /// </summary>
        private void ShowPublishText(string message)
        {
            this.HintTextBlock.Text = message;
        }
    }

    /// <summary>
    /// Plain result holder returned by Upload; Suc reports success, and Moved is false when Upload
    /// creates it.
    /// </summary>
    public class UploadResult
    {
        public bool Suc;
        public bool Moved;
        public string Guid;
    }
}

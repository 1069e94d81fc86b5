/*
 * Shows a modal dialog where a teacher picks any file, gives it a validated display name and
 * uploads it through AttatchmentUploader, then returns the outcome to the caller as an
 * UploadAttatchmentResult. The static Show creates the window with a fresh result object, blocks
 * in ShowDialog and returns that object once the window closes. OnOk checks the name and path,
 * swaps the description panel for the progress panel and starts the upload. The uploader's step,
 * progress and completion events then drive the UI on the dispatcher thread, while two flags keep
 * the name box auto-filled from the chosen file until the user types in it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using VeldaRel.Business.Upload;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Log;
using VeldaRel.Common.Other;
using VeldaRel.Common.Const;

namespace VeldaRel.Views.Teacher.Resource
{
    /// <summary>
    /// Result returned by Show. Suc is true only after the uploader reports success, FileName holds
    /// the name typed in the dialog rather than the path, Md5 comes from the completion event, and
    /// ExtName is the chosen file's extension with its leading dot.
    /// </summary>
    public class UploadAttatchmentResult
    {
        public UploadAttatchmentResult()
        {
        }
        public bool Suc;
        public string FileName;
        public string Md5;
        public string ExtName;
    }

    /// <summary>
    /// UploadAttatchmentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadAttatchmentWindow : Window
    {
        /// <summary>
        /// Assigned by Show's object initializer; the handlers write into it, so they expect the
        /// window to be opened through Show.
        /// </summary>
        private UploadAttatchmentResult _ret;
        private readonly AttatchmentUploader _uploader;
        /// <summary>
        /// _systemChanged is true only while OnSelectFile writes the name box, so the TextChanged
        /// handler can tell those writes from the user's; _userChanged records that the user typed
        /// a name that file selection must not overwrite.
        /// </summary>
        private bool _systemChanged = false;
        private bool _userChanged = false;
        public UploadAttatchmentWindow()
        {
            InitializeComponent();
            _uploader = new AttatchmentUploader();
            _uploader.UploadStep += new UploadStepEventHandle(_uploader_UploadStep);
            _uploader.UploadProgress += new UploadProgressEventHandle(_uploader_UploadProgress);
            _uploader.UploadCompleted += new AttatchmentUploader.UploadCompletedEventHandle(_uploader_UploadCompleted);
            NameTextBox.MaxLength = SiteConst.MaxCourseNameCount;
        }

        /// <summary>
        /// The uploader may raise its events off the UI thread, so each handler checks access and,
        /// when needed, re-posts itself asynchronously to the dispatcher with the same arguments.
        /// </summary>
        private void _uploader_UploadCompleted(AttatchmentUploader.UploadResultType action, string errorMessage,string md5)
        {
            if (Dispatcher.CheckAccess())
            {
                string msg;
                if (action == AttatchmentUploader.UploadResultType.Successed)
                {
                    _ret.Suc = true;
                    _ret.Md5 = md5;
                    msg = "上传成功。";
                    // On success the window closes and the toast has no owner because this window
                    // is going away; failure and cancel keep the dialog open and toast over it.
                    Close();
                    Toaster.Toast(msg);
                }
                else if (action == AttatchmentUploader.UploadResultType.Failed)
                {
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                        msg = errorMessage;
                    else
                        msg = "上传失败。\r\n";
                    Toaster.Toast(this, msg);
                }
                else
                {
                    msg = "上传操作取消。";
                    Toaster.Toast(this, msg);
                }
                // Whatever the outcome, the file panel comes back and the progress panel is
                // hidden, so after a failure or cancel the user can edit and press OK again.
                FileDesBorder.Visibility = Visibility.Visible;
                ProgressGird.Visibility = Visibility.Collapsed;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => { _uploader_UploadCompleted(action, errorMessage, md5); }));
            }
        }

        private void _uploader_UploadProgress(double progress)
        {
            if (Dispatcher.CheckAccess())
            {
                UploadProgressBar.Value = progress;
                // The P format multiplies by 100 and follows the current culture, so progress is
                // read as a fraction: 0.5 shows as fifty percent with two decimals.
                ProgressTextBlock.Text = string.Format("{0:P}", progress);
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => { _uploader_UploadProgress(progress); }));
            }
        }

        private void _uploader_UploadStep(string step)
        {
            if (Dispatcher.CheckAccess())
            {
                HintTextBlock.Text = step;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => { _uploader_UploadStep(step); }));
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public static UploadAttatchmentResult Show()
        {
            try
            {
                // Owner keeps the dialog above the main window, and _ret is created here so the
                // result object exists before any handler writes to it.
                var wnd = new UploadAttatchmentWindow { Owner = Application.Current.MainWindow, _ret = new UploadAttatchmentResult() };
                wnd.ShowDialog();
                return wnd._ret;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                // Any exception while creating or showing the window is toasted and logged, and
                // the caller gets a default result whose Suc is false.
                return new UploadAttatchmentResult();
            }
        }

        #region 事件处理
        private void OnOk(object sender, RoutedEventArgs e)
        {
            string name = NameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                ToastMessage("名称不能为空。");
                return;
            }
            // Count() on a string counts its chars, the same as Length; the box's MaxLength limits
            // typing, and this rechecks the trimmed text.
            if (name.Count() > SiteConst.MaxCourseNameCount)
            {
                ToastMessage("名称长度超过限制。");
                return;
            }

            if (!FunConst.CheckPlanDesignNameValid(name))
            {
                ToastMessage("名称只能是英文、中文、数字及\"_\"组成。");
                return;
            }

            string fileName = FileTextBlock.Text.Trim();
            if (string.IsNullOrWhiteSpace(fileName))
            {
                ToastMessage("请选择要上传的文件。");
                return;
            }
            if (!File.Exists(fileName))
            {
                ToastMessage("找不到上传的文件。");
                return;
            }
            // The typed name, not the file path, is what goes back in the result.
            _ret.FileName = name;

            FileDesBorder.Visibility = Visibility.Collapsed;
            ProgressGird.Visibility = Visibility.Visible;

            _uploader.Upload(name, fileName);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _ret.Suc = false;
            Close();
        }

        private void OnCancelUpload(object sender, RoutedEventArgs e)
        {
            // Only asks the uploader to stop; the panels are reset when the completion handler
            // later reports the cancel.
            _uploader.CancelUpload();
        }
        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            try
            {
                string fullFileName = FileFilterDialog.OpenPlan("选择文件", "所有文件|*.*");
                if (!string.IsNullOrWhiteSpace(fullFileName))
                {
                    FileTextBlock.Text = fullFileName;
                    // GetExtension keeps the dot, so report.pdf gives .pdf.
                    _ret.ExtName = System.IO.Path.GetExtension(fullFileName);

                    // Fills the name from the file, e.g. report.pdf gives report, unless the user
                    // typed one; the flag around the assignment stops the resulting TextChanged
                    // from counting it as a user edit.
                    if (!_userChanged)
                    {
                        string fileName = System.IO.Path.GetFileNameWithoutExtension(fullFileName);

                        _systemChanged = true;
                        NameTextBox.Text = fileName;
                        _systemChanged = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the dialog stays as it was.
                LogHelper.Write(ex);
            }
        }

        private void NameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_systemChanged)
            {
                _userChanged = true;
            }

            // Clearing the box hands the name back to file selection, so the next chosen file
            // fills it again.
            if (!NameTextBox.Text.Any())
            {
                _userChanged = false;
            }
            // Uses the untrimmed length; with a limit of 30 and 12 characters typed, the label
            // says 18 remain.
            int remainCount = SiteConst.MaxCourseNameCount - NameTextBox.Text.Length;
            RemainCountTextBlock.Text = "还能输入" + remainCount + "字";
        }


        #endregion

        #region 辅助函数
        private void ToastMessage(string msg)
        {
            Toaster.Toast(this, msg);
        }
        #endregion
    }
}

/*
 * Shows a modal dialog for uploading either a plan or a design file, chosen by the isPlan flag
 * passed to Show, together with a name and a course category. On load it pre-selects the teacher's
 * default category, copies it into the window's category and writes the IDs back to the user
 * configuration. OnOk validates the name, the category, the file's existence and its size, then
 * hands everything to PlanDesignUploader. The uploader's step, progress and completion events
 * update the window on the dispatcher thread, and Show returns a flag that OnOk and success set
 * and OnCancel clears.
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
using VeldaRel.Views.Common.Category;
using VeldaRel.Common.Other;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Config;

namespace VeldaRel.Views.Teacher.Resource
{
    /// <summary>
    /// UploadPlanDesignWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadPlanDesignWindow : Window
    {
        private readonly PlanDesignUploader _uploader;
        /// <summary>
        /// Lets the Loaded handler run its setup once, even if WPF raises Loaded again.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Value returned by Show; written by OnOk, the success handler and OnCancel.
        /// </summary>
        private bool _ret = false;
        private bool _isPlan = false;
        private bool _systemChanged = false;
        private bool _userChanged = false;
        /// <summary>
        /// Holds the selected stage, grade and subject; an ID of zero means that level is not
        /// chosen and blocks OnOk.
        /// </summary>
        private CourseCategory _category = new CourseCategory();

        public UploadPlanDesignWindow()
        {
            InitializeComponent();
            _uploader = new PlanDesignUploader();
            _userChanged = false;

            _uploader.UploadStep += new UploadStepEventHandle(_uploader_UploadStep);
            _uploader.UploadProgress += new UploadProgressEventHandle(_uploader_UploadProgress);
            _uploader.UploadPlanDesignCompleted += new UploadPlanDesignCompletedEventHandle(_uploader_UploadPlanDesignCompleted);
            NameTextBox.MaxLength = SiteConst.MaxCourseNameCount;

            // The default category is applied on Loaded rather than here, so it runs after Show's
            // object initializer has replaced _category with a fresh instance.
            Loaded += new RoutedEventHandler(UploadPlanDesignWindow_Loaded);
        }

        private void UploadPlanDesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) return;
            _loaded = true;

            AutoSetCourseCategory();
        }

        /// <summary>
        /// Same thread rule as the other handlers: off the UI thread the call is re-posted through
        /// BeginInvoke with the same arguments.
        /// </summary>
        private void _uploader_UploadPlanDesignCompleted(UploadPlanResultType action, string errorMessage)
        {
            if (Dispatcher.CheckAccess())
            {
                string msg;
                if (action == UploadPlanResultType.Successed)
                {
                    _ret = true;
                    msg = "上传成功。";
                    // On success the dialog closes and the toast has no owner; failure and cancel
                    // toast over the still-open dialog.
                    Close();
                    Toaster.Toast(msg);
                }
                else if (action == UploadPlanResultType.Failed)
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
                // The file panel returns and progress hides after every outcome, letting the user
                // change something and retry.
                FileDesBorder.Visibility = Visibility.Visible;
                ProgressGird.Visibility = Visibility.Collapsed;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => { _uploader_UploadPlanDesignCompleted( action,errorMessage); }));
            }
        }

        private void _uploader_UploadProgress(double progress)
        {
            if (Dispatcher.CheckAccess())
            {
                UploadProgressBar.Value = progress;
                // Progress is read as a fraction: 0.25 is shown by the P format as twenty-five
                // percent with two decimals, per the current culture.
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

        public static bool Show(bool isPlan)
        {
            try
            {
                // The initializer runs after the constructor and before ShowDialog, so _isPlan is
                // set before any file dialog opens and Loaded fills the new category.
                var wnd = new UploadPlanDesignWindow { Owner = Application.Current.MainWindow, _isPlan=isPlan, _category = new CourseCategory() };
                wnd.ShowDialog();
                return wnd._ret;
            }
            catch (Exception ex)
            {
                // Any exception is toasted and logged, and the caller sees false.
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return false;
			}
        }
        #region 事件处理

        /// <summary>
        /// 自动设置教师默认设置
        /// </summary>
        private void AutoSetCourseCategory()
        {
            // Only a result with Suc set is applied; otherwise every ID stays zero and the user
            // must pick a category through OnFilter before OnOk accepts.
            CourseCategory cc = CourseCategorySetHelper.GetCategory();
            if (cc.Suc)
            {
                SetCategory(cc);
                // Stores the same IDs again as the teacher's last category; a category picked
                // through OnFilter is not saved this way.
                SaveTeacherCategory(cc.StageId, cc.GradeId, cc.SubjectId);
            }
        }

        /// <summary>
        /// Copies field by field into the existing _category instead of keeping the passed object,
        /// and shows the category's own CategoryDes text.
        /// </summary>
        private void SetCategory(CourseCategory category)
        {
            _category.StageId = category.StageId;
            _category.GradeId = category.GradeId;
            _category.SubjectId = category.SubjectId;
            _category.StageName = category.StageName;
            _category.GradeName = category.GradeName;
            _category.SubjectName = category.SubjectName;

            CourseCategoryTextBlock.Text = category.CategoryDes;
        }

        private void SaveTeacherCategory(int stageId, int gradeId, int subjectId)
        {
            UserConfigInfos.Instance().StageId = stageId;
            UserConfigInfos.Instance().GradeId = gradeId;
            UserConfigInfos.Instance().SubjectId = subjectId;

            // The three IDs are set on the shared UserConfigInfos instance first, then
            // SaveTeacherLastCategory persists them.
            UserConfigInfos.Instance().SaveTeacherLastCategory();
        }
        private void OnOk(object sender, RoutedEventArgs e)
        {
            string name = NameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                ToastMessage("名称不能为空。");
                return;
            }
            // Count() equals Length for a string; this rechecks the trimmed name against the same
            // limit the box's MaxLength enforces.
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

            // All three IDs must be non-zero, so a partly chosen category is rejected.
            if (_category.StageId == 0 || _category.GradeId == 0 || _category.SubjectId == 0)
            {
                ToastMessage("请选择分类。");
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
            // Reading the size can throw, e.g. if the file is removed or becomes inaccessible
            // after the Exists check; the exception text is toasted and no upload starts.
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                // FileInfo.Length is in bytes and is compared with SiteConst.MaxPlanFileLength.
                if (fileInfo.Length > SiteConst.MaxPlanFileLength)
                {
                    ToastMessage("上传的文件不能超过2MB。");
                    return;
                }
            }
            catch (Exception ex)
            {
                ToastMessage("检查文件大小时出现异常。" + ex.Message);
                return;
            }

            // Sets the value Show will return; of the code here, only OnCancel sets it back to
            // false.
            _ret = true;

            FileDesBorder.Visibility = Visibility.Collapsed;
            ProgressGird.Visibility = Visibility.Visible;

            // _category is passed as the object itself, holding whatever SetCategory or OnFilter
            // last put there.
            _uploader.Upload( _isPlan, name, _category, fileName);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _ret = false;
            Close();
        }

        private void OnCancelUpload(object sender, RoutedEventArgs e)
        {
            // Only asks the uploader to stop; the panels reset when the completion handler reports
            // the cancel.
            _uploader.CancelUpload();
        }

        private void OnFilter(object sender, RoutedEventArgs e)
        {
            // Opens the picker with the current IDs as its starting selection; on Suc the returned
            // object replaces _category outright, and the label joins the stage, grade and subject
            // names with no separator.
            CourseCategory category = CategorySelectionWindow.Show(this, _category.StageId, _category.GradeId, _category.SubjectId);
            if (category.Suc)
            {
                CourseCategoryTextBlock.Text = category.StageName + category.GradeName + category.SubjectName;
                _category = category;
            }
        }

        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            try
            {
                // _isPlan picks the open dialog and its title; both filters allow any file type.
                string fullFileName = _isPlan ?
                    FileFilterDialog.OpenPlan("选择学案", "所有文件|*.*") :
                    FileFilterDialog.OpenDesign("选择教学设计", "所有文件|*.*");
                if (!string.IsNullOrWhiteSpace(fullFileName))
                {
                    FileTextBlock.Text = fullFileName;
                    // Fills the name from the file, e.g. lesson1.docx gives lesson1, unless the
                    // user typed one; the flag keeps this write from counting as a user edit.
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
                LogHelper.Write(ex);
            }
        }

        private void NameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_systemChanged)
            {
                _userChanged = true;
            }

            // Clearing the box lets the next file selection fill the name again.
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

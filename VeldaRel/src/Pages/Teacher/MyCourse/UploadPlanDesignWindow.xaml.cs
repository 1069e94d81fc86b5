/*
 * Runs a modal dialog for uploading one lesson plan or one teaching design file under a stage,
 * grade and subject category. The isPlan argument to Show picks which, and it steers both the file
 * dialog and the upload call. Before the dialog appears, Show tries to preset the category from
 * the teacher's saved choice, and otherwise from a linkage list holding just one stage, grade and
 * subject. OnOk validates the name, category and file and passes them to a PlanDesignUploader
 * whose events drive the progress view and completion. The name box auto-fills from the picked
 * file until the user types, which two flags track.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Log;
using VeldaRel.Bridger;
using Microsoft.Win32;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Pages.Common;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    public partial class UploadPlanDesignWindow
    {
        private readonly PlanDesignUploader _uploader;
        /// <summary>
        /// _ret is what Show returns. It becomes true once OnOk's checks pass and again on a
        /// successful upload, and OnCancel sets it false.
        /// </summary>
        private bool _ret;
        private bool _isPlan;

        /// <summary>
        /// _category is replaced by Show, filled by a preset or replaced wholesale by the picker in
        /// OnFilter. OnOk rejects it while any of its three ids is 0.
        /// </summary>
        private CourseCategory _category = new CourseCategory();

        private bool _systemChanged = false;
        private bool _userChanged = false;

        public UploadPlanDesignWindow()
        {
            InitializeComponent();
            _uploader = new PlanDesignUploader();
            _uploader.UploadStep += _uploader_UploadStep;
            _uploader.UploadProgress += _uploader_UploadProgress;
            _uploader.UploadPlanDesignCompleted += _uploader_UploadPlanDesignCompleted;
        }

        /// <summary>
        /// Success closes the window and then toasts without an owner. Failed shows the uploader's
        /// message or a generic one, and any other result counts as cancellation. In every case the
        /// file panel is restored so the user can retry.
        /// </summary>
        private void _uploader_UploadPlanDesignCompleted(UploadPlanResultType action, string errorMessage)
        {
            String info;
            if (action == UploadPlanResultType.Successed)
            {
                _ret = true;
                info = "上传成功。";
                Close();
                Toaster.Toast(info, null, false, 0, 0, PlacementMode.Center, 2000);
            }
            else if (action == UploadPlanResultType.Failed)
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                    info = string.Format("{0}", errorMessage);
                else
                    info = "上传失败。\r\n";
                Toaster.Toast(this, info, false, 0, 0, PlacementMode.Center, 2000);
            }
            else
            {
                info = "上传操作取消。";
                Toaster.Toast(this, info, false, 0, 0, PlacementMode.Center, 2000);
            }
            FileDesBorder.Visibility = Visibility.Visible;
            ProgressGird.Visibility = Visibility.Collapsed;
        }

        void _uploader_UploadProgress(double progress)
        {
            UploadProgressBar.Value = progress;
            // The P format multiplies by 100, so a progress of 0.25 reads 25.00 % (spacing depends
            // on culture).
            ProgressTextBlock.Text = string.Format("{0:P}", progress);
        }

        void _uploader_UploadStep(string step)
        {
            HintTextBlock.Text = step;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The category preset runs after _isPlan is set but before ShowDialog, so the dialog opens
        /// with the category already displayed. Exceptions during setup or display are toasted,
        /// logged and reported as false.
        /// </summary>
        public static bool Show(bool isPlan)
        {
            try
            {
                var win = new UploadPlanDesignWindow
                {
                    Owner = Application.Current.MainWindow,
                    _isPlan = isPlan
                };
                win._category = new CourseCategory();
                win.AutoSetCourseCategory();
                win.ShowDialog();
                return win._ret;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the teacher's saved stage, grade and subject from user config and accepts them
        /// only if the linkage list still contains that path. Each of these returns false so the
        /// caller can fall back: a saved stage id of 0, a missing or empty list, no grades under
        /// the stage, no subjects under the grade, or an absent subject.
        /// </summary>
        private bool AutoSetLastCategory()
        {
            var stageId = App.UserConfigInfos ().StageId;
            if (stageId == 0)
            {
                return false;
            }

            var stgeModels = PublicBusiness.StageGradeSubjectLinkageList;
            if (stgeModels == null)
            {
                return false;
            }
            if (stgeModels.Count <= 0)
            {
                return false;
            }

            var gradeModels = stgeModels.Where(t => t.SchoolStageId == stageId).ToList();
            IList<GradeFilterModel> gradeModel2s = null;
            // When several stage entries share the id, the loop keeps the GradeList of the last
            // one; the subject loop below works the same way.
            foreach (var gradeModel in gradeModels)
            {
                gradeModel2s = gradeModel.GradeList;
            }
            if (gradeModel2s == null || gradeModel2s.Count == 0)
            {
                return false;
            }

            var gradeId = App.UserConfigInfos().GradeId;
            var subjectModels = gradeModel2s.Where(t => t.GradeId == gradeId).ToList();
            IList<SubjectFilterModel> subjectModel2s = null;
            foreach (var subjectModel in subjectModels)
            {
                subjectModel2s = subjectModel.SubjectList;
            }
            if (subjectModel2s == null || subjectModel2s.Count == 0)
            {
                return false;
            }

            var subjectId = App.UserConfigInfos().SubjectId;
            var b = false;
            // The loop only records whether any subject matches the saved id; the matched entries
            // themselves are not used.
            foreach (var subjectModel2 in subjectModel2s.Where(t => t.SubjectId == subjectId).ToList())
            {
                b = true;
            }

            if (!b)
            {
                return false;
            }

            // This path does not call SaveTeacherCategory, because the config already holds these
            // ids.
            SetCategory(stageId, gradeId, subjectId);

            return true;
        }

        /// <summary>
        /// Falls back to a default only when the list has exactly one stage holding exactly one
        /// grade holding exactly one subject. For example, one stage with one grade and two
        /// subjects stops at the subject count and leaves the category for the user to choose. A
        /// default found this way is also saved as the teacher's last category.
        /// </summary>
        private void AutoSetCourseCategory()
        {
            if (!AutoSetLastCategory())
            {
                var stgeModels = PublicBusiness.StageGradeSubjectLinkageList;
                if (stgeModels == null)
                {
                    return;
                }
                if (stgeModels.Count != 1)
                {
                    return;
                }
                var gradeModels = stgeModels[0].GradeList;
                if (gradeModels == null)
                {
                    return;
                }
                if (gradeModels.Count != 1)
                {
                    return;
                }
                var subjectModels = gradeModels[0].SubjectList;
                if (subjectModels == null)
                {
                    return;
                }
                if (subjectModels.Count != 1)
                {
                    return;
                }

                var stageId = stgeModels[0].SchoolStageId;
                var gradeId = gradeModels[0].GradeId;
                var subjectId = subjectModels[0].SubjectId;
                SetCategory(stgeModels[0].SchoolStageId, gradeModels[0].GradeId,
                            subjectModels[0].SubjectId);
                SaveTeacherCategory(stageId, gradeId, subjectId);
            }
        }

        /// <summary>
        /// Stores the ids, looks up their names through PublicBusiness and shows the three names
        /// joined with no separator.
        /// </summary>
        private void SetCategory(int stageId, int gradeId, int subjectId)
        {
            _category.StageId = stageId;
            _category.GradeId = gradeId;
            _category.SubjectId = subjectId;
            var stageName = PublicBusiness.GetStageName(stageId);
            var gradeName = PublicBusiness.GetGradeName(gradeId);
            var subjectName = PublicBusiness.GetSubjectName(subjectId);
            _category.StageName = stageName;
            _category.GradeName = gradeName;
            _category.SubjectName = subjectName;
            CourseCategoryTextBlock.Text = stageName + gradeName + subjectName;
        }

        /// <summary>
        /// Writes the three ids into the object returned by App.UserConfigInfos and then calls
        /// SaveTeacherLastCategory. These are the values AutoSetLastCategory reads back on a later
        /// Show.
        /// </summary>
        private void SaveTeacherCategory(int stageId, int gradeId, int subjectId)
        {
            App.UserConfigInfos ().StageId = stageId;
            App.UserConfigInfos ().GradeId = gradeId;
            App.UserConfigInfos ().SubjectId = subjectId;
            App.UserConfigInfos ().SaveTeacherLastCategory ();
        }

        /// <summary>
        /// The checks run in order, and each failure toasts and returns. The name must be
        /// non-empty, within MaxCourseNameCount after trimming and made of allowed characters. All
        /// three category ids must be non-zero. The file must be chosen, exist and be no larger
        /// than MaxPlanFileLength.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            var name = NameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                ToastMessage("名称不能为空。");
                return;
            }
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

            if (_category.StageId == 0 || _category.GradeId == 0 ||
                 _category.SubjectId == 0)
            {
                ToastMessage("请选择分类。");
                return;
            }

            var fileName = FileTextBlock.Text.Trim();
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

            // FileInfo.Length can throw, for example if the file vanished after the existence
            // check; the catch keeps that a toast.
            try
            {
                var file = new FileInfo(fileName);
                if (file.Length > SiteConst.MaxPlanFileLength)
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

            _ret = true;

            FileDesBorder.Visibility = Visibility.Collapsed;
            ProgressGird.Visibility = Visibility.Visible;
            
            // _isPlan tells the uploader which kind of document this is, and the category selected
            // at this moment goes with it.
            _uploader.Upload(_isPlan, name, _category, fileName);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _ret = false;
            Close();
        }

        private void OnCancelUpload(object sender, RoutedEventArgs e)
        {
            _uploader.CancelUpload();
        }

        /// <summary>
        /// Opens the picker with the current ids preselected; a pick whose Suc is false keeps the
        /// old category. A picked category replaces _category and the text but is not saved to user
        /// config here.
        /// </summary>
        private void OnFilter(object sender, RoutedEventArgs e)
        {
            var category = CategorySelectionWindow.Show(this, _category.StageId, _category.GradeId,
               _category.SubjectId);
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
                // _isPlan chooses between the plan and design dialogs, each with its own title;
                // both accept any file type.
                var fileName = _isPlan ? FileFilterDialog.OpenPlan("选择学案", "所有文件|*.*") : FileFilterDialog.OpenDesign("选择教学设计", "所有文件|*.*");


                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    FileTextBlock.Text = fileName;

                    // The name is auto-filled only while the user has not typed one, and the flag
                    // pair keeps this write from counting as typing.
                    if(_userChanged==false){
                 var newName = Path.GetFileNameWithoutExtension(fileName);
                  _systemChanged = true;
                  NameTextBox.Text = newName; 
                  _systemChanged=false;
               }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(ex);
            }
        }

        private void NameTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

          

           
            // Typing sets _userChanged, and an empty box resets it so the next file pick fills in
            // the name again.
            if (_systemChanged == false)
            {
                _userChanged = true;
            }

            if (NameTextBox.Text.Any() == false)
            {
                _userChanged = false;
            }
            
            
            // The untrimmed length is counted, and a negative remainder turns the box and counter
            // red. Were the limit 30, 31 characters would show 还能输入-1字.
            var remainCount = SiteConst.MaxCourseNameCount - NameTextBox.Text.Length;
            RemainCountTextBlock.Text = "还能输入" + remainCount + "字";
            if (remainCount >= 0)
            {
                NameTextBox.Foreground = new SolidColorBrush(new Color {A = 255, R = 99, G = 99, B = 99});
                RemainCountTextBlock.Foreground =  new SolidColorBrush(new Color {A = 255, R = 99, G = 99, B = 99});
            }
            else
            {
                NameTextBox.Foreground = new SolidColorBrush(Colors.Red);
                RemainCountTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        private void ToastMessage(string msg)
        {
        Toaster.Toast(this, msg, false, 0, 0, PlacementMode.Center, 2000);
        }
    }
}

/*
 * Lets a teacher name, categorize, tag, save, save-as, upload or publish a course, then hands
 * control back through the Complete event. Config must run before any button is used, because it
 * stores the source type, entry type, recorder and publish info that every handler reads, and it
 * sets which buttons show. Saving runs CheckSaveOrPublish and then SaveCourseInfo, which writes
 * the name and category into the course, saves it and raises UpdateCourseInfo. Upload and publish
 * go through PublishCourse, a confirmation prompt, a local save and HandlePublish into
 * CourseUploader. The uploader's step, progress and completion events then drive the overlay grid
 * and, on success, UpdateClassList and Complete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Log;
using VeldaRel.Control;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Pages.Common;


namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// PublishCourseControl.xaml 的交互逻辑
    /// </summary>
    public partial class PublishCourseControl : UserControl
    {
        /// <summary>
        /// Result codes where NoError is zero and each failure has its own negative value.
        /// </summary>
        public enum PublishError
        {
            NoError                     = 0,
            GetCheckInfoFailed          = -1,
            UploadCourseFailed          = -2,
            SaveCourseInfoFailed        = -3,
            AddOrUpdateCourseFailed     = -4,
            UpdateCourseInfoFailed      = -5,
            UploadQuestionFailed        = -6,
            UpdateCourseToClassFailed   = -7,
            Exception                   = -8
        };

        /// <summary>
        /// Outcome of validation and save steps. HandleError turns most values into a toast, and a
        /// value it has no case for, such as NoError, shows nothing.
        /// </summary>
        public enum CheckError
        {
            NoError                     = 0,
            NotName                     = -1,
            NotPublishClass             = -2,
            SaveCourseInfoFailded       = -3,
            SaveCourseFailded           = -4,
            AppendCourseFailed          = -5,
            NameCountFailed             = -6,
            NotValidClassification      = -7,
            NotValidSubject             = -8,
        }

        /// <summary>
        /// Sets how strict CheckSaveOrPublish is: Save checks only the name, Upload also needs a
        /// full category, and Publish also needs at least one class.
        /// </summary>
        public enum CourseOperateAction
        {
            Save,
            Upload,
            Publish
        }

        /// <summary>
        /// Set as DataContext in the constructor; holds the selected publish classes and the tag
        /// items shown by the view.
        /// </summary>
        private readonly WholePublishClassListViewModel _classListViewModel = new WholePublishClassListViewModel();
        /// <summary>
        /// These three hold the filter last chosen in the class picker and are passed back on the
        /// next open so it reopens with that filter; they start at zero.
        /// </summary>
        private int _schoolId;
        private int _stageId;
        private int _gradeId;
        private readonly CourseUploader _courseUploader;
        /// <summary>
        /// Highest progress shown so far, used to drop reports that would move the bar backwards.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Set by Config and cleared by DoComplete; SaveCourseInfo only saves the recorder while
        /// this is non-null.
        /// </summary>
        private DradarelRecorder _recorder;
        private CourseSourceType _sourceType;
        private IntoPublishType _intoType;
        /// <summary>
        /// Shared by nearly every handler and dereferenced without checks, so Config must have set
        /// it first.
        /// </summary>
        private CourseAboutPublishInfo _publishInfo;
        #region Public Method

        /// <summary>
        /// Passes subscriptions straight through to the uploader, so outside listeners get the same
        /// notification that the constructor's own handler receives.
        /// </summary>
        public event MoveCourseFromAssociateCourseManagerNotifyEventHandle MoveCourseFromAssociateCourseManagerNotify
        {
            add
            {
                if (_courseUploader != null)
                    _courseUploader.MoveCourseFromAssociateCourseManagerNotify += value;
            }
            remove
            {
                if (_courseUploader != null)
                    _courseUploader.MoveCourseFromAssociateCourseManagerNotify -= value;
            }
        }

        /// <summary>
        /// Wires the uploader's events before anything else can start an upload, so step text,
        /// progress and completion always reach this control.
        /// </summary>
        public PublishCourseControl()
        {
            InitializeComponent();
            DataContext = _classListViewModel;
            _courseUploader = new CourseUploader();
            _courseUploader.UploadStep += _courseUploader_UploadStep;
            _courseUploader.UploadProgress += _courseUploader_UploadProgress;
            _courseUploader.UploadCompleted += _courseUploader_UploadCompleted;
            _courseUploader.MoveCourseFromAssociateCourseManagerNotify +=
                _courseUploader_MoveCourseFromAssociateCourseManagerNotify;
        }

        /// <summary>
        /// Swaps the course in _publishInfo for the local manager's entry with this guid, so the
        /// later UpdateClassList and Complete calls carry that object.
        /// </summary>
        private void _courseUploader_MoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            _publishInfo.Course = App.LocalDradarelCourseManager().Find(guid);
        }

        private void _courseUploader_UploadStep(string step)
        {
            ShowPublishText(step);
        }

        /// <summary>
        /// A report is taken if it is near zero, which acts as a reset, or strictly above the last
        /// one. With 0.4 shown, 0.35 is ignored and 0.5 is shown. Format P multiplies by 100, so
        /// 0.5 appears as 50.00 percent in the current culture's style.
        /// </summary>
        void _courseUploader_UploadProgress(double progress)
        {
            if (Math.Abs(progress) < SiteConst.Tolerance || progress > _progress)
            {
                _progress = progress;
                ProgressBar.Value = progress;
                ProgressTextBlock.Text = string.Format("{0:P}", progress);
            }
        }

        /// <summary>
        /// On Published or Completed it raises UpdateClassList with the current class count, toasts
        /// and completes without resuming. On Failed, class-publish errors get a modal box and
        /// other errors a toast. The overlay is hidden for every result.
        /// </summary>
        void _courseUploader_UploadCompleted(UploadResultType result, string errorMessage, UploadPartType type)
        {
            if (result == UploadResultType.Published || result == UploadResultType.Completed)
            {
                // The course is passed by ref, so a subscriber can replace _publishInfo.Course
                // before DoComplete hands it on.
                OnUpdateClassList(_sourceType, ref _publishInfo.Course, _publishInfo.CourseId, _intoType, _classListViewModel.Items.Count);
                Toaster.Toast(result == UploadResultType.Published ? "发布成功" : "上传成功");
                DoComplete(false);
            }
            else if (result == UploadResultType.Failed)
            {
                if (type == UploadPartType.PublishClass)
                {
                    System.Windows.MessageBox.Show(
                        System.Windows.Application.Current.MainWindow,
                        errorMessage,
                        "提示",
                        System.Windows.MessageBoxButton.OK);
                }
                else
                {
                    Toaster.Toast(errorMessage);
                }
            }

            ShowPublishGrid(false);
        }

        /// <summary>
        /// Teachers get publish, upload, category and class selection; others have these disabled
        /// or collapsed. Config also sets GiveupButton, so whichever of the two runs last decides
        /// its visibility.
        /// </summary>
        public void SetTeacherPublish(bool isTeacher, bool isRecorder)
        {
            if (isTeacher)
            {
                PublishButton.IsEnabled = true;

                SubjectNameTextBlock.Visibility = Visibility.Visible;
                CourseCategoryGrid.Visibility = Visibility.Visible;
                FilterButton.Visibility = Visibility.Visible;
                PublishClassListGrid.Visibility = Visibility.Visible;
                UploadButton.IsEnabled = true;
            }
            else
            {
                PublishButton.IsEnabled = false;

                SubjectNameTextBlock.Visibility = Visibility.Collapsed;
                CourseCategoryGrid.Visibility = Visibility.Collapsed;
                FilterButton.Visibility = Visibility.Collapsed;
                PublishClassListGrid.Visibility = Visibility.Collapsed;
                UploadButton.IsEnabled = false;
            }

            SetGiveupButtonVisible(isRecorder);
        }


        /// <summary>
        /// Stores the shared state, fills the name and category, and picks button visibility from
        /// the source type and entry type. It then reloads the fixed class list and the tags from
        /// the info.
        /// </summary>
        public void Config(CourseSourceType type, DradarelRecorder recorder, IntoPublishType intoType, CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> classList)
        {
            ((App)App.Current).DoResetScrollViewerPos();

            _sourceType = type;
            _intoType = intoType;
            _recorder = recorder;
            _publishInfo = info;

            // Category text is the stage, grade and subject names joined with no separator.
            CourseNameTextBox.Text = _publishInfo.CourseName;
            CourseCategoryTextBlock.Text = _publishInfo.StageName + _publishInfo.GradeName + _publishInfo.SubjectName;

            // Only the back button's label depends on the entry type here; what happens on click
            // is up to the Complete subscriber.
            if (intoType == IntoPublishType.NewDradarel || intoType == IntoPublishType.EditDradarel)
            {
                GobackButton.Content = "返回录制";
            }
            else if (intoType == IntoPublishType.NewHomework)
            {
                GobackButton.Content = "继续出题";
            }
            else
            {
                GobackButton.Content = "返回";
            }

            // Non-local courses get a read-only name and no save, filter, tag or give-up buttons;
            // only go back and save-as stay.
            if (_sourceType != CourseSourceType.Local)
            {
                RemainCountTextBlock.Visibility = Visibility.Collapsed;
                CourseNameTextBox.IsEnabled = false;
                FilterButton.Visibility = Visibility.Collapsed;
                SaveButton.Visibility = Visibility.Collapsed;
                BottonGrid.Visibility = Visibility.Collapsed;
                GobackButton.Visibility = Visibility.Visible;
                SaveAsButton.Visibility = Visibility.Visible;

                GiveupButton.Visibility = Visibility.Collapsed;

                AddTagButton.Visibility = Visibility.Collapsed;
                DeleteTagButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                //备课里设置过上一次科目，这里不自动设置
                if (_publishInfo.StageId == 0 ||
                    _publishInfo.GradeId == 0 ||
                    _publishInfo.SubjectId == 0)
                {
                    // Runs only when one of the three ids is zero, so a category that is already
                    // complete is never overwritten here.
                    AutoSetCourseCategory();
                }
                // Runs even after an auto-set; if the stage and grade pair is not valid, the
                // category is cleared and must be chosen again before upload or publish can pass.
                CheckCourseCategoryValid(_publishInfo.StageId, _publishInfo.GradeId);

                RemainCountTextBlock.Visibility = Visibility.Visible;

                CourseNameTextBox.IsEnabled = true;
                FilterButton.Visibility = Visibility.Visible;
                SaveButton.Visibility = Visibility.Visible;
                BottonGrid.Visibility = Visibility.Visible;
                GobackButton.Visibility = Visibility.Visible;
                SaveAsButton.Visibility = Visibility.Visible;

                GiveupButton.Visibility = Visibility.Visible;

                AddTagButton.Visibility = Visibility.Visible;
                DeleteTagButton.Visibility = Visibility.Visible;
                // Adjusts the local defaults set above for each entry type; a type with no case
                // keeps those defaults.
                switch (intoType)
                {
                    case IntoPublishType.NewDradarel:
                        GiveupButton.Visibility = Visibility.Visible;
                        SaveAsButton.Visibility = Visibility.Collapsed;
                        break;

                    case IntoPublishType.EditDradarel:
                        GiveupButton.Visibility = Visibility.Visible;
                        break;

                    case IntoPublishType.Publish:
                        GiveupButton.Visibility = Visibility.Collapsed;
                        break;

                    case IntoPublishType.ImportVideo:
                        GobackButton.Visibility = Visibility.Collapsed;
                        SaveAsButton.Visibility = Visibility.Collapsed;
                        GiveupButton.Visibility = Visibility.Visible;
                        break;

                    case IntoPublishType.NewHomework:
                        GiveupButton.Visibility = Visibility.Visible;
                        SaveAsButton.Visibility = Visibility.Collapsed;
                        break;

                    case IntoPublishType.EditHomeword:
                        GiveupButton.Visibility = Visibility.Collapsed;
                        SaveAsButton.Visibility = Visibility.Collapsed;
                        break;
                }
            }

            // Reset runs before the new classes and tags are added, so each Config starts from the
            // reset state.
            _classListViewModel.Reset();

            // A null or empty list adds no fixed classes. Otherwise each entry is copied field by
            // field into a ClassInfosViewModel.
            if (classList != null && classList.Count > 0)
            {
                ObservableCollection<ClassInfosViewModel> newClassList = new ObservableCollection<ClassInfosViewModel>();
                foreach (PublishClassInfos item in classList)
                {
                    newClassList.Add(new ClassInfosViewModel
                    {
                        Name = item.Name,
                        GradeName = item.GradeName,
                        SchoolStageName = item.SchoolStageName,
                        SchoolName = item.SchoolName,
                        Id = item.Id
                    });
                }
                _classListViewModel.SetFixedClassList(newClassList);
            }

            // The stored tag string is split by FunConst and each piece becomes one CourseTag
            // item.
            var tags = FunConst.StringToTagList(info.Tag);
            foreach (string tag in tags)
            {
                _classListViewModel.TagItems.Add(new CourseTag
                {
                    Tag = tag
                });
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Rebuilds the category saved in user config, walking the linkage list stage, then grade,
        /// then subject. It returns false as soon as a level is missing or empty, and false at once
        /// when the stored stage is zero. If several entries share an id, the last match supplies
        /// the next level.
        /// </summary>
        private bool AutoSetLastCategory()
        {
            int stageId = App.UserConfigInfos().StageId;
            if (stageId == 0) return false;

            IList<StageFilterModel> stageModels = PublicBusiness.StageGradeSubjectLinkageList;
            if (stageModels == null || stageModels.Count <= 0) return false;

            IList<GradeFilterModel> gradeModels = null;
            foreach (
                StageFilterModel stageModel in stageModels.Where(t => t.SchoolStageId == stageId))
            {
                gradeModels = stageModel.GradeList;
            }
            if (gradeModels == null || gradeModels.Count == 0) return false;

            int gradeId = App.UserConfigInfos().GradeId;
            IList<SubjectFilterModel> subjectModels = null;
            foreach (
                GradeFilterModel gradeModel in gradeModels.Where(t => t.GradeId == gradeId))
            {
                subjectModels = gradeModel.SubjectList;
            }
            if (subjectModels == null || subjectModels.Count == 0) return false;

            int subjectId = App.UserConfigInfos().SubjectId;
            bool exist = false;
            foreach (SubjectFilterModel subjectModel in subjectModels.Where(t => t.SubjectId == subjectId))
            {
                exist = true;
            }
            if (!exist) return false;

            SetCategory(stageId, gradeId, subjectId);
            return true;
        }

        /// <summary>
        /// Fills a category only when the linkage list has exactly one stage, with exactly one
        /// grade, with exactly one subject. A count other than one at any level leaves everything
        /// unchanged. The result is also saved as the teacher's last category.
        /// </summary>
        private void AutoSetDefaultCourseCategory()
        {
            IList<StageFilterModel> stageModels = PublicBusiness.StageGradeSubjectLinkageList;
            if (stageModels == null || stageModels.Count != 1) return;

            IList<GradeFilterModel> gradeModels = stageModels[0].GradeList;
            if (gradeModels == null || gradeModels.Count != 1) return;

            IList<SubjectFilterModel> subjectModels = gradeModels[0].SubjectList;
            if (subjectModels == null || subjectModels.Count != 1) return;

            int stageId = stageModels[0].SchoolStageId;
            int gradeId = gradeModels[0].GradeId;
            int subjectId = subjectModels[0].SubjectId;
            SetCategory(stageModels[0].SchoolStageId, gradeModels[0].GradeId, subjectModels[0].SubjectId);
            SaveTeacherCategory(stageId, gradeId, subjectId);
        }

        /// <summary>
        /// The saved last category wins; the single-choice default is tried only if that fails.
        /// </summary>
        private void AutoSetCourseCategory()
        {
            if (AutoSetLastCategory()) return;
            AutoSetDefaultCourseCategory();
        }

        /// <summary>
        /// Only the stage and grade pair is checked. When it fails, all three ids, their names and
        /// the shown text are cleared together, so they never disagree.
        /// </summary>
        private void CheckCourseCategoryValid(int stageId,int gradeId)
        {
            bool isValid = PublicBusiness.IsValidStageGrade(stageId, gradeId);
            if (!isValid)
            {
                _publishInfo.StageId = 0;
                _publishInfo.GradeId = 0;
                _publishInfo.SubjectId = 0;
                _publishInfo.StageName = string.Empty;
                _publishInfo.GradeName = string.Empty;
                _publishInfo.SubjectName = string.Empty;
                CourseCategoryTextBlock.Text = string.Empty;
            }
        }

        /// <summary>
        /// Names come from PublicBusiness lookups and are stored in the info as well as shown, so
        /// SaveCourseInfo later writes matching ids and names.
        /// </summary>
        private void SetCategory(int stageId, int gradeId, int subjectId)
        {
            _publishInfo.StageId = stageId;
            _publishInfo.GradeId = gradeId;
            _publishInfo.SubjectId = subjectId;
            string stageName = PublicBusiness.GetStageName(stageId);
            string gradeName = PublicBusiness.GetGradeName(gradeId);
            string subjectName = PublicBusiness.GetSubjectName(subjectId);
            _publishInfo.StageName = stageName;
            _publishInfo.GradeName = gradeName;
            _publishInfo.SubjectName = subjectName;
            CourseCategoryTextBlock.Text = stageName + gradeName + subjectName;
        }

        /// <summary>
        /// Writes the three ids into user config and persists them, so AutoSetLastCategory can
        /// restore them next time.
        /// </summary>
        private static void SaveTeacherCategory(int stageId, int gradeId, int subjectId)
        {
            App.UserConfigInfos().StageId = stageId;
            App.UserConfigInfos().GradeId = gradeId;
            App.UserConfigInfos().SubjectId = subjectId;
            App.UserConfigInfos().SaveTeacherLastCategory();
        }

        #endregion

        #region Button Action

        /// <summary>
        /// Completes with resumeRecord true; the Complete subscriber decides what resuming means.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            DoComplete(true);
        }

        private void SetGiveupButtonVisible(bool visible)
        {
            GiveupButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// For new recordings, imports and new homework, the course is removed from the local
        /// manager. For every entry type, the temp-saved copy is cleared before completing without
        /// resuming.
        /// </summary>
        private void OnGiveup(object sender, RoutedEventArgs e)
        {
            if (_intoType == IntoPublishType.NewDradarel ||
                _intoType == IntoPublishType.ImportVideo ||
                _intoType == IntoPublishType.NewHomework)
            {
                App.LocalDradarelCourseManager().Remove(_publishInfo.Course);
            }

            ClearTempSaveCourse(_publishInfo.Course.CourseGuid());

            DoComplete(false);
        }

        /// <summary>
        /// Save checks only the name, so a missing category does not block it; on any error the
        /// control stays open with a toast.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            string courseName = CourseNameTextBox.Text;
            CheckError error = CheckSaveOrPublish(CourseOperateAction.Save, courseName);
            if (error == CheckError.NoError)
            {
                error = SaveCourseInfo(_publishInfo.Course, courseName);
            }
            if (error == CheckError.NoError)
            {
                DoComplete(false);
            }
            else
            {
                HandleError(error);
            }
        }

        /// <summary>
        /// Does nothing when no temp copy with this guid exists.
        /// </summary>
        void ClearTempSaveCourse(string guid)
        {
            var tempCourse = App.TempSaveDradarelCourseManager().Find(guid);
            if (tempCourse != null)
            {
                App.TempSaveDradarelCourseManager().Remove(tempCourse);
            }
        }

        /// <summary>
        /// Asks for a new name, validates it, copies the course and saves the copy under that name.
        /// If the copy cannot be made it toasts and stays open. Any exception is logged and
        /// swallowed, leaving the control as it was.
        /// </summary>
        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            try
            {
                string courseName = CourseNameTextBox.Text;
                var message = TextInputWindow.Show(
                    Application.Current.MainWindow,
                    SiteConst.MaxCourseNameCount,
                    "课件名称",
                    courseName,
                    true,
                    true,
                    true);
                if (message.Cancel) return;
                LogHelper.Write("OnSaveAs 1");
                CheckError error = CheckSaveOrPublish(CourseOperateAction.Save, message.Content);
                if (error == CheckError.NoError)
                {
                    LogHelper.Write("OnSaveAs 2");

                    // The new name and category go to the copy only. _publishInfo.Course still
                    // refers to the course that was there before, and that is what DoComplete
                    // passes on.
                    var dradarelCourse = App.LocalDradarelCourseManager().SaveAs(_publishInfo.Course);
                    if (dradarelCourse == null)
                    {
                        ToastMessage("另存为新课件失败.");
                        return;
                    }
                    LogHelper.Write("OnSaveAs 3");
                    // saveAs true makes a recorder save target the copy through _recorder.SaveAs.
                    error = SaveCourseInfo(dradarelCourse, message.Content, true);

                    LogHelper.Write("OnSaveAs 4");
                }
                if (error == CheckError.NoError)
                {
                    DoComplete(false);
                }
                else
                {
                    HandleError(error);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(ex);
            }
        }

        /// <summary>
        /// Same flow as publish, but no class list is required and none is sent.
        /// </summary>
        private void OnSaveAndUpload(object sender, RoutedEventArgs e)
        {
            PublishCourse(false);
        }

        /// <summary>
        /// Every exit path runs through here. Clearing _recorder means any later SaveCourseInfo on
        /// this control skips the recorder step until Config sets it again.
        /// </summary>
        private void DoComplete(bool resumeRecord)
        {
            ((App)App.Current).DoResetScrollViewerPos();

            _recorder = null;
            OnComplete(_intoType, resumeRecord, _publishInfo.Course);
        }

        public event CompletePublishEventHandle Complete;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null call.
        /// </summary>
        protected virtual void OnComplete(IntoPublishType type, bool resumeRecord, DradarelCourse course)
        {
            CompletePublishEventHandle handle = Complete;
            if (handle != null) handle(type, resumeRecord, course);
        }

        #endregion

        #region Filter Course Attribute

        /// <summary>
        /// Cancel leaves everything as it was. On success the shown text, the stored ids and names,
        /// and the user's last category are all updated together.
        /// </summary>
        private void OnFilterCourseAttribute(object sender, RoutedEventArgs e)
        {
            CourseCategory category = CategorySelectionWindow.Show(Application.Current.MainWindow, _publishInfo.StageId, _publishInfo.GradeId, _publishInfo.SubjectId);
            if (category.Suc)
            {
                CourseCategoryTextBlock.Text = category.StageName + category.GradeName + category.SubjectName;
                _publishInfo.StageId = category.StageId;
                _publishInfo.StageName = category.StageName;
                _publishInfo.GradeId = category.GradeId;
                _publishInfo.GradeName = category.GradeName;
                _publishInfo.SubjectId = category.SubjectId;
                _publishInfo.SubjectName = category.SubjectName;
                SaveTeacherCategory(category.StageId, category.GradeId, category.SubjectId);
            }
        }

        #endregion

        #region Publish

        public event UpdateClassListEventHandle UpdateClassList;

        /// <summary>
        /// By ref, so a subscriber may hand back a different course object for the caller to keep.
        /// </summary>
        protected virtual void OnUpdateClassList(
            CourseSourceType sourceType,
            ref DradarelCourse dradarelCourse,
            int courseId,
            IntoPublishType type,
            int count)
        {
            UpdateClassListEventHandle handle = UpdateClassList;
            if (handle != null) handle(sourceType, ref dradarelCourse, courseId, type, count);
        }


        /// <summary>
        /// Opens the picker with the current classes and the last filter. Cancel changes nothing;
        /// otherwise the filter is remembered, the new classes are added and the list scrolls to
        /// the last one.
        /// </summary>
        private void OnSelectPublishClassList(object sender, RoutedEventArgs e)
        {
            ClassListResult result = ClassPublishListWindow.Show(
                _sourceType,
                _publishInfo.Guid, _publishInfo.CourseId,
                _classListViewModel.Items,
                _schoolId,
                _stageId,
                _gradeId);
            if (result.Cancel) return;
            _schoolId = result.SchoolId;
            _stageId = result.StageId;
            _gradeId = result.GradeId;
            _classListViewModel.AddNewClassList(result.Items);
            int count = _classListViewModel.Items.Count;
            if (count > 0)
            {
                ClassListBox.ScrollIntoView(_classListViewModel.Items[count - 1]);
            }
        }

        #endregion

        private void OnPublish(object sender, RoutedEventArgs e)
        {
            PublishCourse(true);
        }

        /// <summary>
        /// Validates, asks for Yes, saves local courses first, then starts the upload. Any answer
        /// other than Yes returns silently. Non-local courses skip the save and go straight to the
        /// upload.
        /// </summary>
        private void PublishCourse(bool isPublish)
        {
            string courseName = CourseNameTextBox.Text;
            CheckError error = CheckSaveOrPublish(isPublish ? CourseOperateAction.Publish : CourseOperateAction.Upload, courseName);
            if (error == CheckError.NoError)
            {
                string message = isPublish ?
                    "是否开始发布课件，发布时请等待。\n确定吗？" :
                    "是否开始上传课件，上传时请等待。\n确定吗？";
                if (MessageBox.Show(
                    Application.Current.MainWindow,
                    message,
                    "提示",
                    MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

                if (_sourceType == CourseSourceType.Local)
                {
                    error = SaveCourseInfo(_publishInfo.Course, courseName);
                }

                if (error == CheckError.NoError)
                {
                    HandlePublish(isPublish);
                }
                else
                {
                    HandleError(error);
                }
            }
            else
            {
                HandleError(error);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: empty name, then name length,
        /// then category, then class list. For example, a blank name with no category gives
        /// NotName. Count() here counts UTF-16 chars.
        /// </summary>
        private CheckError CheckSaveOrPublish(CourseOperateAction action, string courseName)
        {
            CheckError error = CheckError.NoError;
            if (string.IsNullOrWhiteSpace(courseName))
            {
                error = CheckError.NotName;
            }else
            if (courseName.Count() > SiteConst.MaxCourseNameCount)
            {
                error = CheckError.NameCountFailed;
            }else
            if (action == CourseOperateAction.Publish || action == CourseOperateAction.Upload)
            {
                if (_publishInfo.StageId == 0 ||
                    _publishInfo.GradeId == 0 ||
                    _publishInfo.SubjectId == 0)
                {
                    error = CheckError.NotValidClassification;
                }else
                if (action == CourseOperateAction.Publish)
                {
                    if (_classListViewModel.Items == null || _classListViewModel.Items.Count == 0)
                    {
                        error = CheckError.NotPublishClass;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// False when the teacher subject list is null; otherwise true only if some entry has this
        /// id.
        /// </summary>
        private bool IsValidSubject(int subjectId)
        {
            if (PublicBusiness.TeacherSubjectList == null)
            {
                return false;
            }
            return
                PublicBusiness.TeacherSubjectList.Any(
                    t => t.Id == subjectId);
        }

        /// <summary>
        /// Writes name and category into the course's info and saves it; a non-zero result from
        /// SaveCourseInfo counts as failure. The recorder is saved only for recorded lessons
        /// (NewDradarel or EditDradarel) that still have a recorder. If the recorder save fails, the info is
        /// already on disk but UpdateCourseInfo is not raised.
        /// </summary>
        private CheckError SaveCourseInfo(DradarelCourse dradarelCourse, string courseName, bool saveAs = false)
        {
            CheckError error = CheckError.NoError;
            DradarelCourseInfo dradarelCourseInfo = dradarelCourse.CourseInfo();
            dradarelCourseInfo.name = courseName;
            dradarelCourseInfo.study_stage = _publishInfo.StageId;
            dradarelCourseInfo.study_stage_name = _publishInfo.StageName;
            dradarelCourseInfo.grade = _publishInfo.GradeId;
            dradarelCourseInfo.grade_name = _publishInfo.GradeName;
            dradarelCourseInfo.subject_type = _publishInfo.SubjectId;
            dradarelCourseInfo.subject_name = _publishInfo.SubjectName;
            dradarelCourse.SetCourseInfo(dradarelCourseInfo);
            int result = dradarelCourse.SaveCourseInfo();
            if (result != 0)
            {
                LogHelper.Write("保存课件失败，Error:" + result);
                error = CheckError.SaveCourseInfoFailded;
            }
            else
            {
                if ((_intoType == IntoPublishType.NewDradarel || _intoType == IntoPublishType.EditDradarel) &&
                    _recorder != null)
                {
                    if (saveAs)
                    {
                        if (_recorder.SaveAs(dradarelCourse) != 0)
                        {
                            error = CheckError.SaveCourseFailded;
                            return error;
                        }

                        // Reached only after the recorder save returns zero; an early return on
                        // failure keeps the temp copy.
                        ClearTempSaveCourse(dradarelCourse.CourseGuid());
                    }
                    else
                    {
                        if (_recorder.Save() != 0)
                        {
                            error = CheckError.SaveCourseFailded;
                            return error;
                        }
                        
                        ClearTempSaveCourse(dradarelCourse.CourseGuid());
                    }
                }
                
                // The ref points at this method's parameter, so if a subscriber replaces the
                // course, the caller's own reference is not changed.
                OnUpdateCourseInfo(_sourceType, ref dradarelCourse);
            }
            return error;
        }

        /// <summary>
        /// Turns a check or save error into a toast. NotValidSubject names the stage from
        /// _publishInfo.
        /// </summary>
        private void HandleError(CheckError error)
        {
            switch (error)
            {
                case CheckError.NotName:
                    ToastMessage("请填写课件名称。");
                    break;

                case CheckError.NotValidClassification:
                    ToastMessage("请选择分类。");
                    break;

                case CheckError.NotValidSubject:
                    ToastMessage("没有权限发布到" + _publishInfo.StageName + "。");
                    break;

                case CheckError.NotPublishClass:
                    ToastMessage("请选择发布班级。");
                    break;

                case CheckError.SaveCourseInfoFailded:
                    ToastMessage("保存课件信息失败。");
                    break;

                case CheckError.SaveCourseFailded:
                    ToastMessage("保存课件失败。");
                    break;

                case CheckError.AppendCourseFailed:
                    ToastMessage("保存添加本地课件失败。");
                    break;

                case CheckError.NameCountFailed:
                    ToastMessage("课件名称字数不符合要求。");
                    break;
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }


        public event UpdateCourseInfoEventHandle UpdateCourseInfo;

        protected virtual void OnUpdateCourseInfo(CourseSourceType sourceType, ref DradarelCourse course)
        {
            UpdateCourseInfoEventHandle handle = UpdateCourseInfo;
            if (handle != null) handle(sourceType, ref course);
        }

        #region Upload Cancel


        /// <summary>
        /// Shows the uploader's current step text in the overlay.
        /// </summary>
        private void ShowPublishText(string message)
        {
            HintTextBlock.Text = message;
        }

        /// <summary>
        /// Visible while an upload runs; the completion handler hides it again.
        /// </summary>
        private void ShowPublishGrid(bool visible)
        {
            PublishGrid.Visibility = visible
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Stops the uploader and also cancels pending web requests.
        /// </summary>
        private void OnCancelPublish(object sender, RoutedEventArgs e)
        {
            _courseUploader.CancelUpload();
            WebServer.CancelRequests();
        }

        /// <summary>
        /// The overlay is shown before the upload starts. Publish sends the ids of every selected
        /// class; upload sends null, which marks a plain upload.
        /// </summary>
        private void HandlePublish(bool isPublish)
        {
            ShowPublishGrid(true);
            List<int> classIdList = isPublish
                ? _classListViewModel.Items.Select(t => t.Id).ToList()
                : null;
            _courseUploader.UploadCourse(_sourceType, _publishInfo.Course, _publishInfo.CourseId, classIdList);
        }

        #endregion

        /// <summary>
        /// The counter is kept only for local courses, where the name can be edited.
        /// </summary>
        private void CourseNameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_sourceType != CourseSourceType.Local) return;
            SetRemainCount(CourseNameTextBox.Text.Count());
        }

        /// <summary>
        /// Remain can go negative and then shows red. For example, with a limit of 20 and 23
        /// characters typed it reads -3. Saving is blocked separately by CheckSaveOrPublish.
        /// </summary>
        private void SetRemainCount(int usedCount)
        {
            int remain = SiteConst.MaxCourseNameCount - usedCount;
            RemainCountTextBlock.Text = "还可以输入" + remain + "个字";
            RemainCountTextBlock.Foreground = new SolidColorBrush(remain < 0 ? Colors.Red : Colors.Black);
        }

        #region Tag

        /// <summary>
        /// Leaves delete mode before opening the tag picker. On success the tag list is rebuilt
        /// from the new string. An empty result is saved as-is but shown as the NullTagStr
        /// placeholder.
        /// </summary>
        private void AddTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            var tagList = _classListViewModel.TagItems;
            foreach (var item in tagList)
            {
                item.CanDelete = false;
            }
            var tag = _publishInfo.Course.Tag();
            TagResult result = TagSelectWindow.Show(tag, DradarelClientType.Teacher);
            if (!result.Suc) return;
            
            _classListViewModel.TagItems.Clear();
            _publishInfo.Course.SaveTag(result.Tag);
            _classListViewModel.SetTag(string.IsNullOrWhiteSpace(result.Tag) ? SiteConst.NullTagStr : result.Tag);
        }

        /// <summary>
        /// Toggles delete mode on every tag item; nothing happens when the course has no stored
        /// tag.
        /// </summary>
        private void DeleteTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            DradarelCourseInfo dradarelCourseInfo = _publishInfo.Course.CourseInfo();
            string tag = dradarelCourseInfo.tag;
            if (string.IsNullOrWhiteSpace(tag)) return;

            var tagList = _classListViewModel.TagItems;
            foreach (var item in tagList)
            {
                item.CanDelete = !item.CanDelete;
            }
        }

        /// <summary>
        /// The button's Tag carries its CourseTag. Outside delete mode a click just toasts the tag
        /// text. In delete mode the item is removed and the rest are joined and saved. When none
        /// are left, the view shows the placeholder while the saved tag string is empty.
        /// </summary>
        private void OnDeleteTag(object sender, RoutedEventArgs e)
        {
            var item = ((Button) sender).Tag as CourseTag;
            if (item == null) return;

            if (item.CanDelete == false)
            {
                ToastMessage(item.Tag);
                return;
            }

            _classListViewModel.TagItems.Remove(item);
            List<string> tagList = _classListViewModel.TagItems.Select(t=>t.Tag).ToList();
            string tag = FunConst.TagListToString(tagList);
            if (string.IsNullOrWhiteSpace(tag))
            {
                _classListViewModel.SetTag(SiteConst.NullTagStr);
            }
            _publishInfo.Course.SaveTag(tag);
        }
        #endregion
    }
}

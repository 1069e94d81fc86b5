/*
 * Code-behind for the course publish page, which gathers a course's name, category, tags and
 * target classes, then saves the course locally, uploads it, or publishes it to classes. The host
 * must call Config before any button is used, because every handler reads the _publishInfo,
 * _sourceType and _intoType fields that Config sets. Save goes through CheckSaveOrPublish and then
 * SaveCourseInfo. Upload adds a confirmation and then calls CoursePublisher. Publish first fetches
 * the server time, asks the user to confirm the publish time, and then calls CoursePublisher with
 * the selected classes. CoursePublisher reports steps, progress and completion back through the
 * handlers wired in the constructor, and leaving the page always raises NotifyPublishResult
 * followed by Complete from DoComplete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Helper;
using VeldaRel.Business.Http;
using VeldaRel.Bridger.Course;
using VeldaRel.Common;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Bridger.Common;
using VeldaRel.Log;
using VeldaRel.ViewModel.Course;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Category;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Teacher.MyCourse.Question;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// PublishCourseControl.xaml 的交互逻辑
    /// </summary>
    public partial class PublishCourseControl : UserControl
    {
        //班级操作
        private int _schoolId=0;
        /// <summary>
        /// These three fields, together with _schoolId, remember the school, stage and grade chosen
        /// in the last class-selection window, so the next call to ClassPublishListWindow.Show
        /// opens at that choice; they start at 0 and change only in
        /// BatchTimeClassListControl_OnNotifyAddClass.
        /// </summary>
        private int _stageId=0;
        private int _gradeId=0;

        /// <summary>
        /// Backs the tag list binding; it is filled from the course in Config, rebuilt by the tag
        /// buttons, and its tag string is written into the course by SaveCourseInfo.
        /// </summary>
        private readonly CourseTagInfosViewModel _tagInfosViewModel=new CourseTagInfosViewModel();
        /// <summary>
        /// Created once in the constructor and reused for every upload on this control; the
        /// MoveCourseFromAssociateCourseManagerNotify event accessors forward to it, so they do
        /// nothing only if it were null.
        /// </summary>
        private readonly CoursePublisher _courseUploader;
        /// <summary>
        /// Highest progress value shown so far, used by _courseUploader_UploadProgress to keep the
        /// bar from moving backwards.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Recorder handed in by Config; SaveCourseInfo uses it only for NewDradarel or
        /// EditDradarel entries, and DoComplete sets it to null when the page is left.
        /// </summary>
        private DradarelRecorder _recorder;
        private CourseSourceType _sourceType;
        private IntoPublishType _intoType;
        /// <summary>
        /// Shared per-session publish data: category ids and names, the course, its id and guid,
        /// and CanDelete, which SaveCourseInfo clears after a normal save so that OnGiveup no
        /// longer removes the course.
        /// </summary>
        private CourseAboutPublishInfo _publishInfo;

        public PublishCourseControl()
        {
            InitializeComponent();

            TagListBox.DataContext = _tagInfosViewModel;

            CourseNameTextBox.MaxLength = SiteConst.MaxCourseNameCount;

            // The control subscribes its own handlers before any host can attach one through the
            // public event, so its handler for the course move runs on every upload.
            _courseUploader=new CoursePublisher();
            _courseUploader.UploadStep+=_courseUploader_UploadStep;
            _courseUploader.UploadProgress+=_courseUploader_UploadProgress;
            _courseUploader.UploadCompleted+=_courseUploader_UploadCompleted;
            _courseUploader.MoveCourseFromAssociateCourseManagerNotify+=_courseUploader_MoveCourseFromAssociateCourseManagerNotify;
        }

        /// <summary>
        /// Runs when the publisher reports that a course has moved into the local course manager;
        /// looking it up again by guid keeps _publishInfo.Course pointing at the managed instance
        /// that later saves, tags and NotifyPublishResult use.
        /// </summary>
        void _courseUploader_MoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            _publishInfo.Course = App.LocalDradarelCourseManager().Find(guid);
        }

        void _courseUploader_UploadStep(string step)
        {
            ShowPublishText(step);
        }

        /// <summary>
        /// 通知事件，因该属性不会走结束接口，故由根窗口向各个窗口传递该通知，子窗口实现mainwindows的该项事件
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
        /// Accepts a value only if it is about zero (within SiteConst.Tolerance), which resets the
        /// bar for a new upload, or if it is larger than the last one shown. For example, after
        /// 0.40 a late 0.35 is ignored, while 0 resets _progress so that 0.10 is accepted again.
        /// The P format shows a fraction as a percent, such as 0.4 as forty percent with two
        /// decimals, laid out according to the current culture.
        /// </summary>
        void _courseUploader_UploadProgress(double progress)
        {
            if (Math.Abs(progress) < SiteConst.Tolerance || progress > _progress)
            {
                _progress = progress;
                ProgressBar.Value = progress;
                ProgressTextBlock.Text = string.Format("{0:P}",progress);
            }
        }

        /// <summary>
        /// On success it reports how many classes are selected in the batch list (0 for a plain
        /// upload is still a count) through UpdateClassList, shows a toast and leaves the page
        /// without resuming recording. On failure it shows the error text in a dialog and stays on
        /// the page. Any other result only hides the progress grid, which is done for every result.
        /// </summary>
        void _courseUploader_UploadCompleted(UploadResultType result, string errorMessage, UploadPartType type,bool isPublish)
        {
            if (result == UploadResultType.Succeed)
            {
                // Read before DoComplete runs, so the count reflects the classes that were just
                // published.
                IList<ClassPublishTime> classList = BatchTimeClassListControl.GetClassList();

                OnUpdateClassList(_sourceType, _publishInfo.Course, _publishInfo.CourseId, _intoType, classList.Count);

                Toaster.Toast(isPublish ? "发布成功" : "上传成功", interval:2000);
                DoComplete(false);
            }
            else if (result == UploadResultType.Failed)
            {
                var message = isPublish ? string.Format("课件发布失败({0})", errorMessage) : string.Format("课件上传云失败({0})", errorMessage);
                MessageBox.Show(App.Current.MainWindow, message,"提示",MessageBoxButton.OK);
            }
            ShowPublishGrid(false);
        }

        /// <summary>
        /// 根据老师所在学校权限，设置发布班级（触发器之同步）
        /// </summary>
        /// <param name="isTeacher"></param>
        /// <param name="isRecorder"></param>
        public void SetTeacherPublish(bool isTeacher, bool isRecorder)
        {
            if (isTeacher)
            {
                PublishButton.IsEnabled = true;
                SubjectNameTextBlock.Visibility = Visibility.Visible;
                CourseCategoryGrid.Visibility = Visibility.Visible;
                FilterButton.Visibility = Visibility.Visible;
                BatchTimeClassListControl.Visibility = Visibility.Visible;
                UploadButton.IsEnabled = true;
            }
            else
            {
                PublishButton.IsEnabled = false;
                SubjectNameTextBlock.Visibility = Visibility.Collapsed;
                CourseCategoryGrid.Visibility = Visibility.Collapsed;
                FilterButton.Visibility = Visibility.Collapsed;
                BatchTimeClassListControl.Visibility = Visibility.Collapsed;
                UploadButton.IsEnabled = false;
            }

            SetGiveupButtonVisible(isRecorder);
        }

        /// <summary>
        ///  此处要做分下情况：
        /// 1. 如果老师的学科化分类不为0：则使用老师的学科分类（要保存顶级网站记录的学科化分类）
        /// 2. 如果老师的学科化分类为0，则通过常用学科进行学科化的选择（只有课件学科索引为0、meta中的学科化分类为0才会进行该触发）
        /// </summary>
        /// <param name="type">从何而来发布</param>
        /// <param name="recorder">录制控件</param>
        /// <param name="intoType">从哪个地方进入发布</param>
        /// <param name="info">发布过程需要相关的信息</param>
        /// <param name="classList"></param>
        public void Config(CourseSourceType type, DradarelRecorder recorder, IntoPublishType intoType, CourseAboutPublishInfo info,ObservableCollection<PublishClassInfos> classList)
        {
            App app = (App)Application.Current;
            app.DoResetScrollViewerPos();

            _sourceType = type;
            _intoType = intoType;
            _recorder = recorder;
            _publishInfo = info;

            CourseNameTextBox.Text = _publishInfo.CourseName;
            // Category names are simply concatenated with no separator, the same way
            // OnFilterCourseAttribute builds this text.
            CourseCategoryTextBlock.Text = _publishInfo.StageName + _publishInfo.GradeName + _publishInfo.SubjectName;

            UpdateGobackButton(intoType);


            if (_sourceType != CourseSourceType.Local)
            {
                UpdateLayoutInOnlineCourse();
            }
            else
            {
                // This is the same completeness test that CheckSaveOrPublish applies before an
                // upload or publish, so a successful auto-fill here lets those checks pass.
                if (UserConfigInfos.Instance().Logined &&
                    (!(_publishInfo.StageId != 0 && _publishInfo.GradeId != 0) 
                    || _publishInfo.SubjectId == 0))
                {
                    //这个时候不是使用老师的分类id，而是直接找常用学科的分类
                    AutoSetCourseCategory();
                }

                // Called after the auto-fill so that the layout is applied to the updated page; it
                // also resets Giveup visibility for local courses.
                UpdateLayoutInLocalCourse(intoType);
            }


            BatchTimeClassListControl.Reset();
            BatchTimeClassListControl.SetFixedItems(classList);


            _tagInfosViewModel.SetTag(info.Tag,false);
        }

        /// <summary>
        /// The Goback button always calls DoComplete(true); only its label changes here, with
        /// return to recording for recording entries, continue setting questions for new homework,
        /// and a plain return for all other entries.
        /// </summary>
        private void UpdateGobackButton(IntoPublishType intoType)
        {
            string content;
            if (intoType == IntoPublishType.NewDradarel || intoType == IntoPublishType.EditDradarel)
            {
                content = "返回录制";
            }
            else if(intoType == IntoPublishType.NewHomework)
            {
                content = "继续出题";
            }
            else
            {
                content = "返回";
            }

            GobackButton.Content = content;
        }

        /// <summary>
        /// Online courses cannot be renamed, saved locally, re-categorized or retagged here; only
        /// Goback and SaveAs stay available.
        /// </summary>
        private void UpdateLayoutInOnlineCourse()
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

        /// <summary>
        /// First makes every local-course control visible, then the switch hides buttons that do
        /// not fit the entry type. For example, ImportVideo ends with only Giveup among the three
        /// navigation buttons, and EditHomeword hides both Giveup and SaveAs. Entry types with no
        /// case keep all buttons visible.
        /// </summary>
        private void UpdateLayoutInLocalCourse(IntoPublishType intoType)
        {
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

        #region 设置分类信息

        /// <summary>
        /// 自动设置感觉分类，这里不能使用自己的信息
        /// </summary>
        private void AutoSetCourseCategory()
        {
            CourseCategory category = CourseCategorySetHelper.GetCategory();

            if (category.Suc)
            {
                SetCategory(category);

                SaveTeacherCategory(category.StageId,category.GradeId,category.SubjectId);
            }
           
        }

        /// <summary>
        /// Changes only _publishInfo and the label; the course file is not touched until
        /// SaveCourseInfo copies these values into the course info.
        /// </summary>
        private void SetCategory(CourseCategory category)
        {
            _publishInfo.StageId = category.StageId;
            _publishInfo.GradeId = category.GradeId;
            _publishInfo.SubjectId = category.SubjectId;

            _publishInfo.StageName = category.StageName;
            _publishInfo.GradeName = category.GradeName;
            _publishInfo.SubjectName = category.SubjectName;

            CourseCategoryTextBlock.Text = category.CategoryDes;
        }

        /// <summary>
        /// Persists the chosen category into the user settings, so both the automatic choice and a
        /// manual filter choice become the teacher's last used category.
        /// </summary>
        private void SaveTeacherCategory(int stageId, int gradeId, int subjectId)
        {
            UserConfigInfos.Instance().StageId = stageId;
            UserConfigInfos.Instance().GradeId = gradeId;
            UserConfigInfos.Instance().SubjectId = subjectId;

            UserConfigInfos.Instance().SaveTeacherLastCategory();
        }

        #endregion


        #region 事件处理

        //返回
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // The only exit that passes resumeRecord as true, telling the NotifyPublishResult
            // subscriber to go back to recording or editing.
            DoComplete(true);
        }

        //放弃
        private void SetGiveupButtonVisible(bool visible)
        {
            GiveupButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A new recording, imported video or new homework is removed from the local course manager
        /// only while CanDelete is still true; after any successful normal save SaveCourseInfo has
        /// set it to false, so saved work survives. Recording entries also lose their
        /// temporary-save copy. The page is then left without resuming recording.
        /// </summary>
        private void OnGiveup(object sender, RoutedEventArgs e)
        {
            if ((_intoType == IntoPublishType.NewDradarel 
                || _intoType == IntoPublishType.ImportVideo
                || _intoType == IntoPublishType.NewHomework) 
                && _publishInfo.CanDelete)
            {
                App.LocalDradarelCourseManager().Remove(_publishInfo.Course);
            }

            if (_intoType == IntoPublishType.NewDradarel || _intoType == IntoPublishType.EditDradarel)
            {
                // Looks up the temporary copy by guid and removes it if it exists, so it is safe
                // to call when no copy exists.
                ClearTempSaveCourse(_publishInfo.Course.CourseGuid());
            }

            DoComplete(false);
        }

        //保存
        private void OnSave(object sender, RoutedEventArgs e)
        {
            // A save checks only the name rules; the category and class checks in
            // CheckSaveOrPublish apply only to publish and upload.
            string courseName = CourseNameTextBox.Text;

            CheckError error = CheckSaveOrPublish(CourseOperateAction.Save,courseName);

            if (error != CheckError.NoError)
            {
                string message = GetErrorMsg(error);
                ToastMessage(message);
                return;
            }

            // A non-zero result is an error code from the course or recorder save, which is shown
            // in the dialog text.
            int result = SaveCourseInfo(_publishInfo.Course,courseName);
            if (result != 0)
            {
                var message = string.Format("课件本地保存失败({0})",result);
                MessageBox.Show(App.Current.MainWindow, message);
                return;
            }

            DoComplete(false);
        }

        private void ClearTempSaveCourse(string guid)
        {
            var tempCourse = App.TempSaveDradarelCourseManager().Find(guid);
            if (tempCourse != null)
                App.TempSaveDradarelCourseManager().Remove(tempCourse);
        }

        //另存
        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            // Asks for a new name, copies the current course through the local course manager, and
            // writes the name, tags and category into the copy. Because saveAs is true, the
            // recorder's SaveAs is used and CanDelete of the original is left unchanged. Any
            // exception is only logged and the page stays open.
            try
            {
                string courseName = CourseNameTextBox.Text;
                TextInputResult result = TextInputWindow.Show(App.Current.MainWindow, SiteConst.MaxCourseNameCount, "课件名称", courseName);
                if (result.Cancel) return;

                //保存课件
                CheckError error=CheckError.NoError;
                string errorMessage = string.Empty;

                    LogHelper.Write("OnSaveAs CheckSaveOrPublish");
                    // The name typed in the dialog is checked, not the name in the text box, and
                    // it is the one given to the copy.
                    error = CheckSaveOrPublish(CourseOperateAction.Save,result.Content);
                    if (error != CheckError.NoError)
                    {
                        ToastMessage(GetErrorMsg(error));
                        return;
                    }

                    LogHelper.Write("OnSaveAs SaveAs");
                    // A null result means the copy could not be made; the dialog is shown and
                    // nothing else is saved.
                    var saveAsDradarelCourse = App.LocalDradarelCourseManager().SaveAs(_publishInfo.Course);
                    if (saveAsDradarelCourse == null)
                    {
                        errorMessage = "另存课件失败.";
                        MessageBox.Show(App.Current.MainWindow, errorMessage);
                        return;
                    }
                    LogHelper.Write("OnSaveAs SaveCourseInfo");
                    var saveInfoResult = SaveCourseInfo(saveAsDradarelCourse,result.Content, true);
                    LogHelper.Write("OnSaveAs Suc");
                    if (saveInfoResult != 0)
                    {
                        errorMessage = string.Format("另存课件失败({0})", saveInfoResult);
                        MessageBox.Show(App.Current.MainWindow, errorMessage);
                        return;
                    }

                    DoComplete(false);

            }
            catch (Exception ex)
            {
                LogHelper.Write(ex);
            }
        }

        //上传
        private void OnSaveAndUpload(object sender, RoutedEventArgs e)
        {
            // Batch mode is turned off before checking, as for publish, and upload passes no class
            // list to the publisher.
            BatchTimeClassListControl.SetBatchState(false);
            PublishCourse(false);
        }

        //退出
        private void DoComplete(bool resumeRecord)
        {
            // Shared exit path: the recorder is released first, then NotifyPublishResult carries
            // the entry type, resume flag, current course and CanDelete to the host, and Complete
            // is raised last.
            App app = (App)Application.Current;
            app.DoResetScrollViewerPos();

            _recorder = null;

            OnNotifyPublishResult(_intoType,resumeRecord,_publishInfo.Course,_publishInfo.CanDelete);
            OnComplete();
        }

        /// <summary>
        /// Arguments are entry type, whether to resume recording, the course, and whether the
        /// course may still be deleted.
        /// </summary>
        public event Action<IntoPublishType, bool, DradarelCourse, bool> NotifyPublishResult;

        protected virtual void OnNotifyPublishResult(IntoPublishType type, bool resumeRecord,DradarelCourse course,bool canDelete)
        {
            var handle = NotifyPublishResult;
            if (handle != null) handle.Invoke(type, resumeRecord, course, canDelete);
        }
        public event CompleteEventHandle Complete;
        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }

        /// <summary>
        /// Arguments are source type, course, course id, entry type and number of selected classes;
        /// it is raised only after a successful upload or publish.
        /// </summary>
        public event Action<CourseSourceType, DradarelCourse,int, IntoPublishType, int> UpdateClassList;

        protected virtual void OnUpdateClassList(CourseSourceType sourceType, DradarelCourse dradarelCourse,int courseId, IntoPublishType type,int count)
        {
            var handle = UpdateClassList;
            if (handle != null) handle.Invoke(sourceType, dradarelCourse,courseId, type,count);
        }

        //筛选课件属性
        private void OnFilterCourseAttribute(object sender, RoutedEventArgs e)
        {
            // The window opens at the current category ids; only a successful choice changes
            // _publishInfo, the label and the teacher's stored last category.
            CourseCategory result = CategorySelectionWindow.Show(App.Current.MainWindow, _publishInfo.StageId, _publishInfo.GradeId, _publishInfo.SubjectId);
            if (result.Suc)
            {
                CourseCategoryTextBlock.Text = result.StageName + result.GradeName + result.SubjectName;
                _publishInfo.StageId = result.StageId;
                _publishInfo.StageName = result.StageName;

                _publishInfo.GradeId = result.GradeId;
                _publishInfo.GradeName = result.GradeName;

                _publishInfo.SubjectId = result.SubjectId;
                _publishInfo.SubjectName = result.SubjectName;

                SaveTeacherCategory(result.StageId, result.GradeId, result.SubjectId);
            }
        }

        //发布
        private void OnPublish(object sender, RoutedEventArgs e)
        {
            //不准批量发布
            BatchTimeClassListControl.SetBatchState(false);
            PublishCourse(true);
        }

        /// <summary>
        /// Shared by Publish and Upload. After the checks pass, a local course is saved first so
        /// that the uploaded files carry the current name, tags and category; a save error stops
        /// the operation. Publish then continues asynchronously through
        /// PostNewGetSystemTimeCommand, and upload continues after a yes/no confirmation.
        /// </summary>
        private void PublishCourse(bool isPublish)
        {
            //检查属性
            string courseName = CourseNameTextBox.Text;

            CheckError error = CheckSaveOrPublish(isPublish ? CourseOperateAction.Publish : CourseOperateAction.Upload,courseName);

            if (error != CheckError.NoError)
            {
                string message = GetErrorMsg(error);
                ToastMessage(message);
                return;
            }

            if (_sourceType == CourseSourceType.Local)
            {
                int result = SaveCourseInfo(_publishInfo.Course,courseName);
                if (result != 0)
                {
                    string message = isPublish ? string.Format("课件发布失败({0})", result) : string.Format("课件上传云失败({0})", result);
                    MessageBox.Show(App.Current.MainWindow, message);
                    return;
                }
            }
            

            if (isPublish)
            {
                PostNewGetSystemTimeCommand();
            }
            else
            {
                string message = "是否开始上传课件，上传时请等待。\n确定吗？";
                if (MessageBox.Show(App.Current.MainWindow,message, "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

                UploadCourse();
            }
        }

        /// <summary>
        /// Checks run in order and the first failure wins: empty or whitespace name, then name
        /// length, then, for publish and upload only, a complete category, then, for publish only,
        /// at least one class. For example, a valid name with stage 3, grade 0 passes for Save but
        /// returns NotValidClassification for Upload. The length uses the string's character count.
        /// </summary>
        private CheckError CheckSaveOrPublish(CourseOperateAction action, string courseName)
        {
            CheckError error = CheckError.NoError;

            if (string.IsNullOrWhiteSpace(courseName))
            {
                error = CheckError.NotName;
            }
            else if (courseName.Count() > SiteConst.MaxCourseNameCount)
            {
                error = CheckError.NameCountFailed;
            }
            else if (action == CourseOperateAction.Publish || action == CourseOperateAction.Upload)
            {
                if (!(_publishInfo.StageId != 0 && _publishInfo.GradeId != 0) || _publishInfo.SubjectId == 0)
                {
                    error = CheckError.NotValidClassification;
                }
            }

            if (error == CheckError.NoError)
            {
                if (action == CourseOperateAction.Publish)
                {
                    //班级
                    IList<ClassPublishTime> classList = BatchTimeClassListControl.GetClassList();
                    if (classList == null || classList.Count==0)
                    {
                        error = CheckError.NotPublishClass;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Writes the tag string, name and category into the course info, saves it, and returns 0
        /// on success or the first non-zero error code. For recording entries with a live recorder,
        /// the recorder is saved too, and its error returns early, skipping the CanDelete reset and
        /// the UpdateCourseInfo event. The temporary-save copy is cleared only after the recorder
        /// save succeeds.
        /// </summary>
        private int SaveCourseInfo(DradarelCourse dradarelCourse, string courseName,bool saveAs=false)
        {
            int result;

            //保存标签
            string tag = _tagInfosViewModel.TagItems.GetTagStr();
            // Tags are saved even when the later course-info save fails, because this step comes
            // first.
            dradarelCourse.SaveTag(tag);

            //保存分类数据
            DradarelCourseInfo courseInfo = dradarelCourse.CourseInfo();
            courseInfo.name = courseName;

            courseInfo.study_stage=_publishInfo.StageId;
            courseInfo.study_stage_name = _publishInfo.StageName;

            courseInfo.grade=_publishInfo.GradeId;
            courseInfo.grade_name=_publishInfo.GradeName;

            courseInfo.subject_type=_publishInfo.SubjectId;
            courseInfo.subject_name=_publishInfo.SubjectName;
            
            dradarelCourse.SetCourseInfo(courseInfo);

            result = dradarelCourse.SaveCourseInfo();
            if (result != 0)
            {
                // A failed course-info save is only logged here; the caller shows the error code.
                LogHelper.Write("保存课件失败，Error:" + result);
            }
            else
            {
                if (saveAs)
                {
                    if ((_intoType == IntoPublishType.NewDradarel || _intoType == IntoPublishType.EditDradarel) && _recorder != null)
                    {
                        result = _recorder.SaveAs(dradarelCourse);
                        if (result != 0)
                        {
                            return result;
                        }

                        ClearTempSaveCourse(dradarelCourse.CourseGuid());
                    }
                }
                else
                {
                    if ((_intoType == IntoPublishType.NewDradarel || _intoType == IntoPublishType.EditDradarel) && _recorder != null)
                    {
                        result = _recorder.Save();
                        if (result != 0)
                        {
                            return result;
                        }

                        ClearTempSaveCourse(dradarelCourse.CourseGuid());
                    }

                    // After a normal save the course counts as kept, so Giveup will no longer
                    // remove it; a save-as leaves this flag unchanged because the saved course is
                    // the copy.
                    _publishInfo.CanDelete = false;
                }

                OnUpdateCourseInfo(_sourceType, dradarelCourse);
            }

            return result;
        }

        #region 提示信息

        /// <summary>
        /// 错误类型
        /// </summary>
        private enum CheckError
        {
            /// <summary>
            /// 没有错误
            /// </summary>
            NoError=0,

            /// <summary>
            /// 没有课件
            /// </summary>
            NotCourse=1,

            /// <summary>
            /// 没有课件名称
            /// </summary>
            NotName=2,

            /// <summary>
            /// 没有选择分类
            /// </summary>
            NotValidClassification=3,

            /// <summary>
            /// 该教学科目无权发布课件
            /// </summary>
            NotValidSubject=4,

            /// <summary>
            /// 没有发布学校——发布前的错误
            /// </summary>
            NotPublishSchool=6,

            /// <summary>
            /// 没有发布班级
            /// </summary>
            NotPublishClass=7,

            /// <summary>
            /// 本机保存课件失败
            /// </summary>
            SaveLocalFailed=8,

            /// <summary>
            /// 课件名称不符合字数规则
            /// </summary>
            NameCountFailed = 9,
        }
        
        /// <summary>
        /// 课件操作类型
        /// </summary>
        private enum CourseOperateAction
        {
            /// <summary>
            /// 保存
            /// </summary>
            Save=0,
            /// <summary>
            /// 发布
            /// </summary>
            Publish=2,

            /// <summary>
            /// 上传
            /// </summary>
            Upload=1,
        }
        
        /// <summary>
        /// Codes without a case, such as NotCourse or SaveLocalFailed, produce an empty string,
        /// which is what ToastMessage would then show.
        /// </summary>
        private string GetErrorMsg(CheckError error)
        {
            string message = string.Empty;

            switch (error)
            {
                case CheckError.NotName:
                    message = "请填写课件名称。";
                    break;
                case CheckError.NotValidClassification:
                    message = "请选择分类。";
                    break;
                case CheckError.NotValidSubject:
                    message = "没有权限发布到" + _publishInfo.SubjectName + "。";
                    break;
                case CheckError.NotPublishClass:
                    message = "请选择发布班级。";
                    break;
                case CheckError.NameCountFailed:
                    message = "课件名称字数不符合要求。";
                    break;
            }

            return message;
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message,interval:2000);
        }
        #endregion
        
        /// <summary>
        /// 课件上传事件
        /// </summary>
        public event UpdateCourseInfoEventHandle UpdateCourseInfo;

        /// <summary>
        /// Raised after every successful course-info save, from Save, SaveAs and before an upload
        /// or publish of a local course.
        /// </summary>
        protected virtual void OnUpdateCourseInfo(CourseSourceType sourceType, DradarelCourse course)
        {
            UpdateCourseInfoEventHandle handle = UpdateCourseInfo;
            if (handle != null) handle(sourceType, course);
        }

        #endregion


        #region 课件发布进度

        /// <summary>
        /// 显示发布文字状态
        /// </summary>
        /// <param name="message"></param>
        private void ShowPublishText(string message)
        {
            HintTextBlock.Text = message;
        }

        private void ShowPublishGrid(bool visible)
        {
            PublishGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Stops the publisher and cancels all pending requests on the shared web server instance,
        /// not only those from this control; the publisher's completion event then decides whether
        /// the grid is hidden.
        /// </summary>
        private void OnCancelPublish(object sender, RoutedEventArgs e)
        {
            _courseUploader.CancelUpload();
            WebServer.Instance().CancelRequests();
        }

        /// <summary>
        /// Not the same as PublishCourse(bool): this overload runs after the publish-time
        /// confirmation and sends the selected class list; UploadCourse sends null for a plain
        /// upload.
        /// </summary>
        private void PublishCourse()
        {
            ShowPublishGrid(true);

            IList<ClassPublishTime> classList = BatchTimeClassListControl.GetClassList();

            _courseUploader.UploadCourse(_sourceType, _publishInfo.Course,_publishInfo.CourseId, classList);
        }

        private void UploadCourse()
        {
            ShowPublishGrid(true);

            _courseUploader.UploadCourse(_sourceType, _publishInfo.Course, _publishInfo.CourseId,null);
        }
        #endregion

        #region 可输入文字

        /// <summary>
        /// Online courses hide the counter and lock the name, so the count is updated only for
        /// local courses.
        /// </summary>
        private void CourseNameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_sourceType != CourseSourceType.Local) return;
            SetRemainCount(CourseNameTextBox.Text.Count());
        }

        /// <summary>
        /// The result is not clamped; for example, with a limit of 30 and 12 characters typed it
        /// shows 18, and pasted text beyond MaxLength could make it negative.
        /// </summary>
        private void SetRemainCount(int usedCount)
        {
            int remainCount = SiteConst.MaxCourseNameCount - usedCount;
            RemainCountTextBlock.Text = "还可以输入"+remainCount+"个字";
        }

        #endregion

        #region 课件标签

        /// <summary>
        /// Leaves delete mode, opens the tag picker with the current tags, and on success rebuilds
        /// the list, using SiteConst.NullTagStr when the result is blank. The raw result is written
        /// straight to the course's tags, outside SaveCourseInfo.
        /// </summary>
        private void AddTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (CourseTag courseTag in _tagInfosViewModel.TagItems)
            {
                courseTag.CanDelete = false;
            }

            string tagStr = _tagInfosViewModel.TagItems.GetTagStr();
            TagResult result = TagSelectWindow.Show(tagStr, DradarelClientType.Teacher);
            if (!result.Suc) return;


            _tagInfosViewModel.SetTag(string.IsNullOrWhiteSpace(result.Tag) ? SiteConst.NullTagStr : result.Tag, false);
            _publishInfo.Course.SaveTag(result.Tag);
        }
        /// <summary>
        /// Toggles delete mode on every tag, but only when the course info already has a tag.
        /// </summary>
        private void DeleteTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            var courseInfo = _publishInfo.Course.CourseInfo();

            if (string.IsNullOrWhiteSpace(courseInfo.tag)) return;

            foreach (CourseTag courseTag in _tagInfosViewModel.TagItems)
            {
                courseTag.CanDelete = !courseTag.CanDelete;
            } 
        }

        /// <summary>
        /// Each delete button carries its CourseTag in its Tag property. Outside delete mode a
        /// click only shows the tag text as a toast. In delete mode the tag is removed and the view
        /// model is rebuilt from the remaining tags.
        /// </summary>
        private void OnDeleteTag(object sender, RoutedEventArgs e)
        {
            CourseTag tag = ((Button) sender).Tag as CourseTag;
            if (tag == null) return;

            if (!tag.CanDelete)
            {
                ToastMessage(tag.Tag);
                return;
            }

            _tagInfosViewModel.TagItems.Remove(tag);
            string tagStr = _tagInfosViewModel.TagItems.GetTagStr();
            _tagInfosViewModel.SetTag(tagStr, true);
        }
        #endregion

        /// <summary>
        /// Shows the waiting indicator and blocks input on the whole control until Cmd_NotifyResult
        /// runs, so the user cannot start a second publish while the time is being fetched.
        /// </summary>
        private void PostNewGetSystemTimeCommand()
        {
            TimeWaiting.Visibility = Visibility.Visible;
            this.IsHitTestVisible = false;

            var command = new CommandOfGetSystemTime();
            command.NotifyResult += Cmd_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// Always restores input first, so a failed request does not leave the control locked. On
        /// success the command's Model holds the server time, which is passed to the confirmation
        /// window; publishing starts only if the user confirms.
        /// </summary>
        private void Cmd_NotifyResult(Command cmd)
        {
            TimeWaiting.Visibility = Visibility.Collapsed;
            this.IsHitTestVisible = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var result = (DateTime)cmd.Model;
            var publishResult = PublishTimePromptWindow.Show(App.Current.MainWindow,result);
            if (!publishResult)
            {
                return;
            }

            PublishCourse();
        }

        /// <summary>
        /// Passes the ids of the classes already listed, plus the last school, stage and grade, to
        /// the class window. On confirm the window's selection is remembered for next time and its
        /// items are added to the list.
        /// </summary>
        private void BatchTimeClassListControl_OnNotifyAddClass()
        {
            var classids= BatchTimeClassListControl.GetClassList().Select(t => t.ClassId).ToList();
            ClassListResult result = ClassPublishListWindow.Show(_sourceType,_publishInfo.Guid,_publishInfo.CourseId,classids,_schoolId,_stageId,_gradeId);
            if(result.Cancel) return;
            _schoolId = result.SchoolId;
            _stageId = result.StageId;
            _gradeId = result.GradeId;
            BatchTimeClassListControl.AddClassList(result.Items);
        }
    }
}

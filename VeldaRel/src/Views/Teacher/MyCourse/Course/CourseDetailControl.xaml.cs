/*
 * Shows one course's details, lets guests and teachers edit local course data, and hands larger
 * actions to whatever hosts it through events. Config must run first: it stores the client type
 * and course source that pick the header layout, and most click handlers branch on them.
 * WatchLocalCourse fills the view model from a course object. WatchOnlineCourse starts a delay
 * timer whose tick asks for the cloud detail, and a successful detail result then asks for the
 * published class list. Course data lives in one view model bound to DetailGrid. The player,
 * notice and question viewers are added through ViewManager on first use and released when they
 * signal completion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Course;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Category;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;
using VeldaRel.Views.Login;
using VeldaRel.Views.Teacher.MyCourse.Question;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// CourseDetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseDetailControl : UserControl
    {
        /// <summary>
        /// Set only in Config. Layout, play, publish, share, export and class-list logic branch on
        /// these two fields, so Config has to run before the Watch methods or any click.
        /// </summary>
        private DradarelClientType _clientType;
        private CourseSourceType _sourceType;
        /// <summary>
        /// Each lazily created viewer is null while it is not shown. Its remove routine sets it
        /// back to null, so the next Show call adds a fresh instance instead of reusing a removed
        /// one.
        /// </summary>
        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        private ShareCoursePop _shareCoursePop;
        private SendNoticeViewer _sendNoticeViewer;
        private TestQuestionsControl _testQuestionsControl;

        /// <summary>
        /// The only view model this control uses; it is bound once in the constructor. The Watch
        /// methods call Reset and Set on it rather than replacing it, so the DetailGrid binding
        /// stays attached.
        /// </summary>
        private readonly CourseDetailViewModel _detailsViewModel = new CourseDetailViewModel();
        /// <summary>
        /// Started by WatchOnlineCourse, so the cloud detail request goes out on the timer's tick
        /// rather than at the moment the course is selected.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        public CourseDetailControl()
        {
            InitializeComponent();
            // Only DetailGrid and its children inherit this data context; named elements outside
            // it are driven from code instead.
            DetailGrid.DataContext = _detailsViewModel;

            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        private bool _delayTimer_TimerTick()
        {
            // Reads the view model Id when the tick fires, not when the timer was started, so the
            // request targets the course most recently passed to WatchOnlineCourse.
            PostNewGetCloudCourseDetailCommand(_detailsViewModel.Id); 
            return true;
        }

        /// <summary>
        /// Picks the header layout in priority order: a guest gets the guest layout whatever the
        /// source, and otherwise local or cloud decides. For example, a guest looking at a cloud
        /// course still gets the guest layout.
        /// </summary>
        public void Config(CourseSourceType sourceType, DradarelClientType clientType)
        {
            _sourceType = sourceType;
            _clientType = clientType;

            _detailsViewModel.SourceType = sourceType;
            _detailsViewModel.ClientType = clientType;

            if (clientType == DradarelClientType.Guest)
            {
                UpdateGuestCourseHeaderLayout();
            }
            else if (sourceType == CourseSourceType.Local)
            {
                UpdateLocalCourseHeaderLayout();
            }
            else if (sourceType == CourseSourceType.Cloud)
            {
                UpdateOnlineCourseHeaderLayout();
            }

            // Set after the layout helpers, so this decides the final visibility: only teacher
            // clients see the published class list.
            PublishClassListGrid.Visibility = clientType == DradarelClientType.Teacher
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Export also depends on the content type, which is only known once a course is
            // loaded, so the Watch methods call this again.
            ShowExportVideoButton();
        }

        /// <summary>
        /// Guests can add questions and change tags but get no notice, class list or category
        /// controls. The loading indicator is hidden because guests never request cloud details.
        /// </summary>
        private void UpdateGuestCourseHeaderLayout()
        {
            LookQuestionButton.Visibility = Visibility.Collapsed;
            AddQuestionButton.Visibility = Visibility.Visible;

            CourseDetailWaiting.Visibility = Visibility.Collapsed;
            PublishClassListGrid.Visibility = Visibility.Collapsed;
            SendNoticeButton.Visibility = Visibility.Collapsed;

            AddTagButton.Visibility = Visibility.Visible;
            DeleteTagButton.Visibility = Visibility.Visible;
            CategorySetButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Local courses are fully editable here: questions can be added, the course edited, tags
        /// changed and the category set.
        /// </summary>
        private void UpdateLocalCourseHeaderLayout()
        {
            CourseDetailWaiting.Visibility = Visibility.Collapsed;
            LookQuestionButton.Visibility = Visibility.Collapsed;
            AddQuestionButton.Visibility = Visibility.Visible;
            SendNoticeButton.Visibility = Visibility.Visible;
            EditCourseButton.Visibility = Visibility.Visible;

            AddTagButton.Visibility = Visibility.Visible;
            DeleteTagButton.Visibility = Visibility.Visible;

            CategorySetButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cloud courses are read-only in this view: the name is shown only as text, questions can
        /// be viewed but not added, and editing, tag and category controls are hidden.
        /// </summary>
        private void UpdateOnlineCourseHeaderLayout()
        {
            NameKeyboardTextBox.Visibility = Visibility.Collapsed;
            NameTextBlock.Visibility = Visibility.Visible;

            LookQuestionButton.Visibility = Visibility.Visible;
            AddQuestionButton.Visibility = Visibility.Collapsed;
            SendNoticeButton.Visibility = Visibility.Visible;
            EditCourseButton.Visibility = Visibility.Collapsed;

            AddTagButton.Visibility = Visibility.Collapsed;
            DeleteTagButton.Visibility = Visibility.Collapsed;
            CategorySetButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Export is offered only for local Dradarel content, and only to guest or teacher clients.
        /// </summary>
        private void ShowExportVideoButton()
        {
            // Export is offered only for local Dradarel content, and only to guest or teacher clients.
            ExportVideoButton.Visibility = ((_clientType == DradarelClientType.Guest || _clientType == DradarelClientType.Teacher) &&
                _sourceType == CourseSourceType.Local && _detailsViewModel.CourseContentType == DradarelCourseContentType.Dradarel)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        #region event

        public event Action<DradarelCourse> UpdateCourseInfo;

        protected virtual void OnUpdateCourseInfo(DradarelCourse course)
        {
            // The handler is copied to a local before the null test, so an unsubscribe between the
            // test and the call cannot cause a null invocation; the other raisers below use the
            // same pattern.
            var handle = UpdateCourseInfo;
            if (handle != null)
            {
                handle(course);
            }
        }

        /// <summary>
        /// The arguments are the course, an edit flag, the publish class list and a delete flag.
        /// The button handler in this control always passes true for the edit flag and false for
        /// the delete flag.
        /// </summary>
        public event Action<DradarelCourse, bool, ObservableCollection<PublishClassInfos>, bool> EditCourse;

        protected virtual void OnEditCourse(DradarelCourse course,bool isEdit, ObservableCollection<PublishClassInfos> list, bool canDelete)
        {
            var handle = EditCourse;
            if (handle != null)
            {
                handle(course, isEdit, list, canDelete);
            }
        }

        /// <summary>
        /// Raised with IntoPublishType.Publish from the publish button, and with
        /// IntoPublishType.NewHomework and a null class list after new local homework is completed.
        /// </summary>
        public event Action<CourseSourceType, IntoPublishType, CourseAboutPublishInfo, ObservableCollection<PublishClassInfos>> PublishCourse;

        protected virtual void OnPublishCourse(CourseSourceType sourceType, IntoPublishType intoType,
            CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> classlist)
        {
            var handle = PublishCourse;
            if (handle != null)
            {
                handle(sourceType, intoType, info, classlist);
            }
        }

        public event Action<DradarelCourse, int> UpdateQuestion; 

        protected virtual void OnUpdateQuestion(DradarelCourse course, int count)
        {
            var handle = UpdateQuestion;
            if (handle != null)
            {
                handle(course, count);
            }
        }

        public event Action<RelatedInfo> WatchRelatedInfo;

        protected virtual void OnWatchRelatedInfo(RelatedInfo info)
        {
            var handle = WatchRelatedInfo;
            if (handle != null)
            {
                handle(info);
            }
        }

        public event Func<DradarelCourse, bool> UploadCourse;

        /// <summary>
        /// Returns false when nobody is subscribed. With several subscribers, the multicast Func
        /// yields only the last handler's result.
        /// </summary>
        protected virtual bool OnUploadeCourse(DradarelCourse arg)
        {
            bool bl = false;
            var handle = UploadCourse;
            if (handle != null)
            {
                bl = handle(arg);
            }
            return bl;
        }

        #endregion

        #region 课件播放

        /// <summary>
        /// Play info starts out as a local play of the in-memory course with zero ids. Guests and
        /// local sources use it unchanged; otherwise it switches to a cloud play that carries the
        /// view model's Id and Guid, while ClassId stays 0.
        /// </summary>
        private void Detail_OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Local,
                ContentType = _detailsViewModel.CourseContentType,
                Name = _detailsViewModel.Name,
                Course = _detailsViewModel.DradarelCourse,
                ClassId = 0,
                CourseId = 0,
                Guid = string.Empty,
                IsNewCourse = false,
                IsRelatedCourse = false
            };

            if (_clientType == DradarelClientType.Guest || _sourceType == CourseSourceType.Local)
            {
                OnPlayCourse(info);
            }
            else
            {
                info.PlayType = PlayType.Cloud;
                info.ClassId = 0;
                info.CourseId = _detailsViewModel.Id;
                info.Guid = _detailsViewModel.Guid;

                OnPlayCourse(info);
            }
        }

        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            // Video content goes to the video player viewer, and every other content type goes to
            // PlayerViewer; each is created on first use.
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(_clientType, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(_clientType, info);
            }
        }

        private void ShowPlayerViewer()
        {
            // While the field is non-null, repeated plays reuse the same viewer instead of adding
            // another to ViewManager.
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.Goback += PlayerViewer_OnGoback;
            }
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            // The Goback arguments are ignored; going back only tears down the player.
            RemovePlayer();
        }

        private void RemovePlayer()
        {
            // Removes the viewer from ViewManager, unsubscribes and nulls the field, so the next
            // play builds a new viewer rather than reusing a removed one.
            if (_playerViewer != null)
            {
                ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
            }
        }

        private void _baiduVideoPlayerViewer_Goback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            // Same teardown as RemovePlayer, done inline; it unsubscribes first so this handler
            // cannot run again for this instance.
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        #endregion

        /// <summary>
        /// Requires a loaded course. Each save path calls this after its save, so the displayed
        /// time is read from the course info as it stands then.
        /// </summary>
        private void UpdateCourseTime()
        {
            var info = _detailsViewModel.DradarelCourse.CourseInfo();
            _detailsViewModel.CreateTime = "最近修改时间：" + info.last_modify_time;
        }

        private void OnCompleteName(object sender, RoutedEventArgs e)
        {
            // The trimmed text is what gets validated and saved, so surrounding spaces never reach
            // the course name.
            string name = NameKeyboardTextBox.Text.Trim();

            // A name of only spaces trims to empty and is rejected. A name longer than
            // SiteConst.MaxCourseNameCount characters is also rejected. In both cases the edit box
            // stays open so the user can correct it.
            if (String.IsNullOrWhiteSpace(name))
            {
                ToastMessage("课件名称不能为空.");
            }
            else if (name.Count() > SiteConst.MaxCourseNameCount)
            {
                ToastMessage("课件名称字数不符合要求.");
            }
            else
            {
                ModifyNameButton.Visibility = Visibility.Visible;
                CompleteNameButton.Visibility = Visibility.Collapsed;
                NameKeyboardTextBox.Visibility = Visibility.Collapsed;
                NameTextBlock.Visibility = Visibility.Visible;

                _detailsViewModel.Name = name;
                // Saves on the course object before refreshing the time and raising
                // UpdateCourseInfo, so subscribers receive the course with the new name already
                // stored.
                _detailsViewModel.DradarelCourse.SaveCourseName(_detailsViewModel.Name);
                UpdateCourseTime();

                OnUpdateCourseInfo(_detailsViewModel.DradarelCourse);
            }
        }

        private void ToastMessage(string msg)
        {
            // Shows a centered toast for 2000 ms anchored to this control.
            Toaster.Toast(this, msg, false, 0, 0, PlacementMode.Center, 2000);
        }

        private void OnModifyName(object sender, RoutedEventArgs e)
        {
            ModifyNameButton.Visibility = Visibility.Collapsed;
            CompleteNameButton.Visibility = Visibility.Visible;

            NameKeyboardTextBox.Visibility = Visibility.Visible;
            // Seeds the edit box from the view model, so earlier unsaved text is discarded each
            // time editing starts.
            NameKeyboardTextBox.Text = _detailsViewModel.Name;
            NameTextBlock.Visibility = Visibility.Collapsed;
        }

        private void OnEditCourse(object sender, RoutedEventArgs e)
        {
            // Video courses cannot be edited; every other content type is handed to the host
            // through EditCourse together with the current publish class items.
            if (_detailsViewModel.CourseContentType == DradarelCourseContentType.Video)
            {
                ToastMessage("视频课件不能编辑。");
                return;
            }

            OnEditCourse(_detailsViewModel.DradarelCourse, true, _detailsViewModel.Items, false);
        }

        private void OnPublishCourse(object sender, RoutedEventArgs e)
        {
            // Only teachers can publish. Any other client is offered a login, and Yes replaces the
            // current view with LoginPage. The handler returns without publishing either way.
            if (_clientType != DradarelClientType.Teacher)
            {
                if (MessageBox.Show(Application.Current.MainWindow, "请先使用教师账号进行登录。\n确定要登录吗？", "提示",
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ViewManager.Instance().Replace(new LoginPage());
                }

                return;
            }

            // For local courses the tag comes from the course object, and for cloud courses from
            // the view model. CanDelete is false here, while the new-homework path sets it to
            // true.
            var info = new CourseAboutPublishInfo
            {
                Course = _detailsViewModel.DradarelCourse,
                CourseId = _detailsViewModel.Id,
                CourseName = _detailsViewModel.Name,
                Duration = _detailsViewModel.Duration,
                SubjectId = _detailsViewModel.SubjectId,
                SubjectName = _detailsViewModel.SubjectName,
                Guid = _detailsViewModel.Guid,
                StageId = _detailsViewModel.StageId,
                StageName = _detailsViewModel.StageName,
                GradeId = _detailsViewModel.GradeId,
                GradeName = _detailsViewModel.GradeName,
                Tag = (_sourceType == CourseSourceType.Local ?
                    _detailsViewModel.DradarelCourse.Tag() : _detailsViewModel.Tag),
                CanDelete = false 
            };

            OnPublishCourse(_sourceType, IntoPublishType.Publish, info, _detailsViewModel.Items);
        }

        private void OnShareCourse(object sender, RoutedEventArgs e)
        {
            if (_sourceType == CourseSourceType.Local)
            {
                // Sharing a local course first needs confirmation, because it uploads the course
                // to the cloud.
                if (MessageBoxResult.Cancel == MessageBox.Show(Application.Current.MainWindow, 
                    SiteConst.ShareUploadPrompt, "分享", MessageBoxButton.OKCancel))
                {
                    return;
                }

                var course = _detailsViewModel.DradarelCourse;

                // A negative result stops the share. Zero or positive shows the share popup using
                // the course info read after the upload, and only a positive result also moves the
                // course via MoveCourseFromAssociateCourseManager.
                int res = Business.Upload.CourseCloudUploader.UploadCourse(course);
                if (res < 0)
                {
                    return;
                }

                var info = course.CourseInfo();
                Toaster.HideToastViewer();
                ShareCoursePop().Show(info.guid, info.content_type, info.name);

                if (res > 0)
                {
                    MoveCourseFromAssociateCourseManager(info.guid);
                }
            }
            else if (_sourceType == CourseSourceType.Cloud)
            {
                // Cloud courses are already uploaded, so the popup opens directly with the view
                // model's guid, content type and name.
                ShareCoursePop().Show(_detailsViewModel.Guid, _detailsViewModel.CourseContentType, _detailsViewModel.Name);
            }
        }

        private ShareCoursePop ShareCoursePop()
        {
            // Created once, anchored below ShareCourseButton and shifted 111 units left, then
            // reused for every later share.
            if (_shareCoursePop == null)
            {
                _shareCoursePop = new ShareCoursePop {PlacementTarget = ShareCourseButton, Placement = PlacementMode.Bottom,HorizontalOffset = -111};
            }

            return _shareCoursePop;
        }

        private void OnSendNotice(object sender, RoutedEventArgs e)
        {
            // An empty class list means the course is not published to any class, and a notice
            // needs at least one class.
            if (_detailsViewModel.Items.Count == 0)
            {
                ToastMessage("请先发布课件后再发送通知。");
                return;
            }

            SendCourseNotice();
        }

        private void SendCourseNotice()
        {
            // The teacher must have a subject list, and the course's SubjectId must match one of
            // its ids. Otherwise a toast explains why no notice is sent.
            if (PublicBusiness.TeacherSubjectList == null)
            {
                ToastMessage("当前教师没有教授科目。");
                return;
            }

            if (!PublicBusiness.TeacherSubjectList.Any(t => _detailsViewModel.SubjectId == t.Id))
            {
                ToastMessage("课件科目不是当前教师所教科目。");
                return;
            }

            ShowSendNoticeViewer();
            // Passes the current user's Id, the course subject and the course guid to the notice
            // viewer.
            _sendNoticeViewer.Show(0, string.Empty, UserConfigInfos.Instance().Id, _detailsViewModel.SubjectId, _detailsViewModel.Guid, true);
        }

        private void ShowSendNoticeViewer()
        {
            // Adds the notice viewer only once; its Complete event removes it through
            // HideSendNoticeViewer.
            if (_sendNoticeViewer == null)
            {
                _sendNoticeViewer = ViewManager.Instance().Add<SendNoticeViewer>();
                _sendNoticeViewer.Complete += _sendNoticeViewer_Complete;
            }
        }

        private void HideSendNoticeViewer()
        {
            if (_sendNoticeViewer != null)
            {
                // Removes, unsubscribes and nulls the viewer, so the next notice opens a fresh
                // one.
                ViewManager.Instance().Remove(_sendNoticeViewer);
                _sendNoticeViewer.Complete -= _sendNoticeViewer_Complete;
                _sendNoticeViewer = null;
            }
        }

        void _sendNoticeViewer_Complete()
        {
            HideSendNoticeViewer();
        }

        private void OnExportVideo(object sender, RoutedEventArgs e)
        {
            // Export works only on the local course object; for other sources the click does
            // nothing.
            if (_sourceType != CourseSourceType.Local)
            {
                return;
            }

            var name = _detailsViewModel.DradarelCourse.Name();
            // Suggests the course name plus ".mp4" as the file name; an empty or blank result
            // means the dialog was cancelled.
            var filename = FileFilterDialog.ExportGeneralVideo(name + ".mp4", "保存", "视频文件|*.mp4");

            if (string.IsNullOrWhiteSpace(filename))
            {
                return;
            }

            ExportGeneralVideoWindow.Show(_detailsViewModel.DradarelCourse, filename);
        }

        private void OnFilterCourseAttribute(object sender, RoutedEventArgs e)
        {
            // Opens preset to the course's current stage, grade and subject; when Suc is false
            // nothing is changed.
            CourseCategory category = CategorySelectionWindow.Show(Application.Current.MainWindow, 
                _detailsViewModel.StageId, _detailsViewModel.GradeId, _detailsViewModel.SubjectId);
            if (!category.Suc)
            {
                return;
            }

            _detailsViewModel.StageId = category.StageId;
            _detailsViewModel.StageName = category.StageName;
            _detailsViewModel.GradeId = category.GradeId;
            _detailsViewModel.GradeName = category.GradeName;
            _detailsViewModel.SubjectId = category.SubjectId;
            _detailsViewModel.SubjectName = category.SubjectName;

            // The display name joins the three names with no separator; for example stage "A",
            // grade "B" and subject "C" give "ABC".
            _detailsViewModel.CategoryName = category.StageName + category.GradeName + category.SubjectName;

            if (_detailsViewModel.DradarelCourse != null)
            {
                var info = _detailsViewModel.DradarelCourse.CourseInfo();
                info.subject_type = category.SubjectId;
                info.subject_name = category.SubjectName;
                info.grade = category.GradeId;
                info.grade_name = category.GradeName;
                info.study_stage = category.StageId;
                info.study_stage_name = category.StageName;

                // The changed info is set back on the course before SaveCourseInfo runs, so the
                // save includes the new category fields.
                _detailsViewModel.DradarelCourse.SetCourseInfo(info);
                _detailsViewModel.DradarelCourse.SaveCourseInfo();
                UpdateCourseTime();

                OnUpdateCourseInfo(_detailsViewModel.DradarelCourse);
            }

            // Runs even when no course object is loaded, so the chosen category is still
            // remembered as the teacher's last one.
            SaveTeacherCategory(category.StageId, category.GradeId, category.SubjectId);
        }

        private void SaveTeacherCategory(int stageId, int gradeId, int subjectId)
        {
            // Writes the three ids into the shared user config and then persists them as the
            // teacher's last-used category.
            UserConfigInfos.Instance().StageId = stageId;
            UserConfigInfos.Instance().GradeId = gradeId;
            UserConfigInfos.Instance().SubjectId = subjectId;

            UserConfigInfos.Instance().SaveTeacherLastCategory();
        }

        private void OnDeleteTag(object sender, RoutedEventArgs e)
        {
            // The clicked button carries its CourseTag in Tag; a button whose Tag is not a
            // CourseTag is ignored.
            var etag = (sender as Button).Tag as CourseTag;
            if (etag == null)
            {
                return;
            }

            // Outside delete mode a click on a tag only toasts the tag's own text.
            if (!etag.CanDelete)
            {
                ToastMessage(etag.Tag);
                return;
            }

            _detailsViewModel.TagItems.Remove(etag);

            // Rebuilds the tag string from the tags that remain and saves it. Deleting the last
            // tag saves an empty string, and the view model then shows SiteConst.NullTagStr as a
            // placeholder.
            var list = _detailsViewModel.TagItems.Select(t => t.Tag).ToList();
            string tagStr = FunConst.TagListToString(list);
            _detailsViewModel.DradarelCourse.SaveTag(tagStr);

            if (string.IsNullOrWhiteSpace(tagStr))
            {
                _detailsViewModel.SetTag(SiteConst.NullTagStr, false);
            }

            UpdateCourseTime();

            OnUpdateCourseInfo(_detailsViewModel.DradarelCourse);
        }

        private void AddTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            var oTags = _detailsViewModel.TagItems;
            // Delete mode ends before the dialog opens, so it is cleared even when the dialog is
            // cancelled.
            foreach (var coTag in oTags)
            {
                coTag.CanDelete = false;
            }

            string tagstr = _detailsViewModel.DradarelCourse.Tag();
            var wcTag = TagSelectWindow.Show(tagstr, _clientType);
            if (!wcTag.Suc)
            {
                return;
            }

            // The view model shows the placeholder for an empty result, but the course saves the
            // dialog's raw tag string.
            _detailsViewModel.SetTag(string.IsNullOrWhiteSpace(wcTag.Tag) ? SiteConst.NullTagStr : wcTag.Tag, false);

            _detailsViewModel.DradarelCourse.SaveTag(wcTag.Tag);

            UpdateCourseTime();

            OnUpdateCourseInfo(_detailsViewModel.DradarelCourse);
        }

        /// <summary>
        /// Toggles delete mode for every tag. Cloud courses and local courses with no tag string
        /// are ignored. For example, with all tags at CanDelete false, one click sets them all true
        /// and a second click sets them all false.
        /// </summary>
        private void DeleteTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_detailsViewModel.IsCloudCourse) return;

            var info = _detailsViewModel.DradarelCourse.CourseInfo();
            string tags = info.tag;
            if (string.IsNullOrWhiteSpace(tags)) return;

            var oTags = _detailsViewModel.TagItems;
            foreach (var cTag in oTags)
            {
                cTag.CanDelete = !cTag.CanDelete;
            }
        }

        private void OnRelevantInfo(object sender, RoutedEventArgs e)
        {
            // Packs the extension file data and the related count for the host; ExtVersion is cast
            // to int for RelatedInfo.
            var info = new RelatedInfo
            {
                SourceType = _sourceType,
                ClientType = _clientType,
                Course = _detailsViewModel.DradarelCourse,
                ExtGuid = _detailsViewModel.ExtGuid,
                ExtVersion = (int)_detailsViewModel.ExtVersion,
                ExtFile = _detailsViewModel.ExtFile,
                RelatedInfoCount = _detailsViewModel.RelatedInfoCount,
            };
            OnWatchRelatedInfo(info);
        }

        private void OnLookQuestions(object sender, RoutedEventArgs e)
        {
            // Viewing questions needs a positive count. The request always uses the cloud source
            // and the course Id, because this button is shown only in the cloud layout.
            if (_detailsViewModel.QuestionCount <= 0)
            {
                ToastMessage("当前没有测验题");
                return;
            }

            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(_detailsViewModel.Id, CourseSourceType.Cloud, _detailsViewModel.CourseContentType);
        }

        private void OnAddQuestion(object sender, RoutedEventArgs e)
        {
            // Adding questions works on the in-memory course object, which is why the guest and
            // local layouts show this button.
            var course = _detailsViewModel.DradarelCourse;

            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(course, _clientType, _detailsViewModel.CourseContentType, false);
        }

        private void OnTryLoadCourseDetail()
        {
            // Guests never request cloud details. For a cloud source this shows the loading state
            // and requests the detail for the current Id again.
            if (_clientType == DradarelClientType.Guest) return;

            ShowCourseDetailStateLayout(LoadState.Loading);
            if (_sourceType == CourseSourceType.Cloud)
            {
                PostNewGetCloudCourseDetailCommand(_detailsViewModel.Id);
            }
        }

        private void OnTryLoadPublishClassList()
        {
            ShowPublishClassListStateLayout(LoadState.Loading); 
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }

        private void ShowTestQuestionsControl()
        {
            // Subscribes both events on creation; question count changes are forwarded and
            // Complete tears the control down.
            if (_testQuestionsControl == null)
            {
                _testQuestionsControl = ViewManager.Instance().Add<TestQuestionsControl>();
                _testQuestionsControl.NotifyQuestionCountChanged += TestQuestionsControl_OnNotifyQuestionCountChanged;
                _testQuestionsControl.Complete += TestQuestionsControl_Complete;
            }
        }

        private void HideTestQuestionsControl()
        {
            if (_testQuestionsControl != null)
            {
                ViewManager.Instance().Remove(_testQuestionsControl);
                _testQuestionsControl.NotifyQuestionCountChanged -= TestQuestionsControl_OnNotifyQuestionCountChanged;
                _testQuestionsControl = null;
            }
        }

        private void TestQuestionsControl_OnNotifyQuestionCountChanged(DradarelCourse course,int questionCount)
        {
            // Stores the new count before forwarding it, so the view model is current when
            // UpdateQuestion handlers run.
            _detailsViewModel.QuestionCount = questionCount;

            OnUpdateQuestion(course, questionCount);
        }

        private void TestQuestionsControl_Complete(DradarelCourse course, CourseSourceType sourceType, DradarelCourseContentType contentType,
            bool isNewHomework)
        {
            // The question control is removed first. Newly created local homework with a course
            // object then goes straight into publishing as NewHomework, with CourseId and Duration
            // at 0, deletion allowed and no class list.
            HideTestQuestionsControl();

            if (isNewHomework && sourceType == CourseSourceType.Local && 
                contentType == DradarelCourseContentType.Homework && course != null)
            {
                var info = course.CourseInfo();
                var cinfo = new CourseAboutPublishInfo
                {
                    Course = course,
                    CourseId = 0,
                    CourseName = info.name,
                    Duration = 0,
                    SubjectId = info.subject_type,
                    SubjectName = info.subject_name,
                    Guid = info.guid,
                    StageId = info.study_stage,
                    StageName = info.study_stage_name,
                    GradeId = info.grade,
                    GradeName = info.grade_name,
                    Tag = info.tag,
                    CanDelete = true
                };

                OnPublishCourse(sourceType, IntoPublishType.NewHomework, cinfo, null);
            }
        }

        private void PostNewGetCloudCourseDetailCommand(int courseId)
        {
            // The request is scoped to the signed-in teacher's Id and the requested course.
            var cmd = new CommandOfGetCloudCourseDetail
            {
                UriParam = new CourseDetailParams
                {
                    TeacherId = UserConfigInfos.Instance().Id,
                    CourseId = courseId
                }
            };

            cmd.NotifyResult += c =>
            {
                // The lambda keeps the requested id, so a late reply for an earlier course is
                // dropped. For example, request course 5, switch to course 8, and the reply for 5
                // is ignored.
                if (courseId != _detailsViewModel.Id) return;
                GetCloudCourseDetail_NotifyResult(c);
            };
            BusinessCommandManager.Start(cmd);
        }

        private void GetCloudCourseDetail_NotifyResult(Command cmd)
        {
            // A failure shows the error and switches to the retry state. A success fills the view
            // model and then chains the class list request, using the guid taken from that detail.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowCourseDetailStateLayout(LoadState.Repeat);
                return;
            }

            ShowCourseDetailStateLayout(LoadState.Complete);
            var detailModel = (CourseDetailModel)cmd.Model;
            _detailsViewModel.SetCourseDetailModel(detailModel);

            ShowPublishClassListStateLayout(LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }

        private void PostNewGetPublishClassListCommand(string guid)
        {
            // Asks for page 1 with Int32.MaxValue rows, so every published class comes back at
            // once, ordered by SiteConst.CreateTimeOrderBy with OrderAsc false.
            var cmd = new CommandOfGetCloudCoursePublishClassList
            {
                DeliveryParam = new CloudCoursePublishClassListParam
                {
                    Guid = guid,
                    OrderAsc = false,
                    OrderBy = SiteConst.CreateTimeOrderBy,
                    PageIndex = 1,
                    PageSize = Int32.MaxValue
                }
            };

            cmd.NotifyResult += ClassList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void ClassList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowPublishClassListStateLayout(LoadState.Repeat);
                return;
            }

            ShowPublishClassListStateLayout(LoadState.Complete);

            var list = (IList<ClassListModel>)cmd.Model;
            // A null or empty list still counts as complete, but PublishCount and the class items
            // are left as they were.
            if (list == null || list.Count == 0)
            {
                return;
            }

            _detailsViewModel.PublishCount = list.Count;
            _detailsViewModel.AddPublishClassList(list);
        }

        private void ShowCourseDetailStateLayout(LoadState state)
        {
            // Only Complete shows the content; Loading and Repeat hide it and let the waiting
            // control show the state.
            ShowCourseDetailLayout(state == LoadState.Complete);
            CourseDetailWaiting.State = state;
        }

        private void ShowPublishClassListStateLayout(LoadState state)
        {
            ShowPublishClassListLayout(state == LoadState.Complete);
            PublishClassListWaiting.State = state;
        }

        private void ShowCourseDetailLayout(bool visible)
        {
            CourseDetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowPublishClassListLayout(bool visible)
        {
            PublishClassListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void MoveCourseFromAssociateCourseManager(string guid)
        {
            // Acts only if the local course manager still has a course with this guid. It then
            // raises MoveCourse and swaps that course into this view.
            var course = App.LocalDradarelCourseManager().Find(guid);
            if (course == null) return;

            OnMoveCourse(guid);
            MoveCourseFromAssociateCourseManager(guid, course);
        }

        public event MoveCourseFromAssociateCourseManagerNotifyEventHandle MoveCourse;

        protected virtual void OnMoveCourse(string guid)
        {
            var handle = MoveCourse;
            if (handle != null)
            {
                handle(guid);
            }
        }

        public void MoveCourseFromAssociateCourseManager(string guid, DradarelCourse dradarelCourse)
        {
            // Applies only when this view shows a local course with the same guid; it then
            // replaces the view model's course object and reloads its fields.
            if (_sourceType == CourseSourceType.Local && _detailsViewModel.Guid == guid)
            {
                _detailsViewModel.DradarelCourse = dradarelCourse;
                _detailsViewModel.SetCourseInfo(dradarelCourse);
            }
        }

        public void UpdateClassList(CourseSourceType sourceType, DradarelCourse dradarelCourse, int courseId, IntoPublishType type, int count)
        {
            // Non-teachers have no class list, so nothing happens. For a local source with an edit
            // or publish update of the course being shown, the modified time is refreshed first.
            // Every teacher call then reloads the class list for the view model's guid.
            if (_clientType != DradarelClientType.Teacher) return;

            if (_sourceType == CourseSourceType.Local)
            {
                if (type == IntoPublishType.EditDradarel || type == IntoPublishType.Publish)
                {
                    if (_detailsViewModel.DradarelCourse != null &&
                        _detailsViewModel.DradarelCourse.CourseGuid() == dradarelCourse.CourseGuid())
                    {
                        var info = dradarelCourse.CourseInfo();
                        _detailsViewModel.CreateTime = "最近修改时间" + info.last_modify_time;
                    }
                }
                else
                {
                    ShowPublishClassListStateLayout(LoadState.Loading);
                }
            }
            ShowPublishClassListStateLayout(LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }

        public void WatchLocalCourse(DradarelCourse course)
        {
            // Returns the name area to display mode, so an edit left unfinished on the previous
            // course is dropped.
            ModifyNameButton.Visibility = Visibility.Visible;
            CompleteNameButton.Visibility = Visibility.Collapsed;
            EditNameGrid.Visibility = Visibility.Visible;
            NameTextBlock.Visibility = Visibility.Visible;
            NameKeyboardTextBox.Visibility = Visibility.Collapsed;
            // Reset runs before SetCourseInfo, so values from the previously shown course do not
            // linger in fields the new course leaves unset.
            _detailsViewModel.Reset();
            _detailsViewModel.SetCourseInfo(course);

            // Only teachers fetch the published class list, matching the class list visibility
            // that Config sets.
            if (_clientType == DradarelClientType.Teacher)
            {
                ShowPublishClassListStateLayout(LoadState.Loading);
                PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
            }

            ShowExportVideoButton();
        }

        public void WatchOnlineCourse(int courseId)
        {
            // Cloud names cannot be edited, so the whole name-edit area is hidden.
            EditNameGrid.Visibility = Visibility.Collapsed;
            _detailsViewModel.Reset();
            _detailsViewModel.Id = courseId;

            ShowCourseDetailStateLayout(LoadState.Loading);
            // The detail request is not posted here; it goes out when the delay timer ticks, using
            // the Id set just above.
            _delayTimer.Start();

            ShowExportVideoButton();
        }

        public void UpdateQuestionCount(int count)
        {
            _detailsViewModel.QuestionCount = count;
        }

        public void UpdateRelatedInfoCount(int count)
        {
            _detailsViewModel.RelatedInfoCount = count;
        }

        public void UpdateDetailInfo(DradarelCourse course)
        {
            // Refreshes only when the given course has the same guid as the one shown, and course
            // must not be null because its guid is read.
            if (_detailsViewModel.DradarelCourse != null && _detailsViewModel.Guid == course.CourseGuid())
            {
                _detailsViewModel.SetCourseInfo(course);
            }
        }
    }
}

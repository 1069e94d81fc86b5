using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.ViewModel.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;
using VeldaRel.Views.Common.Whiteboard;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Business.Params;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.Upload;
using VeldaRel.Business.ResourceDownload;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Views.Teacher.MyCourse.Question;
using VeldaRel.Component.Waiting;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.Query;
using VeldaRel.Component.Control;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Views.Teacher.MyCourse.ExtInfo;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    // 课件展示界面
    public partial class CourseControl : UserControl
    {
        /// <summary>
        /// Local list view model, created by CreateViewModel and subscribed to SequenceChanged.
        /// Loading, selection and update methods use it without a null check, so they rely on
        /// Config having created it.
        /// </summary>
        private VeldaRel.ViewModel.Other.LocalCourseListViewModel _localCourseListViewModel;
        /// <summary>
        /// Cloud list view model, created only for a non-guest with the cloud source.
        /// SelectChanged(true) replaces it with a new instance each time, which drops the previous
        /// items and page index.
        /// </summary>
        private OnlineCourseListViewModel _onlineCourseListViewModel;
        /// <summary>
        /// Cloud filter. OnQuery replaces it with the dialog result, ResetQuery resets it, and its
        /// IsSameWithDefault result sets the query button style.
        /// </summary>
        private CloudCourseQuery _cloudquery = new CloudCourseQuery();
        /// <summary>
        /// Local filter. Its DradarelType is cast to DradarelCourseContentType and passed to Search
        /// on each first load.
        /// </summary>
        private LocalCourseQuery _localQuery = new LocalCourseQuery();
        /// <summary>
        /// Local keyword, set trimmed by SetCurrentKeyword or untrimmed by OnQuery. ResetQuery
        /// clears only this keyword; the cloud keyword is kept.
        /// </summary>
        private string _keyword;
        /// <summary>
        /// Cloud keyword, passed to every cloud list command, including refresh and incremental
        /// loads.
        /// </summary>
        private string _cloudKeyword;

        // 客户端类型
        private DradarelClientType _clientType = DradarelClientType.Guest;

        /// <summary>
        /// Set at the end of Config. Any later Config call returns at once, so the client and
        /// source type given the first time stay in force.
        /// </summary>
        private bool _inited;

        // 数据类型
        private CourseSourceType _sourceType = CourseSourceType.Local;

        // 课件答题内容
        private TestQuestionsControl _testQuestionsControl;

        // 发布课件
        private PublishCourseControl _publishCourseControl;

        // 白板录制器
        private WhiteboardRecorder _whiteboardRecorder;

        // 课件播放器
        private PlayerViewer _playerViewer;

        // 导入的视频播放器
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;

        public CourseControl()
        {
            // Named elements such as DetailControl only exist after InitializeComponent, so this
            // must run before anything touches them.
            InitializeComponent();

            // The detail panel stays hidden until a list item is clicked.
            ShowDetailLayout(false);
        }

        /// <summary>
        /// Releases both list view models and the publish, question factory and whiteboard views.
        /// The SequenceChanged handler is removed before the local view model is disposed, so a
        /// later raise of the event cannot reach this control.
        /// </summary>
        public void Dispose()
        {
            if (_localCourseListViewModel != null)
            {
                _localCourseListViewModel.SequenceChanged -= CourseControl_SequenceChanged;
                _localCourseListViewModel.Dispose();
                _localCourseListViewModel = null;
            }
            if (_onlineCourseListViewModel != null)
            {
                _onlineCourseListViewModel.Reset();
                _onlineCourseListViewModel = null;
            }
            HidePublishCourseControl();

            QuestionFactoryControl.Dispose();
            HideWhiteboardRecorder();
        }

        /// <summary>
        /// SequenceChanged may be raised off the UI thread. In that case the handler runs itself
        /// again through a synchronous Dispatcher.Invoke, so RefreshLoadLocalCourseList touches the
        /// list controls only on the UI thread.
        /// </summary>
        private void CourseControl_SequenceChanged()
        {
            if (Application.Current.Dispatcher.CheckAccess())
                RefreshLoadLocalCourseList();
            else
            {
                Application.Current.Dispatcher.Invoke(new SequenceChangedEventHandle(CourseControl_SequenceChanged), null);
            }
        }

        #region 事件

        #region 切换至选题库

        /// <summary>
        /// Hides the course view and shows the question factory. The factory is configured on every
        /// entry, not only the first.
        /// </summary>
        private void OnGotoQuestion(object sender, RoutedEventArgs e)
        {
            CourseViewGrid.Visibility = Visibility.Collapsed;
            QuestionFactoryControl.Visibility = Visibility.Visible;

            // 进入选题库，依赖布局状态，故要刷新题库课件列表
            QuestionFactoryControl.Config(_clientType);
        }

        #endregion

        #region 选择相应的数据类型

        /// <summary>
        /// Guests cannot switch source. Clicking the source already shown does nothing, which keeps
        /// the list from reloading on a repeated click.
        /// </summary>
        private void OnSelectLocalCourse(object sender, RoutedEventArgs e)
        {
            if (_clientType == DradarelClientType.Guest) return;

            if (_sourceType == CourseSourceType.Local) return;
            _sourceType = CourseSourceType.Local;

            SelectChanged(false);
            // The text box shows the keyword stored for the local source, not whatever was last
            // typed for the cloud source.
            KeywordTextBox.Text = _keyword;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _localQuery.IsSameWithDefault());
        }

        /// <summary>
        /// Guests are ignored here too. The text box and query button are restored from the cloud
        /// state before SelectChanged loads. The load itself reads the _cloudKeyword field, not the
        /// text box.
        /// </summary>
        private void OnSelectCloudCourse(object sender, RoutedEventArgs e)
        {
            if (_clientType == DradarelClientType.Guest) return;

            if (_sourceType == CourseSourceType.Cloud) return;
            _sourceType = CourseSourceType.Cloud;

            KeywordTextBox.Text = _cloudKeyword;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _cloudquery.IsSameWithDefault());
            SelectChanged(true);
        }

        /// <summary>
        /// Empties the local keyword and the text box, then resets only the filter of the current
        /// source. The button style is recomputed from that filter.
        /// </summary>
        private void ResetQuery()
        {
            _keyword = string.Empty;
            KeywordTextBox.Text = string.Empty;

            if (_sourceType == CourseSourceType.Cloud)
            {
                _cloudquery.Reset();
                SwitchQueryButtonStyle.SwitchStyle(QueryButton, _cloudquery.IsSameWithDefault());
            }
            else
            {
                _localQuery.Reset();
                SwitchQueryButtonStyle.SwitchStyle(QueryButton, _localQuery.IsSameWithDefault());
            }
        }

        // 因切换不同数据类型(云端课件和本地课件)，进行相应的控件显示
        private void SelectChanged(bool isCloud)
        {
            // Only teachers switch here; for guests the method does nothing.
            if (_clientType != DradarelClientType.Teacher) return;

            ShowDetailLayout(false);
            if (isCloud)
            {
                _sourceType = CourseSourceType.Cloud;
                // Cloud mode gets a fresh view model before the first page request. Local mode
                // reuses the existing local view model and only resets the viewer.
                CreateViewModel(DradarelClientType.Teacher, CourseSourceType.Cloud);
                FirstLoadCloudCourseList();
            }
            else
            {
                _sourceType = CourseSourceType.Local;
                CourseIncrementalViewer.Reset();
                FirstLoadLocalCourseList();
            }

            // Header layout, then data context, then edit bar reset. ChangeDataContext also clears
            // the list selection and sets single-select mode.
            UpdateCourseHeaderLayout(_clientType, _sourceType);
            ChangeDataContext(_clientType, _sourceType);
            CourseNewEditBar.Reset();
        }

        // 创建相应的VM,CoursesInfoListViewModel
        private void CreateViewModel(DradarelClientType clientType, CourseSourceType sourceType)
        {
            // Guests always get the local view model, whatever source type is passed. The local
            // model is bound to the app's local course manager and reports reordering through
            // SequenceChanged.
            if (clientType == DradarelClientType.Guest || sourceType == CourseSourceType.Local)
            {
                _localCourseListViewModel = new VeldaRel.ViewModel.Other.LocalCourseListViewModel();
                _localCourseListViewModel.Init(clientType, App.LocalDradarelCourseManager());
                _localCourseListViewModel.SequenceChanged += CourseControl_SequenceChanged;
            }
            else
            {
                _onlineCourseListViewModel = new OnlineCourseListViewModel();
            }
        }

        // 讲师,本地课件加载模式, 设置VM
        private void ChangeDataContext(DradarelClientType clientType, CourseSourceType sourceType)
        {
            // The edit bar and the viewer share the same view model, so delete and edit act on the
            // items the viewer shows.
            CourseNewEditBar.Reset();
            ResetCourseListAndViewModel();
            if (clientType != DradarelClientType.Guest && sourceType == CourseSourceType.Cloud)
            {   // 讲师　＋　云端课件
                // The cloud branch leaves the load state as it is. FirstLoadCloudCourseList keeps
                // the Loading layout until the command result arrives.
                CourseNewEditBar.DataContext = _onlineCourseListViewModel;
                CourseIncrementalViewer.DataContext = _onlineCourseListViewModel;
            }
            else
            {   // 游客　OR 讲师　＋　本地课件
                CourseNewEditBar.DataContext = _localCourseListViewModel;
                CourseIncrementalViewer.DataContext = _localCourseListViewModel;
                // Local data is read synchronously, so the list can be shown as complete right
                // away.
                ShowLoadStateLayout(LoadState.Complete);
            }
        }

        // 讲师,本地、云端课件加载模式, 设置控件显示
        private void UpdateCourseHeaderLayout(DradarelClientType clientType, CourseSourceType sourceType)
        {
            // The detail panel is told the source and client type before the header controls
            // change.
            DetailControl.Config(sourceType, clientType);
            if (clientType == DradarelClientType.Guest)
            {   // 游客               
                UpdateGuestCourseHeaderLayout();
            }
            else
            {
                if (sourceType == CourseSourceType.Local)
                {   // 讲师　＋　本地课件                   
                    UpdateLocalCourseHeaderLayout();
                }
                else if (sourceType == CourseSourceType.Cloud)
                {   // 讲师　＋　云端课件                   
                    UpdateOnlineCourseHeaderLayout();
                }
            }
        }

        //  游客头部控件显示
        private void UpdateGuestCourseHeaderLayout()
        {
            // Guests lose the source switch, keep the edit grid, and have the waiting indicator
            // hidden.
            SwitchCourseStackPanel.Visibility = Visibility.Collapsed;
            EditGrid.Visibility = Visibility.Visible;
            CourseListWaiting.Visibility = Visibility.Collapsed;
        }

        //  讲师 && 本地课件 头部控件显示
        private void UpdateLocalCourseHeaderLayout()
        {
            // A teacher with local courses sees both the source switch and the edit grid.
            SwitchCourseStackPanel.Visibility = Visibility.Visible;
            EditGrid.Visibility = Visibility.Visible;
        }

        // 讲师 && 在线课件 头部控件显示
        private void UpdateOnlineCourseHeaderLayout()
        {
            // In cloud mode the edit grid is collapsed, while the source switch stays visible.
            SwitchCourseStackPanel.Visibility = Visibility.Visible;
            EditGrid.Visibility = Visibility.Collapsed;
        }

        public void Config(DradarelClientType clientType, CourseSourceType sourceType)
        {
            // Once initialized, a later call, for example with a different client type, is ignored
            // and keeps the current state.
            if (_inited)
            {   // 修复了教师端登录后，学生身份进入课程库。
                return;
            }

            // 登陆账号类型
            _clientType = clientType;

            _sourceType = sourceType;

            // The viewer and query state are cleared before the layout and view models are set up
            // for this client type.
            CourseIncrementalViewer.Reset();

            ResetQuery();

            // 根据登陆类型, 更新显示
            ShowDetailLayout(false);
            UpdateCourseHeaderLayout(clientType, sourceType);
            CreateViewModel(_clientType, _sourceType);
            // The local view model is always created, even when the source is cloud. The local
            // load below and the local update handlers need it.
            if (_localCourseListViewModel == null) CreateViewModel(_clientType, CourseSourceType.Local);
            ChangeDataContext(_clientType, _sourceType);
            // The first local page is loaded here whatever the source type is. No cloud request is
            // sent by Config.
            FirstLoadLocalCourseList();

            _inited = true;
        }

        #endregion

        #region 课件课件

        /// <summary>
        /// Looks the course up by guid in the local course manager. An unknown guid changes
        /// nothing. When fromDetail is true, the detail control that raised the move is not called
        /// back.
        /// </summary>
        public void MoveCourseFromAssociateCourseManager(string guid, bool fromDetail = false)
        {
            var course = App.LocalDradarelCourseManager().Find(guid);
            if (course == null) return;

            MoveCourseOfList(guid, course);
            if (!fromDetail)
            {
                DetailControl.MoveCourseFromAssociateCourseManager(guid, course);
            }
        }

        private void MoveCourseOfList(string guid, DradarelCourse dradarelCourse)
        {
            // Every list item with a matching guid gets the new DradarelCourse, not only the first
            // match.
            foreach (CourseInfosViewModel t in _localCourseListViewModel.Items)
            {
                if (t.Guid == guid)
                {
                    t.DradarelCourse = dradarelCourse;
                }
            }
        }

        #endregion

        #region 加载云端课件　＋　本地课件

        private void FirstLoadLocalCourseList()
        {
            // Loading state hides the list until a result is known.
            ShowLoadStateLayout(LoadState.Loading);

            // 加载课件列表
            CourseIncrementalViewer.Reset();
            // The model is reset and searched with the current keyword and type filter, then page
            // one is read from index 0.
            _localCourseListViewModel.Reset();
            _localCourseListViewModel.Search(GetCurrentKeyword(), (DradarelCourseContentType)_localQuery.DradarelType);
            var data = _localCourseListViewModel.GetCourse(0, _localCourseListViewModel.OnePageSize);

            // 本地课件加载失败
            if (data == null)
            {
                // A null result means the read failed. The Repeat state shows the retry layout
                // instead of the list.
                ShowLoadStateLayout(LoadState.Repeat);
                ToastMessage("本地课件加载失败,参数错误。");
            }
            else
            {
                // Any non-null result, even an empty one, shows the list. The page count then
                // decides what the viewer is told. With OnePageSize 20: 0 items gives a toast and
                // AllLoaded, 7 items gives AllLoaded, and 20 items gives Successed, so the viewer
                // may ask for more.
                ShowLoadStateLayout(LoadState.Complete);
                // 数据为空
                if (data.Count == 0)
                {
                    ToastMessage("暂无本地课件。");
                    CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else if (data.Count < _localCourseListViewModel.OnePageSize)
                {
                    CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else
                    CourseIncrementalViewer.Notify(LoadResult.Successed);
            }
        }

        // 刷新，从头加载　＋　本地课件
        private void RefreshLoadLocalCourseList()
        {
            // Unlike the first load, this calls no Search and leaves the load layout unchanged. It
            // resets the model and rereads page one. It is called for pull-to-refresh and when
            // SequenceChanged fires.
            _localCourseListViewModel.Reset();
            var data = _localCourseListViewModel.GetCourse(0, _localCourseListViewModel.OnePageSize);

            // 加载失败
            if (data == null)
            {
                CourseIncrementalViewer.Notify(LoadResult.Failed);
            }
            // 数据为空
            else if (data.Count == 0 || data.Count < _localCourseListViewModel.OnePageSize)
            {
                // An empty page and a short page both end incremental loading.
                CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
                CourseIncrementalViewer.Notify(LoadResult.Successed);
        }

        // 增加加载　＋　本地课件
        private void IncreaseLoadLocalCourseList()
        {
            // Starts at the model's Index, which is where the next page begins. The result rules
            // match the refresh case.
            var data = _localCourseListViewModel.GetCourse(_localCourseListViewModel.Index, _localCourseListViewModel.OnePageSize);

            // 加载失败
            if (data == null)
            {
                CourseIncrementalViewer.Notify(LoadResult.Failed);
            }
            // 数据为空
            else if (data.Count == 0 || data.Count < _localCourseListViewModel.OnePageSize)
            {
                CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
                CourseIncrementalViewer.Notify(LoadResult.Successed);
        }

        #endregion

        #region 播放

        private void DoPlayCourse(PlayType type, DradarelCourseContentType contentType, string name, DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse)
        {
            // Packs the arguments into one play request. Courses started from the list are never
            // marked as related courses.
            var info = new CoursePlayInfo
            {
                PlayType = type,
                ContentType = contentType,
                Name = name,
                Course = course,
                ClassId = classId,
                CourseId = courseId,
                Guid = guid,
                IsNewCourse = isNewCourse,
                IsRelatedCourse = false,
            };

            OnPlayCourse(info);
        }

        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            // Video content goes to the imported-video player; every other content type goes to
            // the course player. Both players are created on first use.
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

        #endregion

        #region 列表按钮(播放)

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the list item. A tag that is not a CourseInfosViewModel
            // stops here.
            var info = (sender as Button).Tag as CourseInfosViewModel;
            if (info == null) return;

            // Offline courses play like local ones, from their DradarelCourse. Cloud courses pass no
            // course and are found by Id and Guid.
            if (info.TemplateType == CourseTemplateType.Local || info.TemplateType == CourseTemplateType.Offline)
            {
                // Local play needs no class id, course id or guid.
                DoPlayCourse(PlayType.Local, info.CourseContentType, info.Name, info.DradarelCourse, 0, 0, string.Empty, false);
            }
            else if (info.TemplateType == CourseTemplateType.Cloud)
            {
                // Cloud play has no course object; the player gets the cloud Id as courseId and
                // the Guid. Other template types start nothing.
                DoPlayCourse(PlayType.Cloud, info.CourseContentType, info.Name, null, 0, info.Id, info.Guid, false);
            }
        }

        #endregion

        #region 列表按钮(下载,上传)

        private void OnUploadOrDownload(object sender, RoutedEventArgs e)
        {
            // Upload and download buttons do nothing while the list is in multi-select edit mode.
            if (CourseNewEditBar.State == ToolbarState.Editing) return;

            var info = (sender as Button).Tag as CourseInfosViewModel;
            if (info == null) return;

            if (info.TemplateType == CourseTemplateType.Local)
            {
                // The upload runs to completion first. The list is then reloaded from page one
                // whatever the upload returned.
                UploadCourse(info.DradarelCourse);
                FirstLoadLocalCourseList();
            }
            else if (info.TemplateType == CourseTemplateType.Cloud)
            {
                // A cloud course starts a download request for its Id. The list is not reloaded
                // here.
                var requester = new CourseDownloadRequester(info.Id, false, 0);
                requester.Start();
            }
        }

        private void UploadCourse(DradarelCourse dradarelCourse)
        {
            // A return value above zero counts as success. Only then is the course moved out of
            // the associate space by its guid.
            int iRes = CourseCloudUploader.UploadCourse(dradarelCourse);
            string courseGuid = dradarelCourse.CourseGuid();
            if (iRes > 0)
            {
                /* 成功则把课件从本地课件管理器关联空间中移动到课件管理器 */
                MoveCourseFromAssociateCourseManager(courseGuid);
            }
        }

        #endregion

        #region 菜单(播放、上传、下载)功能

        #region 添加修改试题

        private void ShowTestQuestionsControl()
        {
            // Adds the question editor on first use and subscribes to it. A non-null field marks
            // the editor as shown.
            if (_testQuestionsControl == null)
            {
                _testQuestionsControl = VeldaRel.Views.Container.ViewManager.Instance().Add<VeldaRel.Views.Teacher.MyCourse.Question.TestQuestionsControl>();
                _testQuestionsControl.NotifyQuestionCountChanged += TestQuestionsControl_OnNotifyQuestionCountChanged;
                _testQuestionsControl.Complete += TestQuestionsControl_Complete;
            }
        }

        private void HideTestQuestionsControl()
        {
            if (_testQuestionsControl != null)
            {
                // The editor is removed from ViewManager and then the field is cleared, so the
                // next Show creates a new editor.
                VeldaRel.Views.Container.ViewManager.Instance().Remove(_testQuestionsControl);
                _testQuestionsControl.NotifyQuestionCountChanged -= TestQuestionsControl_OnNotifyQuestionCountChanged;
                _testQuestionsControl = null;
            }
        }

        private void TestQuestionsControl_OnNotifyQuestionCountChanged(DradarelCourse course, int questionCount)
        {
            // The list entry is refreshed only when a course is given. The count always goes to
            // the detail panel.
            if (course != null)
            {
                _localCourseListViewModel.UpdateCourse(course);
            }
            DetailControl.UpdateQuestionCount(questionCount);
        }

        private void TestQuestionsControl_Complete(DradarelCourse course, CourseSourceType sourceType, DradarelCourseContentType contentType, bool isNewHomework)
        {
            // The editor closes before anything else runs.
            HideTestQuestionsControl();

            // Only a newly created local homework with a course goes on to publishing. Any other
            // completion just closes the editor.
            if (isNewHomework
                && sourceType == CourseSourceType.Local
                && contentType == DradarelCourseContentType.Homework
                && course != null)
            {
                var courseInfo = course.CourseInfo();
                // Names, subject, stage, grade and tag come from the course's CourseInfo. CourseId
                // and Duration are set to 0 and deletion is allowed.
                var model = new CourseAboutPublishInfo
                {
                    Course = course,
                    CourseId = 0,
                    CourseName = courseInfo.name,
                    Duration = 0,
                    SubjectId = courseInfo.subject_type,
                    SubjectName = courseInfo.subject_name,
                    Guid = courseInfo.guid,
                    StageId = courseInfo.study_stage,
                    StageName = courseInfo.study_stage_name,
                    GradeId = courseInfo.grade,
                    GradeName = courseInfo.grade_name,
                    Tag = courseInfo.tag,
                    CanDelete = true
                };

                OnPublishCourse(sourceType, IntoPublishType.NewHomework, model, null);
            }
        }
        #endregion

        #region 发布课件

        private void ShowPublishCourseControl()
        {
            // The publish control is created once and wired to five events. Hide removes the same
            // five, so the pair must be kept in step when events are added.
            if (_publishCourseControl == null)
            {
                _publishCourseControl = VeldaRel.Views.Container.ViewManager.Instance().Add<VeldaRel.Views.Teacher.MyCourse.Course.PublishCourseControl>();
                _publishCourseControl.UpdateCourseInfo += PublishCourseControl_OnUpdateCourseInfo;
                _publishCourseControl.NotifyPublishResult += PublishCourseControl_OnNotifyPublishResult;
                _publishCourseControl.Complete += _publishCourseControl_Complete;
                _publishCourseControl.UpdateClassList += PublishCourseControl_OnUpdateClassList;
                _publishCourseControl.MoveCourseFromAssociateCourseManagerNotify += PublishCourseControl_OnMoveCourseFromAssociateCourseManagerNotify;
            }
        }

        private void HidePublishCourseControl()
        {
            if (_publishCourseControl != null)
            {
                // The control is removed from ViewManager and its handlers are detached, then the
                // field is cleared.
                VeldaRel.Views.Container.ViewManager.Instance().Remove(_publishCourseControl);
                _publishCourseControl.UpdateCourseInfo -= PublishCourseControl_OnUpdateCourseInfo;
                _publishCourseControl.NotifyPublishResult -= PublishCourseControl_OnNotifyPublishResult;
                _publishCourseControl.Complete -= _publishCourseControl_Complete;
                _publishCourseControl.UpdateClassList -= PublishCourseControl_OnUpdateClassList;
                _publishCourseControl.MoveCourseFromAssociateCourseManagerNotify -= PublishCourseControl_OnMoveCourseFromAssociateCourseManagerNotify;
                _publishCourseControl = null;
            }
        }

        private void PublishCourseControl_OnUpdateCourseInfo(VeldaRel.Business.Enum.CourseSourceType sourceType, VeldaRel.Bridger.Course.DradarelCourse course)
        {
            // 课件本地发布后会触发此方法
            if (sourceType == CourseSourceType.Local)
            {
                _localCourseListViewModel.UpdateCourse(course);
                DetailControl.UpdateDetailInfo(course);
            }
        }

        private void PublishCourseControl_OnUpdateClassList(CourseSourceType sourceType, DradarelCourse dradarelCourse, int courseId, IntoPublishType type, int count)
        {
            // Forwarded unchanged to the detail panel.
            DetailControl.UpdateClassList(sourceType, dradarelCourse, courseId, type, count);
        }

        private void PublishCourseControl_OnNotifyPublishResult(IntoPublishType type, bool resumeRecord, DradarelCourse course, bool canDelete)
        {
            // For recording and editing, resumeRecord reopens the recorder, reusing the existing
            // instance if there is one. Otherwise the recorder is uninitialized and removed. Both
            // branches use the recorder field, so a recorder is expected to be open.
            if (type == IntoPublishType.Record || type == IntoPublishType.EditDradarel)
            {
                if (resumeRecord)
                {
                    ShowWhiteboardRecorder();
                    _whiteboardRecorder.Show(canDelete);
                }
                else
                {
                    _whiteboardRecorder.Uninitialize();
                    HideWhiteboardRecorder();
                }
            }
            else if (type == IntoPublishType.NewHomework)
            {
                // For a new homework, resuming reopens the question editor on the same course. A
                // false resumeRecord and other publish types do nothing here.
                if (resumeRecord)
                {
                    ShowTestQuestionsControl();
                    _testQuestionsControl.SetQuestions(course, _clientType, DradarelCourseContentType.Homework, true);
                }
            }
        }

        private void _publishCourseControl_Complete()
        {
            // Finishing the publish screen detaches and drops it.
            HidePublishCourseControl();
        }

        private void PublishCourseControl_OnMoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            // Forwarded with fromDetail false, so the detail panel is updated too.
            MoveCourseFromAssociateCourseManager(guid);
        }

        #endregion

        #endregion

        #region 过程菜单(编辑、发布)事件
       
        // 编辑已存在课件
        public event EditCourseEventHandle EditCourse;
        protected virtual void OnEditCourse(DradarelCourse course, bool isEdit, ObservableCollection<PublishClassInfos> classList)
        {
            // The delegate is copied before the null check, so a handler removed between the check
            // and the call cannot cause a null call.
            var e = EditCourse;
            if (e != null) e(course, isEdit, classList);
        }

        // 过程菜单(发布)方法
        protected virtual void OnPublishCourse(VeldaRel.Business.Enum.CourseSourceType sourceType, IntoPublishType intoType, CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> classlist)
        {
            ShowPublishCourseControl();
            // Teacher publishing is turned on only for the Teacher client type. No recorder is
            // passed, because this route does not start from a recording.
            _publishCourseControl.SetTeacherPublish(_clientType == DradarelClientType.Teacher, true);
            _publishCourseControl.Config(sourceType, null, intoType, info, classlist);
        }

        #endregion

        #region 列表事件

        private void ChangeCourseListBoxSelectionMode(bool multi)
        {
            // Multiple selection is used only while choosing courses to delete.
            CourseIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ClearCourseListSelected()
        {
            // An index of -1 clears the selection.
            CourseIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        #endregion

        #region　菜单栏改变状态

        // 添加新课件菜单标记状态方法（为下次新建课件做准备）　
        private void ResetCourseListAndViewModel()
        {
            // The list goes back to single selection with nothing selected.
            ChangeCourseListBoxSelectionMode(false);
            ClearCourseListSelected();

            // Only a teacher in cloud mode gets the query button made visible here. Every other
            // case leaves it as it is.
            if (_clientType == DradarelClientType.Teacher)
            {             
                if (_sourceType == CourseSourceType.Local) 
                {
                }
                else
                {
                    QueryButton.Visibility = Visibility.Visible;
                }
            }
        }

        // 过程菜单栏编辑事件方法
        private void CourseNewEditBar_OnEdit()
        {
            // Entering edit mode clears any prior selection before multi-select starts and locks
            // the search controls.
            ChangeCourseListBoxSelectionMode(true);
            ClearCourseListSelected();
            ChangedButtonStateByEditState(true);
        }

        // 课件编辑模式下，点击完成事件方法
        private void CourseNewEditBar_OnFinish()
        {
            // The selection is kept as it is; only the mode and the controls change back.
            ChangeCourseListBoxSelectionMode(false);
            ChangedButtonStateByEditState(false);
        }

        // 课件列表删除事件方法
        private void CourseNewEditBar_OnDelete()
        {
            // Any answer other than Yes cancels the deletion.
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的课件都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

            var list = CourseIncrementalViewer.IncreaseListBox.SelectedItems;
            // Every selected item must be a CourseInfosViewModel, or the cast fails.
            var wktlist = list.Cast<CourseInfosViewModel>().ToList();
            if (_sourceType == CourseSourceType.Cloud)
            {
                // Cloud deletion is asynchronous. The list is reloaded in
                // DeleteCloudCourse_NotifyResult, not here.
                var courseIdList = wktlist.Select(t => t.Id).ToList();
                PostNewDeleteCloudCourseCommand(courseIdList);
            }
            else if (_sourceType == CourseSourceType.Local)
            {
                // Local items are removed synchronously, then the detail panel closes and page one
                // is reloaded.
                _localCourseListViewModel.Remove(wktlist);
                ClearCourseListSelected();
                ShowDetailLayout(false);
                FirstLoadLocalCourseList();
            }
            // The edit bar is reset for both sources, in the cloud case before the delete result
            // arrives.
            CourseNewEditBar.Reset();
        }

        private void CourseNewEditBar_OnEditStateChanged(ToolbarState state)
        {
            if (state == ToolbarState.Editing)
            {
                // While editing, pull refresh and incremental loading are disabled, so the item
                // set does not change during selection.
                CourseIncrementalViewer.CanRefresh = false;
                CourseIncrementalViewer.CanIncrease = false;
                ChangeCourseListBoxSelectionMode(true);
                ChangedButtonStateByEditState(true);
            }
            else
            {
                CourseIncrementalViewer.CanRefresh = true;
                CourseIncrementalViewer.CanIncrease = true;
                ChangeCourseListBoxSelectionMode(false);
                ChangedButtonStateByEditState(false);
            }
        }

        private void ChangedButtonStateByEditState(bool editing)
        {
            // 非编辑状态
            if (!editing)
            {
                // Leaving edit mode always shows the query button again, in local mode as well.
                QueryButton.Visibility = Visibility.Visible;

                EditGrid.IsEnabled = true;
                KeywordTextBox.IsEnabled = true;
            }
            else// 编辑状态
            {
                // Editing disables the edit grid and the keyword box and hides the query button.
                EditGrid.IsEnabled = false;
                QueryButton.Visibility = Visibility.Collapsed;
                KeywordTextBox.IsEnabled = false;
            }
        }

        #endregion

        #region 课件列表事件
        
        // 点击课件列表课件项事件
        private void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // Item clicks open the detail panel only in the PreEdit toolbar state. Taps made while
            // selecting for deletion do not show details.
            if (CourseNewEditBar.State != ToolbarState.PreEdit)
            {
                return;
            }

            // An index below zero, meaning nothing is selected, opens nothing.
            var select = CourseIncrementalViewer.IncreaseListBox.SelectedIndex;
            if (select < 0) return;
            // The detail panel is shown before its content is set from the selected item.
            ShowDetailLayout(true);

            // The selected index is used directly as an index into the bound view model's Items,
            // so the list box order must match Items.
            if (_clientType == DradarelClientType.Guest || (_clientType == DradarelClientType.Teacher && _sourceType == CourseSourceType.Local))
            {
                OnSelectLocalCourse(select);
            }
            else
            {   // 讲师 && 云端课件
                OnSelectOnlineCourse(select);
            }
        }

        private void CourseIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CourseNewEditBar.State == ToolbarState.Editing)
            {
                // The delete count tracks the selection only in edit mode.
                CourseNewEditBar.WillDeleteCount = CourseIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }

        #endregion

        #region 加载课件列表事件

        // 刷新、增量加载控件回调
        private void CourseIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Actions other than Refresh and Increase are ignored.
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    CourseIncrement_OnRefresh();
                    break;
                case LoadAction.Increase:
                    CourseIncrement_OnIncrease();
                    break;
                default:
                    break;
            }
        }

        // 刷新加载事件方法
        private void CourseIncrement_OnRefresh()
        {
            // The detail panel closes on refresh, since the selected item may no longer be in the
            // list.
            ShowDetailLayout(false);
            if (_sourceType == CourseSourceType.Local)
            {   // 讲师 && 本地课件
                RefreshLoadLocalCourseList();
            }
            else if (_sourceType == CourseSourceType.Cloud)
            {   // 讲师 && 云端课件
                RefreshLoadCloudCourseList();
            }
        }

        // 增量加载事件方法
        private void CourseIncrement_OnIncrease()
        {
            // Appends the next page for the current source. The detail panel stays open.
            if (_sourceType == CourseSourceType.Local)
            {   // 讲师 && 本地课件
                IncreaseLoadLocalCourseList();
            }
            else if (_sourceType == CourseSourceType.Cloud)
            {   // 讲师 && 云端课件
                IncreaseLoadCloudCourseList();
            }
        }

        // 在课件列表选择本地课件事件
        private void OnSelectLocalCourse(int index)
        {
            try
            {
                // An out-of-range index or a missing course is caught and logged instead of being
                // thrown out of the click handler.
                var find = _localCourseListViewModel.Items[index];
                DradarelCourse course = find.DradarelCourse;
                DetailControl.WatchLocalCourse(course);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        // 在课件列表选择云端课件事件
        private void OnSelectOnlineCourse(int index)
        {
            // The cloud path has no try block and passes only the cloud Id, so the detail panel
            // loads the rest itself.
            var find = _onlineCourseListViewModel.Items[index];
            DetailControl.WatchOnlineCourse(find.Id);
        }

        #endregion

        #region Utility

        private void ToastMessage(string message)
        {
            // All user messages in this control go through the shared toaster.
            Toaster.Toast(message);
        }

        #endregion

        #region 修改控制

        private void ShowCourseListLayout(bool visible)
        {
            // Collapsed rather than Hidden, so the list takes no space while waiting.
            CourseIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetailLayout(bool visible)
        {
            // Collapsed rather than Hidden, so the detail panel takes no layout space.
            DetailControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            // The list is visible only in the Complete state. Loading and Repeat show the waiting
            // control instead.
            ShowCourseListLayout(state == LoadState.Complete);
            CourseListWaiting.State = state;
        }

        #endregion

        #region 切换数据类型

        private void OnTryLoadCourseList()
        {
            // Reloads page one for the current source; any source other than Cloud is treated as
            // local.
            ShowDetailLayout(false);

            if (_sourceType == CourseSourceType.Cloud)
            {   // 讲师 && 云端课件
                FirstLoadCloudCourseList();
            }
            else
            {   // 讲师 && 本地课件
                FirstLoadLocalCourseList();
            }
        }
        #endregion

        #region 新建课件

        // 录制课件
        private void OnNewCourse(object sender, RoutedEventArgs e)
        {
            // A non-empty local keyword is cleared first. ResetQuery empties _keyword, so Search
            // then runs with an empty string and the default filter.
            if (!string.IsNullOrWhiteSpace(_keyword))
            {
                ResetQuery();
                _localCourseListViewModel.Search(_keyword, (DradarelCourseContentType)_localQuery.DradarelType);
            }

            // The new course is created and named but not appended to the manager here. The
            // recorder receives it directly.
            var dradarelCourse = App.LocalDradarelCourseManager().CreateCourse(null, DradarelCourseContentType.Dradarel);
            dradarelCourse.SetName("未命名");

            ShowWhiteboardRecorder();
            // Starts as a new recording, not an edit, with no class list and deletion allowed.
            _whiteboardRecorder.StartRecord(dradarelCourse, false, null, true);
        }

        // 视频导入至本地课件菜单
        private void OnImportVideo(object sender, RoutedEventArgs e)
        {
            if (_clientType != DradarelClientType.Teacher)
            {
                // Non-teachers cannot import. A Yes answer replaces the current view with the
                // login page.
                if (System.Windows.MessageBox.Show(Application.Current.MainWindow, "请先使用教师账号进行登录。\n确定要登录吗？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    //跳转登陆界面
                    ViewManager.Instance().Replace(new VeldaRel.Views.Login.LoginPage());
                }
            }
            else
            {
                string videoFile = FileFilterDialog.ImortVideo("导入视频", "视频文件|*.m3u8;*.asf;*.wmv;*.avi;*.flv;*.mkv;*.mov;*.mp4;*.3gp;*.mgp;*.ts;*.mpg;*.mpeg;");
                // A cancelled dialog returns an empty path, which ends the import.
                if (string.IsNullOrWhiteSpace(videoFile))
                {
                    return;
                }

                // Only an explicit No aborts; any other result proceeds.
                if (MessageBoxResult.No == MessageBox.Show(Application.Current.MainWindow, "确定要导入\"" + videoFile + "\"视频文件吗？开始导入后将不能取消", "", MessageBoxButton.YesNo))
                {
                    return;
                }

                // The import runs in a modal window. Success without a course only shows a toast.
                var result = ImportVideoWindow.Import(Application.Current.MainWindow, videoFile);
                if (result.Suc)
                {
                    if (result.DradarelCourse == null)
                    {
                        ToastMessage("视频的WktCourse为null");
                        return;
                    }

                    CourseAboutPublishInfo info = new CourseAboutPublishInfo
                    {
                        Course = result.DradarelCourse,
                        CourseName = "未命名",
                        CanDelete = true
                    };
                    // An imported video goes straight to the publish screen with the current
                    // source type.
                    OnPublishCourse(_sourceType, IntoPublishType.ImportVideo, info, null);
                }
            }
        }

        #endregion

        #region 网站独有
        // 新建作业单
        private void OnNewHomework(object sender, RoutedEventArgs e)
        {
            // A null course from the manager ends here with a toast.
            var dradarelCourse = App.LocalDradarelCourseManager().CreateCourse(null, DradarelCourseContentType.Homework);
            if (dradarelCourse == null)
            {
                ToastMessage("新建作业单失败。");
                return;
            }
            dradarelCourse.SetName("未命名作业单");

            // Unlike the recorder path, the homework is appended to the manager at once. Any
            // non-zero result counts as failure.
            if (App.LocalDradarelCourseManager().Append(dradarelCourse) != 0)
            {
                ToastMessage("新建作业单失败。");
                return;
            }

            ShowTestQuestionsControl();
            // The question editor opens on the new homework. Its Complete handler may pass the
            // homework on to publishing.
            _testQuestionsControl.SetQuestions(dradarelCourse, _clientType, DradarelCourseContentType.Homework, true);
        }

        #endregion

        #region 加载课件列表

        // 登录后主动加载展示处理云端数据
        private void FirstLoadCloudCourseList()
        {
            // Cloud pages are 1-based, while local reads start at index 0. The Loading layout
            // remains until the callback.
            CourseIncrementalViewer.Reset();
            ShowLoadStateLayout(LoadState.Loading);
            PostNewGetCloudCourseListCommand(HandleType.FirstLoad, 1, _onlineCourseListViewModel.OnePageSize, _cloudKeyword, _cloudquery.StageId, _cloudquery.GradeId, _cloudquery.SubjectId, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_cloudquery.DradarelType));
        }

        // 下拉刷新云端数据
        private void RefreshLoadCloudCourseList()
        {
            // Pull refresh asks for page 1 again without changing the load layout.
            PostNewGetCloudCourseListCommand(HandleType.Refresh, 1, _onlineCourseListViewModel.OnePageSize, _cloudKeyword, _cloudquery.StageId, _cloudquery.GradeId, _cloudquery.SubjectId, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_cloudquery.DradarelType));
        }

        // 增量加载云端数据
        private void IncreaseLoadCloudCourseList()
        {
            // Asks for the page after the last one received. For example, PageIndex 2 requests
            // page 3.
            PostNewGetCloudCourseListCommand(HandleType.IncreaseLoad, _onlineCourseListViewModel.PageIndex + 1, _onlineCourseListViewModel.OnePageSize, _cloudKeyword, _cloudquery.StageId, _cloudquery.GradeId, _cloudquery.SubjectId, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_cloudquery.DradarelType));
        }

        private void PostNewGetCloudCourseListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int stageId, int gradeId, int subjectId, int courseTypes)
        {
            // Every cloud request carries the logged-in user's Id as TeacherId. The type filter is
            // converted by FunConst.DradarelCourseTypeToEnum.
            var cmd = new CommandOfGetCloudCourseList
            {
                HandleType = type,
                DeliveryParam = new CloudCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = UserConfigInfos.Instance().Id,
                    KeyWord = keyword,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    CourseTypes = courseTypes
                }
            };
            // Each new command gets its own NotifyResult subscription before it starts.
            cmd.NotifyResult += CloudCourseList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        // 加载，刷新，下载完后的课件列表处理事件回调方法
        private void CloudCourseList_NotifyResult(VeldaRel.Business.Cmd.Command cmd)
        {
            // The viewer is told the result before any list change.
            CourseIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the retry layout. Every failure shows the
                // command's error message.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // On success the model is a PagedList of cloud items.
                var imodel = (cmd.Model as PagedList<CloudCourseListItemModel>);
                var wktdatas = imodel.Items;
                switch (cmd.HandleType)
                {
                    // The first load resets the list. An empty page only shows a toast.
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(LoadState.Complete);
                        _onlineCourseListViewModel.Reset();
                        if (wktdatas == null || wktdatas.Count == 0)
                        {
                            ToastMessage("暂无课件列表.");
                        }
                        else
                        {
                            _onlineCourseListViewModel.AddCourseList(wktdatas, CourseTemplateType.Cloud);
                        }
                        break;
                    // Refresh replaces the whole list with page one.
                    case HandleType.Refresh:
                        _onlineCourseListViewModel.Reset();
                        _onlineCourseListViewModel.AddCourseList(wktdatas, CourseTemplateType.Cloud);
                        break;
                    // Incremental loads append to the existing items.
                    case HandleType.IncreaseLoad:
                        _onlineCourseListViewModel.AddCourseList(wktdatas, CourseTemplateType.Cloud);
                        break;
                }
            }
        }

        #endregion

        #region 删除课件

        private void PostNewDeleteCloudCourseCommand(IList<int> courseIdList)
        {
            // The whole control is disabled while the delete request runs and re-enabled in the
            // callback.
            this.IsEnabled = false;
            var cmd = new CommandOfDeleteCloudCourse
            {
                DeliveryParam = new DeleteCloudCourseParams
                {
                    CourseIdList = courseIdList,
                    TeacherId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += DeleteCloudCourse_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void DeleteCloudCourse_NotifyResult(VeldaRel.Business.Cmd.Command cmd)
        {
            // Re-enabled and returned to single selection for both outcomes.
            this.IsEnabled = true;
            ClearCourseListSelected();
            ChangeCourseListBoxSelectionMode(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // After a successful delete, page one is requested again.
                ShowDetailLayout(false);
                FirstLoadCloudCourseList();
            }
        }

        #endregion

        #region 教学内容事件

        private void RelevantInfoControl_OnRelatedInfoCountChanged(int count)
        {
            // Forwards the new related-info count to the detail panel.
            DetailControl.UpdateRelatedInfoCount(count);
        }

        #endregion

        #region 查询事件

        // 点击查询按钮事件
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            if (_sourceType == CourseSourceType.Cloud)
            {
                // The filter dialog opens with the current cloud filter.
                var query = CloudCourseQueryWindow.Show(Application.Current.MainWindow, _cloudquery.StageId, _cloudquery.GradeId, _cloudquery.SubjectId, (DradarelCourseContentType)_cloudquery.DradarelType);

                if (query.Suc)
                {
                    // On confirm, the filter is replaced and the keyword is taken from the text
                    // box as it is, untrimmed, unlike SetCurrentKeyword.
                    _cloudquery = query;
                    _cloudKeyword = KeywordTextBox.Text;
                    SwitchQueryButtonStyle.SwitchStyle(QueryButton, _cloudquery.IsSameWithDefault());

                    ShowDetailLayout(false);
                    FirstLoadCloudCourseList();
                }
            }
            else
            {
                // The local dialog opens with only the type filter.
                var query = LocalCourseQueryWindow.Show(Application.Current.MainWindow, (DradarelCourseContentType)_localQuery.DradarelType);
                if (query.Suc)
                {
                    // On confirm, the local filter and keyword are stored in the same way, then
                    // page one is reloaded.
                    _localQuery = query;
                    _keyword = KeywordTextBox.Text;
                    SwitchQueryButtonStyle.SwitchStyle(QueryButton, _localQuery.IsSameWithDefault());

                    ShowDetailLayout(false);
                    FirstLoadLocalCourseList();
                }
            }
        }
        #endregion

        #region 题库课件事件

        private void QuestionFactoryControl_OnGotoCourseView()
        {
            // For teachers, SelectChanged already loads page one. For guests it returns at once,
            // so the load below is what refreshes the list.
            SelectChanged(false);
            KeywordTextBox.Text = _keyword;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _localQuery.IsSameWithDefault());
            CourseViewGrid.Visibility = Visibility.Visible;
            QuestionFactoryControl.Visibility = Visibility.Collapsed;

            // The local button is checked to match the local list being shown.
            LocalCourseButton.IsChecked = true;
            FirstLoadLocalCourseList();
        }

        #endregion

        #region 教师输入探矿事件

        // teacher in textbox
        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts a search; other keys only edit the text.
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            ShowDetailLayout(false);
            // The loading layout is set before the keyword is stored and page one is loaded for
            // the current source.
            ShowLoadStateLayout(LoadState.Loading);

            SetCurrentKeyword();
            if (_sourceType == CourseSourceType.Local)
            {
                FirstLoadLocalCourseList();
            }
            else
            {
                FirstLoadCloudCourseList();
            }
        }

        private void SetCurrentKeyword()
        {
            if (_sourceType == CourseSourceType.Local)
            {
                // The keyword is trimmed before being stored for the current source.
                _keyword = KeywordTextBox.Text.Trim();
            }
            else
            {
                _cloudKeyword = KeywordTextBox.Text.Trim();
            }
        }

        private string GetCurrentKeyword()
        {
            if (_sourceType == CourseSourceType.Local)
            {
                // Returns the keyword of the current source, so the same call serves both loads.
                return _keyword;
            }
            else
            {
                return _cloudKeyword;
            }
        }

        #endregion

        #region 录制白板

        private void ShowWhiteboardRecorder()
        {
            // The recorder is created once and wired to three events plus visibility changes.
            // HideWhiteboardRecorder removes the same four.
            if (_whiteboardRecorder == null)
            {
                _whiteboardRecorder = VeldaRel.Views.Container.ViewManager.Instance().Add<WhiteboardRecorder>();
                _whiteboardRecorder.IsVisibleChanged += WhiteboardRecorder_OnIsVisibleChanged;
                _whiteboardRecorder.SaveCourse += WhiteboardRecorder_OnSaveCourse;
                _whiteboardRecorder.AddQuestion += WhiteboardRecorder_OnAddQuestion;
                _whiteboardRecorder.PreviewCourse += WhiteboardRecorder_OnPreviewCourse;
            }
        }

        private void HideWhiteboardRecorder()
        {
            if (_whiteboardRecorder != null)
            {
                // The recorder is removed from ViewManager and unsubscribed, and the field is
                // cleared.
                VeldaRel.Views.Container.ViewManager.Instance().Remove(_whiteboardRecorder);
                _whiteboardRecorder.IsVisibleChanged -= WhiteboardRecorder_OnIsVisibleChanged;
                _whiteboardRecorder.SaveCourse -= WhiteboardRecorder_OnSaveCourse;
                _whiteboardRecorder.AddQuestion -= WhiteboardRecorder_OnAddQuestion;
                _whiteboardRecorder.PreviewCourse -= WhiteboardRecorder_OnPreviewCourse;
                _whiteboardRecorder = null;
            }
        }

        private void WhiteboardRecorder_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void WhiteboardRecorder_OnSaveCourse(ref DradarelRecorder recorder, DradarelCourse course, bool isEdit, ref ObservableCollection<PublishClassInfos> classList, bool canDelete)
        {
            // A save from the recorder opens the publish screen over it, with the recorder passed
            // by reference.
            ShowPublishCourseControl();
            _publishCourseControl.SetTeacherPublish(_clientType == DradarelClientType.Teacher, true);

            // The course's CourseInfo supplies every descriptive field, and canDelete comes from
            // the recorder.
            var courseInfo = course.CourseInfo();

            var model = new CourseAboutPublishInfo
            {
                Course = course,
                CourseName = courseInfo.name,
                SubjectId = courseInfo.subject_type,
                SubjectName = courseInfo.subject_name,
                Guid = courseInfo.guid,
                StageId = courseInfo.study_stage,
                StageName = courseInfo.study_stage_name,
                GradeId = courseInfo.grade,
                GradeName = courseInfo.grade_name,
                Tag = courseInfo.tag,
                CanDelete = canDelete
            };
            // isEdit decides between EditDradarel and Record. These are the two types handled in
            // PublishCourseControl_OnNotifyPublishResult.
            _publishCourseControl.Config(CourseSourceType.Local, recorder, isEdit ? IntoPublishType.EditDradarel : IntoPublishType.Record, model, classList);
        }

        private void WhiteboardRecorder_OnAddQuestion(ref DradarelCourse dradarelCourse)
        {
            // Questions added while recording use the Dradarel content type and are not marked as
            // a new homework.
            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(dradarelCourse, _clientType, DradarelCourseContentType.Dradarel, false);
        }

        private void WhiteboardRecorder_OnPreviewCourse(DradarelCourse course)
        {
            // The preview plays the recorder's course without a watch log.
            var courseInfo = course.CourseInfo();
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Preview,
                ContentType = DradarelCourseContentType.Dradarel,
                Name = courseInfo.name,
                Course = course,
                NeedWatchLog = false,
                IsPreview = true
            };

            ShowPlayerViewer();
            _playerViewer.OpenCourse(_clientType, info);
        }

        #endregion

        #region 课件播放器

        private void ShowPlayerViewer()
        {
            if (_playerViewer == null)
            {
                // Its finish and continue events return control to the recorder.
                _playerViewer = VeldaRel.Views.Container.ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.FinishRecord += PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord += PlayerViewer_OnContinueRecord;
                _playerViewer.Goback += PlayerViewer_OnGoback;
            }
        }

        private void PlayerViewer_OnFinishRecord()
        {
            // The player is removed before the recorder finishes, and the recorder must still
            // exist.
            RemovePlayer();
            _whiteboardRecorder.FinishRecord();
        }

        private void PlayerViewer_OnContinueRecord(int time)
        {
            // The recorder resumes at the time reported by the player.
            RemovePlayer();
            _whiteboardRecorder.ContinueRecord(time);
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            // Going back only closes the player; the recorder is left as it was.
            RemovePlayer();
        }

        private void RemovePlayer()
        {
            // The player is removed from ViewManager and unsubscribed, and the field is cleared.
            if (_playerViewer != null)
            {
                VeldaRel.Views.Container.ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.FinishRecord -= PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord -= PlayerViewer_OnContinueRecord;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        #endregion

        #region  导入的视频播放控制

        private void ShowBaiduVideoPlayer()
        {
            // The imported-video player is created on first use.
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = VeldaRel.Views.Container.ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
            }
        }

        private void _baiduVideoPlayerViewer_Goback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            // The player detaches itself on Goback and the field is cleared, so the next video
            // gets a new player.
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        #endregion

        #region decision
        /// <summary>
        ///  一些播放按钮提示信息点击，会出现重叠。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Marking the stylus event handled stops it from routing further.
            e.Handled = true;
        }
        #endregion

        #region 教学内容

        private void RelevantInfoControl_OnGoback()
        {
            // Only collapses the panel; its configuration is kept.
            RelevantInfoControl.Visibility = Visibility.Collapsed;
        }

        private void DetailControl_OnUpdateCourseInfo(DradarelCourse course)
        {
            // A null course is ignored.
            if (course == null) return;

            var info = course.CourseInfo();
            // Only the first item with the matching guid is updated. An empty tag shows
            // SiteConst.NullTagStr instead.
            var founded = _localCourseListViewModel.Items.Where(t => t.Guid == info.guid);
            foreach (var t in founded)
            {
                t.Name = info.name;
                t.PublishTime = info.last_modify_time;
                t.Tag = string.IsNullOrWhiteSpace(info.tag) ? SiteConst.NullTagStr : info.tag;

                break;
            }
        }

        private void DetailControl_OnEditCourse(DradarelCourse course, bool isEdit, ObservableCollection<PublishClassInfos> list, bool canDelete)
        {
            // Editing from the detail panel reopens the recorder with the course's class list.
            ShowWhiteboardRecorder();
            _whiteboardRecorder.StartRecord(course, isEdit, list, canDelete);
        }

        private void DetailControl_OnPublishCourse(CourseSourceType sourceType, IntoPublishType publishType, CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> list)
        {
            // Detail publishes go through the same path as every other publish.
            OnPublishCourse(sourceType, publishType, info, list);
        }

        private void DetailControl_OnMoveCourse(string guid)
        {
            // fromDetail is true, so the detail panel is not updated again.
            MoveCourseFromAssociateCourseManager(guid, true);
        }

        private void DetailControl_OnUpdateQuestion(DradarelCourse course, int count)
        {
            // Updates the first matching item's time and question count. The course is not checked
            // for null.
            var info = course.CourseInfo();
            var founded = _localCourseListViewModel.Items.Where(t => t.Guid == info.guid);
            foreach (var t in founded)
            {
                t.PublishTime = info.last_modify_time;
                t.QuestionCount = count;

                break;
            }
        }

        private void DetailControl_OnWatchRelatedInfo(RelatedInfo info)
        {
            // A local course supplies its ext info directly from the course.
            if (info.SourceType == CourseSourceType.Local)
            {
                var extInfo = info.Course.ExtInfo();
                RelevantInfoControl.Config(extInfo, _clientType);
            }
            else
            {
                // A cloud item needs an ext file and a non-zero count. Otherwise a toast is shown
                // and the panel stays hidden.
                if (string.IsNullOrWhiteSpace(info.ExtFile) || info.RelatedInfoCount == 0)
                {
                    ToastMessage("当前没有关联内容");
                    return;
                }

                RelevantInfoControl.Config(info.ExtGuid, info.ExtVersion, info.ExtFile, _clientType);
            }

            // The panel is shown only after it has been configured.
            RelevantInfoControl.Visibility = Visibility.Visible;
        }
        #endregion

        #endregion

    }
}

/*
 * Runs a course panel for teachers and guests, with a paged list of local or cloud courses, a
 * detail pane, and pop-up controls for recording, test questions, publishing, notices, sharing and
 * playback. Config sets the client and source types once, builds the list view models and loads
 * the first local page. Switching source, searching, querying and retrying all rebuild the list
 * through the first-load, refresh and increase paths, and each path reports back to
 * CourseIncrementalViewer through Notify. Selecting a row fills the single shared
 * _detailsViewModel, straight from the local DradarelCourse, or for cloud rows through a
 * timer-delayed detail command that then chains a publish-class-list command. Pop-ups are created
 * on first use, added to App.ViewContainer, and removed with their handlers detached when they
 * finish. ShowLoadStateLayout maps steps 0 to 3 onto the list, the detail, the publish list, and
 * enabling the whole control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.ImageLoad;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Login;
using VeldaRel.Pages.Query;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Pages.Whiteboard;
using VeldaRel.VideoImport;
using VeldaRel.Waiting;
using VeldaRel.Util.Paged;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// CourseControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseControl : UserControl
    {
        /// <summary>
        /// Built by CreateViewModel for guests or for the local source and handed the app's local
        /// course manager. SequenceChanged is wired to CourseControl_SequenceChanged so that
        /// changes reported by the model reload the first page. Dispose unhooks, disposes and
        /// clears it.
        /// </summary>
        LocalCourseListViewModel _localCourseListViewModel;
        /// <summary>
        /// Built only for a teacher on the cloud source, and rebuilt on every switch to cloud. Its
        /// OnePageSize and PageIndex drive the page numbers sent in cloud list requests.
        /// </summary>
        OnlineCourseListViewModel _onlineCourseListViewModel;

        /// <summary>
        /// The one detail model used for every selection. It is reset and refilled on each click
        /// and bound once as DetailGrid's DataContext in the constructor, so detail bindings always
        /// follow this instance and never a replaced one.
        /// </summary>
        private readonly CourseDetailViewModel _detailsViewModel = new CourseDetailViewModel();
        /// <summary>
        /// Set only at the end of Config. Any later Config call returns at once, so the first
        /// client and source types stay until the source-switch handlers change the source.
        /// </summary>
        private bool _inited;

        /// <summary>
        /// Starts as Guest, so the source-switch handlers return early until Config sets the real
        /// type.
        /// </summary>
        private DradarelClientType _clientType = DradarelClientType.Guest;
        private CourseSourceType _sourceType;
        /// <summary>
        /// OnSelectOnlineCourse starts it, and its tick posts the cloud detail request for whatever
        /// _detailsViewModel.Id holds when it fires, not the id at click time.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        /* 新增与编辑控件 */
        private TestQuestionsControl _testQuestionsControl;
        /// <summary>
        /// These pop-ups start null, are created by their Show methods on first use, and are set
        /// back to null by the matching Hide or Remove method after their handlers are detached.
        /// </summary>
        private PublishCourseControl _publishCourseControl;
        private ShareCoursePop _shareCoursePop;
        private SendNoticeViewer _sendNoticeViewer;

        /* 查询条件 */
        private CloudCourseQuery _query;
        /// <summary>
        /// Cloud and local filters are stored apart. ResetQuery replaces only the one that belongs
        /// to the current _sourceType, and the other keeps its last values.
        /// </summary>
        private LocalCourseQuery _localQuery;
        /// <summary>
        /// Trimmed search text from ToSearch, emptied by ResetQuery. Both sources share it and read
        /// it on every first load, local through Search and cloud through the request parameters.
        /// </summary>
        private string _keyword;

        /* 白板课件录制控件 */
        private WhiteboardRecorder _whiteboardRecorder;
        /// <summary>
        /// Created for playback and previews, and reused until RemovePlayer clears it.
        /// </summary>
        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;

        public CourseControl()
        {
            InitializeComponent();
            // The tick handler is attached once for the life of the control, not on each
            // selection.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            DetailGrid.DataContext = _detailsViewModel;
            // The detail pane stays hidden until a list row is clicked.
            ShowDetailLayout(false);
        }

        /// <summary>
        /// Releases the list view models and the question factory. The local model is unhooked
        /// before it is disposed, so SequenceChanged no longer reaches this control, and both
        /// fields end up null.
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

            QuestionFactoryControl.Dispose();
        }

        /// <summary>
        /// The local list model may raise SequenceChanged off the UI thread. When the dispatcher
        /// does not own the current thread, the method re-invokes itself synchronously through
        /// Dispatcher.Invoke, so RefreshLoadLocalCourseList always runs on the UI thread.
        /// </summary>
        private void CourseControl_SequenceChanged()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                RefreshLoadLocalCourseList();
            }
            else
            {
                // An empty argument array, because the handler being re-invoked takes no
                // parameters.
                object[] args = { };
                Application.Current.Dispatcher.Invoke(new SequenceChangedEventHandle(CourseControl_SequenceChanged), args);
            }
        }

        /// <summary>
        /// Timer tick: posts the cloud detail request for the selected id. The reply filter in
        /// PostNewGetCloudCourseDetailCommand drops answers for ids that are no longer selected.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            PostNewGetCloudCourseDetailCommand(_detailsViewModel.Id);
            return true;
        }

        /// <summary>
        /// Hides the course view and shows the question factory, configured for the current client
        /// type. QuestionFactoryControl_OnGotoCourseView swaps the views back.
        /// </summary>
        private void OnGotoQuestion(object sender, RoutedEventArgs e)
        {
            CourseViewGrid.Visibility = Visibility.Collapsed;
            QuestionFactoryControl.Visibility = Visibility.Visible;
            QuestionFactoryControl.Config(_clientType);
        }

        #region 选择课件类型

        /// <summary>
        /// Guests have no source switch. Clicking the source already shown is ignored, so the list
        /// is not reloaded and the keyword is not cleared.
        /// </summary>
        private void OnSelectLocalCourse(object sender, RoutedEventArgs e)
        {
            if (_clientType == DradarelClientType.Guest) return;

            if (_sourceType == CourseSourceType.Local) return;

            _sourceType = CourseSourceType.Local;
            // Must run after _sourceType is updated, because ResetQuery builds a fresh query only
            // for the source that is current at that moment.
            ResetQuery();
            SelectChanged(false);
        }

        private void OnSelectCloudCourse(object sender, RoutedEventArgs e)
        {
            if (_clientType == DradarelClientType.Guest) return;

            if (_sourceType == CourseSourceType.Cloud) return;
            _sourceType = CourseSourceType.Cloud;
            ResetQuery();
            SelectChanged(true);
        }

        /// <summary>
        /// Clears the keyword in the field and in the text box, then replaces the query of the
        /// current source with a default one. The other source's query keeps its filter.
        /// </summary>
        private void ResetQuery()
        {
            _keyword = string.Empty;
            KeywordTextBox.Text = string.Empty;
            if (_sourceType == CourseSourceType.Cloud)
            {
                _query = new CloudCourseQuery();
            }
            else
            {
                _localQuery = new LocalCourseQuery();
            }
        }

        /// <summary>
        /// Only teachers get past the first check. For cloud a new OnlineCourseListViewModel is
        /// built each time and then loaded. For local the existing model is reused and reloaded
        /// from page one. The detail pane is hidden in both cases.
        /// </summary>
        private void SelectChanged(bool isCloud)
        {
            if (_clientType != DradarelClientType.Teacher) return;

            ShowDetailLayout(false);
            if (isCloud)
            {
                _sourceType = CourseSourceType.Cloud;
                // The new model must exist before FirstLoadCloudCourseList, which reads its
                // OnePageSize, and the later reply fills this same instance.
                CreateViewModel(DradarelClientType.Teacher, CourseSourceType.Cloud);
                FirstLoadCloudCourseList();
            }
            else
            {
                _sourceType = CourseSourceType.Local;
                CourseIncrementalViewer.Reset();
                FirstLoadLocalCourseList();
            }

            // The header buttons and the DataContext of the list and edit bar follow the new
            // source. ChangeDataContext also returns the list to single selection with nothing
            // selected.
            UpdateCourseHeaderLayout(_clientType, _sourceType);
            ChangeDataContext(_clientType, _sourceType);
            CourseNewEditBar.Reset();
        }

        /// <summary>
        /// Guests always get a local model, whatever sourceType is. Teachers get the model for the
        /// requested source. Each call replaces the field for that source.
        /// </summary>
        private void CreateViewModel(DradarelClientType clientType, CourseSourceType sourceType)
        {
            if (clientType == DradarelClientType.Guest || sourceType == CourseSourceType.Local)
            {
                _localCourseListViewModel = new LocalCourseListViewModel();
                _localCourseListViewModel.Init(clientType, App.LocalDradarelCourseManager());
                _localCourseListViewModel.SequenceChanged += CourseControl_SequenceChanged;
            }
            else
            {
                _onlineCourseListViewModel = new OnlineCourseListViewModel();
            }
        } 

        /// <summary>
        /// Binds the edit bar and the list to the view model of the current source. Guest and local
        /// lists are marked Success straight away. The cloud list keeps the Loading state set by
        /// FirstLoadCloudCourseList until CloudCourseList_NotifyResult changes it.
        /// </summary>
        private void ChangeDataContext(DradarelClientType clientType, CourseSourceType sourceType)
        {
            CourseNewEditBar.Reset();
            ResetCourseListAndViewModel();
            if (clientType == DradarelClientType.Guest)
            {
                CourseNewEditBar.DataContext = _localCourseListViewModel;
                CourseIncrementalViewer.DataContext = _localCourseListViewModel;
                ShowLoadStateLayout(0, LoadState.Success);
            }
            else
            {
                if (sourceType == CourseSourceType.Local)
                {
                    CourseNewEditBar.DataContext = _localCourseListViewModel;
                    CourseIncrementalViewer.DataContext = _localCourseListViewModel;
                    ShowLoadStateLayout(0, LoadState.Success);
                }
                else if (sourceType == CourseSourceType.Cloud)
                {
                    CourseNewEditBar.DataContext = _onlineCourseListViewModel;
                    CourseIncrementalViewer.DataContext = _onlineCourseListViewModel;
                }
            }
        }

        /// <summary>
        /// Sets which header and detail buttons exist for each client and source pair, and records
        /// the pair on the detail model. Guests edit locally but get no source switch, import,
        /// notices or category button. A teacher on local gets every editing control. A teacher on
        /// cloud gets read-only detail with question viewing and notices, and the name shown as
        /// plain text.
        /// </summary>
        private void UpdateCourseHeaderLayout(DradarelClientType clientType, CourseSourceType sourceType)
        {
            _detailsViewModel.SourceType = sourceType;
            _detailsViewModel.ClientType = clientType;
            if (clientType == DradarelClientType.Guest)
            {
                SwitchCourseStackPanel.Visibility = Visibility.Collapsed;
                EditGrid.Visibility = Visibility.Visible;
                ImportVideoButton.Visibility = Visibility.Collapsed;
                LookQuestionButton.Visibility = Visibility.Collapsed;
                AddQuestionButton.Visibility = Visibility.Visible;
                CourseListWaiting.Visibility = Visibility.Collapsed;
                CourseDetailWaiting.Visibility = Visibility.Collapsed;
                PublishClassListGrid.Visibility = Visibility.Collapsed;
                SendNoticeButton.Visibility = Visibility.Collapsed;
                NewWorksheetButton.Visibility = Visibility.Visible;
                AddTagButton.Visibility = Visibility.Visible;
                DeleteTagButton.Visibility = Visibility.Visible;
                CategorySetButton.Visibility = Visibility.Collapsed;
                // Export visibility also depends on the selected course's content type, so it goes
                // through ShowExportVideoButton rather than being set to a fixed value.
                ShowExportVideoButton();
            }
            else
            {
                if (sourceType == CourseSourceType.Local)
                {
                    SwitchCourseStackPanel.Visibility = Visibility.Visible;
                    EditGrid.Visibility = Visibility.Visible;
                    ImportVideoButton.Visibility = Visibility.Visible;
                    LookQuestionButton.Visibility = Visibility.Collapsed;
                    AddQuestionButton.Visibility = Visibility.Visible;
                    SendNoticeButton.Visibility = Visibility.Visible;
                    NewWorksheetButton.Visibility = Visibility.Visible;
                    AddTagButton.Visibility = Visibility.Visible;
                    DeleteTagButton.Visibility = Visibility.Visible;
                    CategorySetButton.Visibility = Visibility.Visible;
                    ShowExportVideoButton();
                }
                else if (sourceType == CourseSourceType.Cloud)
                {
                    NameKeyboardTextBox.Visibility = Visibility.Collapsed;
                    NameTextBlock.Visibility = Visibility.Visible;
                    SwitchCourseStackPanel.Visibility = Visibility.Visible;
                    EditGrid.Visibility = Visibility.Collapsed;
                    ImportVideoButton.Visibility = Visibility.Collapsed;
                    LookQuestionButton.Visibility = Visibility.Visible;
                    AddQuestionButton.Visibility = Visibility.Collapsed;
                    SendNoticeButton.Visibility = Visibility.Visible;
                    NewWorksheetButton.Visibility = Visibility.Collapsed;
                    AddTagButton.Visibility = Visibility.Collapsed;
                    DeleteTagButton.Visibility = Visibility.Collapsed;
                    CategorySetButton.Visibility = Visibility.Collapsed;
                    ExportVideoButton.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        /// <summary>
        /// 加载课件
        /// </summary>
        /// <param name="clientType">客户端类型</param>
        /// <param name="sourceType">课件来源</param>
        public void Config(DradarelClientType clientType, CourseSourceType sourceType)
        {
            // Later calls are ignored, so only the first configuration applies.
            if (_inited)
            {
                return;
            }
            _clientType = clientType;
            _sourceType = sourceType;
            CourseIncrementalViewer.Reset();
            ResetQuery();
            ShowDetailLayout(false);
            // The published-class list is shown only to teachers.
            PublishClassListGrid.Visibility = clientType == DradarelClientType.Teacher ? Visibility.Visible : Visibility.Collapsed;

            UpdateCourseHeaderLayout(clientType, sourceType);

            // CreateViewModel builds the model for the requested source, and ChangeDataContext
            // then binds it.
            CreateViewModel(_clientType, _sourceType);

            ChangeDataContext(_clientType, _sourceType);

            // Covers a teacher configured for cloud, for whom the CreateViewModel call above built
            // only the online model.
            if (_localCourseListViewModel == null)
                CreateViewModel(_clientType, CourseSourceType.Local);
            if (_localQuery == null)
                _localQuery = new LocalCourseQuery();

            // Always loads the local list, whatever sourceType was passed in. It depends on
            // _localCourseListViewModel and _localQuery, which are built above.
            FirstLoadLocalCourseList();
            _inited = true;
        }

        /// <summary>
        /// 当课件在旧的课件管理目录，转到就课件管理目录中时，更新课件的列表
        /// </summary>
        /// <param name="guid"></param>
        public void MoveCourseFromAssociateCourseManager(string guid)
        {
            // Takes the manager's current instance for the guid and rebinds to it. An unknown guid
            // returns before anything changes.
            DradarelCourse dradarelCourse = App.LocalDradarelCourseManager().Find(guid);
            if (dradarelCourse == null)
                return;
            // Every list entry with that guid gets the new instance. The loop does not stop at the
            // first match.
            foreach (CourseInfosViewModel item in _localCourseListViewModel.Items)
            {
                if (item.Guid == guid)
                {
                    item.DradarelCourse = dradarelCourse;
                }
            }
            // The detail pane is refilled only when it shows a local course with the same guid.
            if (_sourceType == CourseSourceType.Local && _detailsViewModel.DradarelCourse != null)
            {
                string courseGuid = _detailsViewModel.DradarelCourse.CourseGuid();
                if (courseGuid == guid)
                {
                    SetCourseInfo(ref dradarelCourse);
                }
            }
        }

        #region 加载本地课件列表

        /// <summary>
        /// Starts a local listing from scratch. It resets the viewer and the model, applies the
        /// keyword and the content-type filter, then reads the first page synchronously from index
        /// 0. A null result means failure. A page shorter than OnePageSize ends incremental
        /// loading: with OnePageSize 20, seven items give AllLoaded, while exactly twenty give
        /// Successed, so scrolling asks for more.
        /// </summary>
        void FirstLoadLocalCourseList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            CourseIncrementalViewer.Reset();
            _localCourseListViewModel.Reset();
            // The local query's DradarelType integer is cast directly to the content-type enum.
            _localCourseListViewModel.Search(_keyword, (DradarelCourseContentType)_localQuery.DradarelType);
            var dradarelCourseInfos = _localCourseListViewModel.GetCourse(0, _localCourseListViewModel.OnePageSize);
            if (dradarelCourseInfos == null)
            {
                ShowLoadStateLayout(0, LoadState.Failed);
                ToastMessage("本地课件加载失败,参数错误。");
            }
            else
            {
                ShowLoadStateLayout(0, LoadState.Success);
                if (dradarelCourseInfos.Count == 0)
                {
                    ToastMessage("暂无本地课件。");
                    CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else if (dradarelCourseInfos.Count < _localCourseListViewModel.OnePageSize)
                {
                    CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else
                    CourseIncrementalViewer.Notify(LoadResult.Successed);
            }
        }

        /// <summary>
        /// Reload used after SequenceChanged and pull-to-refresh. It does not call Search, so the
        /// current keyword and filter stay, and it reports only through Notify, with no waiting
        /// layout and no toasts.
        /// </summary>
        void RefreshLoadLocalCourseList()
        {
            _localCourseListViewModel.Reset();
            var dradarelCourseInfos = _localCourseListViewModel.GetCourse(0, _localCourseListViewModel.OnePageSize);
            if (dradarelCourseInfos == null)
            {
                CourseIncrementalViewer.Notify(LoadResult.Failed);
            }
            else if (dradarelCourseInfos.Count == 0 || dradarelCourseInfos.Count < _localCourseListViewModel.OnePageSize)
            {
                CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
                CourseIncrementalViewer.Notify(LoadResult.Successed);
        }

        /// <summary>
        /// Reads the next page from the model's own Index. The same short-page rule as the first
        /// load decides whether more pages are offered.
        /// </summary>
        void IncreaseLoadLocalCourseList()
        {
            var dradarelCourseInfos = _localCourseListViewModel.GetCourse(_localCourseListViewModel.Index, _localCourseListViewModel.OnePageSize);
            if (dradarelCourseInfos == null)
            {
                CourseIncrementalViewer.Notify(LoadResult.Failed);
            }
            else if (dradarelCourseInfos.Count == 0 || dradarelCourseInfos.Count < _localCourseListViewModel.OnePageSize)
            {
                CourseIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
                CourseIncrementalViewer.Notify(LoadResult.Successed);
        }

        #endregion

        #region 得到课件列表

        /// <summary>
        /// Requests every class the course was published to, newest first by create time, in one
        /// page of int.MaxValue. It is keyed by guid, so local and cloud details use the same
        /// request.
        /// </summary>
        private void PostNewGetPublishClassListCommand(string guid)
        {
            var cmd = new CommandOfGetCloudCoursePublishClassList
            {
                DeliveryParam = new CloudCoursePublishClassListParam
                {
                    Guid = guid,
                    OrderAsc = false,
                    OrderBy = SiteConst.CreateTimeOrderBy,
                    PageIndex = 1,
                    PageSize = int.MaxValue
                }
            };
            cmd.NotifyResult += ClassList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failure toasts and shows the retry state for step 2. A null or empty result returns
        /// before Items is cleared, so the previous class entries and PublishCount stay as they
        /// were. Otherwise Items is rebuilt and PublishCount is set to the number of classes.
        /// </summary>
        void ClassList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(2, LoadState.Failed);
            }
            else
            {
                ShowLoadStateLayout(2, LoadState.Success);
                IList<ClassListModel> items = (IList<ClassListModel>)cmd.Model;
                if (items == null || items.Count == 0)
                {
                    return;
                }
                _detailsViewModel.Items.Clear();
                _detailsViewModel.PublishCount = items.Count;
                foreach (var item in items)
                {
                    // Date keeps only the day part of CreateTime for display, while CreateTime
                    // itself is kept whole.
                    _detailsViewModel.Items.Add(new PublishClassInfos
                    {
                        Name = item.Name,
                        GradeName = item.GradeName,
                        SchoolStageName = item.SchoolStageName,
                        SchoolName = item.SchoolName,
                        Id = item.Id,
                        CreateTime = item.CreateTime,
                        Date = (item.CreateTime).ToString("yyyy-MM-dd"),
                    });
                }
            }
        }
        #endregion

        #region 得到云课件详细
        /// <summary>
        /// The lambda captures courseId. A reply for an id that is no longer selected is dropped,
        /// so a slow answer cannot overwrite the detail of a newer selection.
        /// </summary>
        private void PostNewGetCloudCourseDetailCommand(int courseId)
        {
            CommandOfGetCloudCourseDetail getCloudCourseDetail = new CommandOfGetCloudCourseDetail
            {
                UriParam = new CourseDetailParams
                {
                    TeacherId = App.UserConfigInfos().Id,
                    CourseId = courseId
                }
            };
            getCloudCourseDetail.NotifyResult += c =>
            {
                if (courseId != _detailsViewModel.Id) return;
                GetCloudCourseDetail_NotifyResult(c);
            };
            BusinessCommandManager.Start(getCloudCourseDetail);
        }

        /// <summary>
        /// A failure toasts and shows the detail retry state. On success the model is cast to
        /// CourseDetailModel and copied into the detail pane.
        /// </summary>
        void GetCloudCourseDetail_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(1, LoadState.Failed);
            }
            else
            {
                ShowLoadStateLayout(1, LoadState.Success);
                CourseDetailModel model = (CourseDetailModel)cmd.Model;
                HandelOnlineCourseDetail(model);
            }
        }

        /// <summary>
        /// Copies the server detail into the shared model and turns the stage, grade and subject
        /// ids into names through PublicBusiness. CategoryName is the three names joined with no
        /// separator. It ends by putting the class list into Loading and chaining the
        /// publish-class-list request for the returned guid, so class loading starts only once the
        /// guid is known.
        /// </summary>
        void HandelOnlineCourseDetail(CourseDetailModel model)
        {
            _detailsViewModel.Name = model.Name;
            _detailsViewModel.SubjectId = model.SubjectId;
            _detailsViewModel.StageId = model.SchoolStageId;
            _detailsViewModel.GradeId = model.GradeId;
            string stageName = PublicBusiness.GetStageName(model.SchoolStageId);
            string gradeName = PublicBusiness.GetGradeName(model.GradeId);
            string subjectName = PublicBusiness.GetSubjectName(model.SubjectId);
            _detailsViewModel.StageName = stageName;
            _detailsViewModel.GradeName = gradeName;
            _detailsViewModel.SubjectName = subjectName;
            _detailsViewModel.CategoryName = stageName + gradeName + subjectName;
            _detailsViewModel.QuestionCount = model.QuestionCount;
            // Cloud details carry an upload-time label, while local details elsewhere in this
            // class show last-modified time.
            _detailsViewModel.CreateTime = "上传时间：" + model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            _detailsViewModel.Duration = model.Duration;
            _detailsViewModel.Guid = model.Guid;
            _detailsViewModel.CourseContentType = model.Type;
            _detailsViewModel.ExtGuid = model.ExtendGuid;
            _detailsViewModel.ExtVersion = model.ExtendVersion;
            _detailsViewModel.ExtFile = model.FileName;
            _detailsViewModel.RelatedInfoCount = model.ExtendNum;
            // DeleteTagButton_OnClick checks this flag and does nothing for cloud courses.
            _detailsViewModel.IsCloudCourse = true;
            _detailsViewModel.SetTag(model.Tag);
            _detailsViewModel.ImageTask = ImageTask.CreateImageTask(model.Type, model.PicUrl, false);
            ImageLoader.LoadImage(_detailsViewModel.ImageTask);
            ShowLoadStateLayout(2, LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }
        #endregion

        #region 播放课件
        /// <summary>
        /// Packs the arguments into a CoursePlayInfo. IsRelatedCourse is always false on this path,
        /// while related-info plays reach OnPlayCourse with their own info.
        /// </summary>
        void DoPlayCourse(PlayType type, DradarelCourseContentType contentType, string name, DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse)
        {
            CoursePlayInfo info = new CoursePlayInfo
            {
                PlayType = type,
                ContentType = contentType,
                Name = name,
                Course = course,
                ClassId = classId,
                CourseId = courseId,
                Guid = guid,
                IsNewCourse = isNewCourse,
                IsRelatedCourse = false
            };
            OnPlayCourse(info);
        }

        /// <summary>
        /// Video content goes to the separate video player viewer. Everything else goes to
        /// PlayerViewer in non-preview mode. Both viewers are created on first use and reused after
        /// that.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(_clientType, info);
            }
            else
            {
                ShowPlayerViewer(false, false, info.IsRelatedCourse);
                _playerViewer.OpenCourse(_clientType, info);
            }

        }

        /// <summary>
        /// Play button inside a list row, whose view model comes from the button's Tag. Local and
        /// offline rows play their DradarelCourse, cloud rows play by id and guid, and any other
        /// template type does nothing.
        /// </summary>
        void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            var itemVm = button.Tag as CourseInfosViewModel;
            if (itemVm == null) return;
            if (itemVm.TemplateType == CourseTemplateType.Local || itemVm.TemplateType == CourseTemplateType.Offline)
            {
                DoPlayCourse(PlayType.Local, itemVm.CourseContentType, itemVm.Name, itemVm.DradarelCourse, 0, 0, string.Empty, false);//0为isNewCourse false
            }
            else if (itemVm.TemplateType == CourseTemplateType.Cloud)
            {
                // Cloud playback passes no DradarelCourse; the player works from the Id and Guid.
                DoPlayCourse(PlayType.Cloud, itemVm.CourseContentType, itemVm.Name, null, 0, itemVm.Id, itemVm.Guid, false);
            }
        }

        /// <summary>
        /// Ignored while the list is in edit mode. A local row is uploaded and the local list is
        /// then reloaded from page one, whatever the upload returned. A cloud row opens the
        /// download window for its id.
        /// </summary>
        void OnUploadOrDownload(object sender, RoutedEventArgs e)
        {
            if (CourseNewEditBar.State == NewEditBar.ToolbarState.Editing) return;

            var btn = sender as Button;
            if (btn == null) return;
            var vm = btn.Tag as CourseInfosViewModel;

            if (vm == null) return;

            if (vm.TemplateType == CourseTemplateType.Local)
            {
                UploadCourse(vm.DradarelCourse);
                FirstLoadLocalCourseList();
            }
            else if (vm.TemplateType == CourseTemplateType.Cloud)
            {
                DownloadCourseWindow.Show(vm.Id, false, 0);
            }
        }

        /// <summary>
        /// Returns 0 when upload may go ahead. It returns -1 when stage, grade or subject is 0, -2
        /// when the teacher subject list is missing or lacks the course subject, and -3 when
        /// PublicBusiness rejects the stage and grade pair. The checks run in that order, so a
        /// course with grade 0 and a subject the teacher does not teach gets -1.
        /// </summary>
        int CanUpload(DradarelCourse dradarelCourse)
        {
            var info = dradarelCourse.CourseInfo();
            if (!(info.study_stage != 0 && info.grade != 0 && info.subject_type != 0)) //-1表示无
            {
                return -1;
            }

            if (PublicBusiness.TeacherSubjectList == null)
                return -2;

            int subjectId = info.subject_type;
            var isContains = PublicBusiness.TeacherSubjectList.Any(t => subjectId == t.Id);
            if (!isContains)
                return -2;

            if (!PublicBusiness.IsValidStageGrade(info.study_stage, info.grade))
                return -3;
            return 0;
        }

        /// <summary>
        /// Any non-zero CanUpload result opens the category window, seeded with the course's
        /// current values. The choice is written into the course info and saved. A cancelled dialog
        /// or a non-zero save result returns false. After a second check, -1 and -2 stop with a
        /// toast. Otherwise the upload window runs, and its Suc becomes the return value.
        /// </summary>
        bool UploadCourse(DradarelCourse dradarelCourse)
        {
            int flag = CanUpload(dradarelCourse);
            if (flag != 0)
            {
                var info = dradarelCourse.CourseInfo();
                var category = CategorySelectionWindow.Show(Application.Current.MainWindow, info.study_stage, info.grade, info.subject_type);
                if (!category.Suc)
                {
                    return false;
                }
                info.study_stage = category.StageId;
                info.study_stage_name = category.StageName;
                info.grade = category.GradeId;
                info.grade_name = category.GradeName;
                info.subject_type = category.SubjectId;
                info.subject_name = category.SubjectName;
                dradarelCourse.SetCourseInfo(info);
                if (dradarelCourse.SaveCourseInfo() != 0)
                {
                    VeldaRel.Common.Toaster.Toast("课件信息保存失败。");
                    return false;
                }

                // Checked again because the user may pick a subject the teacher does not teach, or
                // may leave a field unset.
                var result = CanUpload(dradarelCourse);
                if (-1 == result)
                {
                    VeldaRel.Common.Toaster.Toast("请选择分类。");
                    return false;
                }
                if (-2 == result)
                {
                    VeldaRel.Common.Toaster.Toast("没有权限发布到" + info.subject_name + "。");
                    return false;
                }
            }
            // When the upload reports Moved, the guid goes through the same rebinding the publish
            // control triggers with its move notification.
            UploadResult ret = UploadCourseWindow.Upload(dradarelCourse);
            if (ret.Moved)
            {
                MoveCourseFromAssociateCourseManager(ret.Guid);
            }

            // Reads from _detailsViewModel.DradarelCourse rather than the argument, because
            // MoveCourseFromAssociateCourseManager may just have replaced it with the moved
            // instance.
            if (_sourceType == CourseSourceType.Local && _detailsViewModel.DradarelCourse != null)
            {
                string courseGuid = _detailsViewModel.DradarelCourse.CourseGuid();
                if (courseGuid == dradarelCourse.CourseGuid())
                {
                    var info = _detailsViewModel.DradarelCourse.CourseInfo();
                    _detailsViewModel.SubjectId = info.subject_type;
                    _detailsViewModel.SubjectName = info.subject_name;
                    _detailsViewModel.CreateTime = "最近修改时间：" + info.last_modify_time;
                    _detailsViewModel.StageId = info.study_stage;
                    _detailsViewModel.StageName = info.study_stage_name;
                    _detailsViewModel.GradeId = info.grade;
                    _detailsViewModel.GradeName = info.grade_name;
                    _detailsViewModel.CategoryName = info.study_stage_name + info.grade_name + info.subject_name;
                }
            }
            // Returns the upload window's own success flag, not the result of the category steps.
            return ret.Suc;
        }

        /// <summary>
        /// Play from the detail pane. Guests and teacher-local play the bound DradarelCourse.
        /// Teacher-cloud plays by id and guid without a local course.
        /// </summary>
        void Detail_OnPlayCourse(object sender, RoutedEventArgs e)
        {
            if (_clientType == DradarelClientType.Guest)
            {
                DoPlayCourse(PlayType.Local, _detailsViewModel.CourseContentType, _detailsViewModel.Name, _detailsViewModel.DradarelCourse, 0, 0, string.Empty, false);
            }
            else
            {
                if (_sourceType == CourseSourceType.Local)
                {
                    DoPlayCourse(PlayType.Local, _detailsViewModel.CourseContentType, _detailsViewModel.Name, _detailsViewModel.DradarelCourse, 0, 0, string.Empty, false);
                }
                else if (_sourceType == CourseSourceType.Cloud)
                {
                    DoPlayCourse(PlayType.Cloud, _detailsViewModel.CourseContentType, _detailsViewModel.Name, null, 0, _detailsViewModel.Id, _detailsViewModel.Guid, false);
                }
            }
        }

        /// <summary>
        /// Local: related info comes from the course's ExtInfo, with the flag set to true. Cloud:
        /// both a non-blank ext file name and a non-zero count are needed, or a toast is shown and
        /// the pane stays closed. The pane is then opened from the ext guid, version and file name.
        /// </summary>
        void OnRelevantInfo(object sender, RoutedEventArgs e)
        {
            if (_sourceType == CourseSourceType.Local)
            {
                DradarelCourseExtInfo info = _detailsViewModel.DradarelCourse.ExtInfo();
                relevantInfoControl.Config(ref info, _clientType, true);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_detailsViewModel.ExtFile) || _detailsViewModel.RelatedInfoCount == 0)
                {
                    ToastMessage("当前没有关联内容");
                    return;
                }
                relevantInfoControl.Config(_detailsViewModel.ExtGuid, _detailsViewModel.ExtVersion, _detailsViewModel.ExtFile);
            }
            relevantInfoControl.Visibility = Visibility.Visible;
        }
        #endregion

        #region 测试题
        /// <summary>
        /// Viewer for cloud courses. A QuestionCount of 0 or less only toasts. Otherwise the test
        /// control loads questions by course id with Cloud as the source.
        /// </summary>
        void OnLookQuestions(object sender, RoutedEventArgs e)
        {
            if (_detailsViewModel.QuestionCount <= 0)
            {
                ToastMessage("当前没有测验题");
                return;
            }
            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(_detailsViewModel.Id, CourseSourceType.Cloud, _detailsViewModel.CourseContentType);
        }

        /// <summary>
        /// Edits the questions of the local course in the detail pane. The last argument is false
        /// here, while the new-homework paths pass true.
        /// </summary>
        void OnAddQuestion(object sender, RoutedEventArgs e)
        {
            DradarelCourse dradarelCourse = _detailsViewModel.DradarelCourse;
            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(ref dradarelCourse, _clientType, _detailsViewModel.CourseContentType, false);
        }

        /// <summary>
        /// Created on first use, with both events wired once, and added to the app view container.
        /// Callers use _testQuestionsControl right after, so this must run before SetQuestions.
        /// </summary>
        void ShowTestQuestionsControl()
        {
            if (_testQuestionsControl == null)
            {
                _testQuestionsControl = new TestQuestionsControl();
                _testQuestionsControl.NotifyQuestionCountChanged += TestQuestionsControl_OnNotifyQuestionCountChanged;
                _testQuestionsControl.Complete += TestQuestionsControl_Complete;
                App.ViewContainer().Add(_testQuestionsControl);
            }
        }

        void HideTestQuestionsControl()
        {
            if (_testQuestionsControl != null)
            {
                App.ViewContainer().Remove(_testQuestionsControl);
                _testQuestionsControl.NotifyQuestionCountChanged -= TestQuestionsControl_OnNotifyQuestionCountChanged;
                _testQuestionsControl = null;
            }
        }

        /// <summary>
        /// When a course is given, its list entry is updated through the local model. The detail
        /// question count follows in every case.
        /// </summary>
        void TestQuestionsControl_OnNotifyQuestionCountChanged(DradarelCourse course, int questionCount)
        {
            if (course != null)
            {
                _localCourseListViewModel.UpdateCourse(ref course);
            }
            UpdateQuestionCount(questionCount);
        }

        /// <summary>
        /// Closes the question control. A new local homework with a non-null course then goes
        /// straight into the publish flow as NewHomework, carrying the course's saved name,
        /// category and tag, with CourseId and Duration set to 0.
        /// </summary>
        void TestQuestionsControl_Complete(DradarelCourse course, CourseSourceType sourceType, DradarelCourseContentType contentType, bool isNewHomework)
        {
            HideTestQuestionsControl();
            if (isNewHomework && sourceType == CourseSourceType.Local && contentType == DradarelCourseContentType.Homework && course != null)
            {
                DradarelCourseInfo info = course.CourseInfo();
                var courseAboutPublishInfo = new CourseAboutPublishInfo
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
                    Tag = info.tag
                };
                OnPublishCourse(sourceType, IntoPublishType.NewHomework, courseAboutPublishInfo, null);
            }
        }

        /// <summary>
        /// Created on first use, with four events wired once. OnPublishCourse and
        /// WhiteboardRecorder_OnSaveCourse call this before Config.
        /// </summary>
        void ShowPublishCourseControl()
        {
            if (_publishCourseControl == null)
            {
                _publishCourseControl = new PublishCourseControl();
                _publishCourseControl.UpdateCourseInfo += PublishCourseControl_OnUpdateCourseInfo;
                _publishCourseControl.Complete += PublishCourseControl_OnComplete;
                _publishCourseControl.UpdateClassList += PublishCourseControl_OnUpdateClassList;
                _publishCourseControl.MoveCourseFromAssociateCourseManagerNotify += PublishCourseControl_OnMoveCourseFromAssociateCourseManagerNotify;
                App.ViewContainer().Add(_publishCourseControl);
            }
        }

        void HidePublishCourseControl()
        {
            if (_publishCourseControl != null)
            {
                App.ViewContainer().Remove(_publishCourseControl);
                _publishCourseControl.UpdateCourseInfo -= PublishCourseControl_OnUpdateCourseInfo;
                _publishCourseControl.Complete -= PublishCourseControl_OnComplete;
                _publishCourseControl.UpdateClassList -= PublishCourseControl_OnUpdateClassList;
                _publishCourseControl.MoveCourseFromAssociateCourseManagerNotify -= PublishCourseControl_OnMoveCourseFromAssociateCourseManagerNotify;
                _publishCourseControl = null;
            }
        }

        /// <summary>
        /// Only local sources update the list and the detail. Cloud updates are ignored here.
        /// </summary>
        void PublishCourseControl_OnUpdateCourseInfo(CourseSourceType sourceType, ref DradarelCourse course)
        {
            if (sourceType == CourseSourceType.Local)
            {
                UpdateCourseInfo(ref course);
            }
        }

        void PublishCourseControl_OnUpdateClassList(CourseSourceType sourceType, ref DradarelCourse dradarelCourse, int courseId, IntoPublishType type, int count)
        {
            UpdateClassList(sourceType, ref dradarelCourse, courseId, type, count);
        }

        /// <summary>
        /// For Record or EditDradarel, resumeRecord shows the recorder again, and otherwise the
        /// recorder is uninitialized and removed. NewHomework with resumeRecord reopens the
        /// question editor on the same course in new-homework mode. In every case the publish
        /// control is removed last.
        /// </summary>
        void PublishCourseControl_OnComplete(IntoPublishType type, bool resumeRecord, DradarelCourse course)
        {
            if (type == IntoPublishType.Record || type == IntoPublishType.EditDradarel)
            {
                // Record and EditDradarel only come from WhiteboardRecorder_OnSaveCourse in this file,
                // so a recorder exists here. Resuming shows the same recorder again.
                if (resumeRecord)
                {
                    ShowWhiteboardRecorder();
                    _whiteboardRecorder.Show();
                }
                else
                {
                    // Uninitialize has to come before HideWhiteboardRecorder, which sets the field
                    // to null.
                    _whiteboardRecorder.Uninitialize();
                    HideWhiteboardRecorder();
                }
            }
            else if (type == IntoPublishType.NewHomework)
            {
                if (resumeRecord)
                {
                    ShowTestQuestionsControl();
                    _testQuestionsControl.SetQuestions(ref course, _clientType, DradarelCourseContentType.Homework, true);
                }
            }
            HidePublishCourseControl();
        }

        void PublishCourseControl_OnMoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            MoveCourseFromAssociateCourseManager(guid);
        }

        /// <summary>
        /// Video courses cannot be edited. Other content opens the recorder on the detail course in
        /// edit mode, with the current published-class list passed along.
        /// </summary>
        void OnEditCourse(object sender, RoutedEventArgs e)
        {
            if (_detailsViewModel.CourseContentType == DradarelCourseContentType.Video)
            {
                ToastMessage("视频课件不能编辑。");
                return;
            }
            ShowWhiteboardRecorder();
            _whiteboardRecorder.StartRecord(_detailsViewModel.DradarelCourse, true, _detailsViewModel.Items);
        }

        /// <summary>
        /// Subscribers receive the course, the edit flag and the published-class list.
        /// </summary>
        public event EditCourseEventHandle EditCourse;
       
        /// <summary>
        /// The delegate is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null invocation.
        /// </summary>
        protected virtual void OnEditCourse(DradarelCourse course, bool isEdit, ObservableCollection<PublishClassInfos> classList)
        {
            EditCourseEventHandle handle = EditCourse;
            if (handle != null) handle(course, isEdit, classList);
        }

        /// <summary>
        /// Local: after OK on the prompt the course is uploaded first, and only a successful upload
        /// opens the share popup with the course's own guid, type and name. Cloud: the popup opens
        /// straight away with the detail guid.
        /// </summary>
        void OnShareCourse(object sender, RoutedEventArgs e)
        {
            if (_sourceType == CourseSourceType.Local)
            {
                var result = MessageBox.Show(Application.Current.MainWindow, SiteConst.ShareUploadPrompt, "分享",
                    MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                   return;
                }
                var course = _detailsViewModel.DradarelCourse;
                var suc = UploadCourse(course);
                if (suc)
                {
                    DradarelCourseInfo info = course.CourseInfo();
                    // Clears any toast left by the upload before the popup appears.
                    VeldaRel.Common.Toaster.HideToastViewer();
                    ShareCoursePop().Show(info.guid, info.content_type, info.name);
                }
            }
            else if (_sourceType == CourseSourceType.Cloud)
            {
                ShareCoursePop().Show(_detailsViewModel.Guid, _detailsViewModel.CourseContentType, _detailsViewModel.Name);
              
            }
        }
        
        /// <summary>
        /// A single popup anchored below the share button and shifted 111 device-independent units
        /// to the left. It is created on first use and reused.
        /// </summary>
        ShareCoursePop ShareCoursePop()
        {
            if (_shareCoursePop == null)
            {
                _shareCoursePop = new ShareCoursePop
                {
                    PlacementTarget = ShareCourseButton,
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                    HorizontalOffset = -111,
                };
            }
            return _shareCoursePop;
        }

        /// <summary>
        /// Non-teachers get a login prompt, and Yes replaces the current view with the login page.
        /// Teachers publish the detail course as Publish, passing the current class list, with the
        /// tag read back from the detail model.
        /// </summary>
        void OnPublishCourse(object sender, RoutedEventArgs e)
        {
            if (_clientType != DradarelClientType.Teacher)
            {
                if (MessageBox.Show(Application.Current.MainWindow, "请先使用教师账号进行登录。\n确定要登录吗？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    App.ViewContainer().Replace(new LoginPage());
                }
                return;
            }

            CourseAboutPublishInfo info = new CourseAboutPublishInfo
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
                Tag = _detailsViewModel.GetTag()
            };
            OnPublishCourse(_sourceType, IntoPublishType.Publish, info, _detailsViewModel.Items);
        }

        /// <summary>
        /// Notices need a teacher, at least one published class in the detail list, and a course
        /// subject the teacher teaches. Each failed check toasts and stops. The notice opens with
        /// class id 0 and an empty class name.
        /// </summary>
        void OnSendNotice(object sender, RoutedEventArgs e)
        {
            if (_clientType != DradarelClientType.Teacher)
            {
                if (MessageBox.Show(Application.Current.MainWindow, "请先使用教师账号进行登录。\n确定要登录吗？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    App.ViewContainer().Replace(new LoginPage());
                }
                return;
            }
            if (_detailsViewModel.Items.Count == 0)
            {
                ToastMessage("请先发布课件后再发送通知。");
                return;
            }
            if (PublicBusiness.TeacherSubjectList == null)
            {
                ToastMessage("当前教师没有教授科目。");
                return;
            }
            var isContains = PublicBusiness.TeacherSubjectList.Any(t => _detailsViewModel.SubjectId == t.Id);
            if (!isContains)
            {
                ToastMessage("课件科目不是当前教师所教科目。");
                return;
            }
            OnSendNotice(0, string.Empty, App.UserConfigInfos().Id, _detailsViewModel.SubjectId, _detailsViewModel.Guid);
        }

        /// <summary>
        /// Only for local courses. The suggested file name is the course name plus .mp4, and a
        /// blank path from the dialog cancels the export.
        /// </summary>
        void OnExportVideo(object sender, RoutedEventArgs e)
        {
            if (_sourceType != CourseSourceType.Local)
                return;
            var name = _detailsViewModel.DradarelCourse.Name();
            string videoPath = FileFilterDialog.ExportGeneralVideo(name + ".mp4", "保存", "视频文件|*.mp4");
            if (string.IsNullOrWhiteSpace(videoPath))
            {
                return;
            }
            ExportGeneralVideoWindow.Show(_detailsViewModel.DradarelCourse, videoPath);
        }

        /// <summary>
        /// Shared entry for publishing from the detail, a homework and an imported video. The
        /// recorder argument is null here, while WhiteboardRecorder_OnSaveCourse passes its live
        /// recorder.
        /// </summary>
        protected virtual void OnPublishCourse(CourseSourceType sourceType, IntoPublishType intoType, CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> classlist)
        {
            ShowPublishCourseControl();
            _publishCourseControl.SetTeacherPublish(_clientType == DradarelClientType.Teacher, true);
            _publishCourseControl.Config(sourceType, null, intoType, info, classlist);
        }

        protected virtual void OnSendNotice(int classId,  string className, int teacherId, int subjectId, string guid)
        {
            ShowSendNoticeViewer();
            _sendNoticeViewer.Show(classId, className, teacherId, subjectId, guid, true);
        }

        /// <summary>
        /// Created on first use and added to the view container. Its Complete removes it again
        /// through HideSendNoticeViewer.
        /// </summary>
        void ShowSendNoticeViewer()
        {
            if (_sendNoticeViewer == null)
            {
                _sendNoticeViewer = new SendNoticeViewer();
                _sendNoticeViewer.Complete += _sendNoticeViewer_Complete;
                App.ViewContainer().Add(_sendNoticeViewer);
            }
        }

        void HideSendNoticeViewer()
        {
            if (_sendNoticeViewer != null)
            {
                App.ViewContainer().Remove(_sendNoticeViewer);
                _sendNoticeViewer.Complete -= _sendNoticeViewer_Complete;
                _sendNoticeViewer = null;
            }
        }

        void _sendNoticeViewer_Complete()
        {
            HideSendNoticeViewer();
        }

        #endregion

        #region 管理本地与与云端课件
        //改变列表的选择模式
        void ChangeCourseListBoxSelectionMode(bool multi)
        {
            //默认为Single
            CourseIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        /// <summary>
        /// Setting SelectedIndex to -1 leaves no row selected.
        /// </summary>
        void ClearCourseListSelected()
        {
            CourseIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        //重置视图
        void ResetCourseListAndViewModel()
        {
            // Back to single selection with nothing selected. Teachers get the import button back
            // on local and the query button back on cloud.
            ChangeCourseListBoxSelectionMode(false);
            ClearCourseListSelected();
            if (_clientType == DradarelClientType.Teacher)
            {
                if (_sourceType == CourseSourceType.Local)
                {
                    ImportVideoButton.Visibility = Visibility.Visible;
                }
                else
                {
                    QueryButton.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Edit mode starts from an empty selection in multiple mode, so rows can be picked for
        /// deletion, and the search controls are locked.
        /// </summary>
        void CourseNewEditBar_OnEdit()
        {
            ChangeCourseListBoxSelectionMode(true);
            ClearCourseListSelected();
            ChangedButtonStateByEditState(true);
        }

        void CourseNewEditBar_OnFinish()
        {
            ChangeCourseListBoxSelectionMode(false);
            ChangedButtonStateByEditState(false);
        }

        /// <summary>
        /// Asks for confirmation, then deletes every selected row. Cloud deletion posts one command
        /// and disables the whole control (step 3) until the reply arrives. Local deletion happens
        /// at once, hides the detail and reloads page one. Either way the list returns to single
        /// selection and the search controls unlock.
        /// </summary>
        void CourseNewEditBar_OnDelete()
        {
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的课件都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            var items = CourseIncrementalViewer.IncreaseListBox.SelectedItems;
            if (items == null || items.Count == 0) return;
            var selectedItems = items.Cast<CourseInfosViewModel>().ToList();

            if (_sourceType == CourseSourceType.Cloud)
            {
                var courseIds = selectedItems.Select(t => t.Id).ToList();
                ShowLoadStateLayout(3, LoadState.Loading);
                PostNewDeleteCloudCourseCommand(courseIds);
            }
            else if (_sourceType == CourseSourceType.Local)
            {
                _localCourseListViewModel.Remove(selectedItems);
                ClearCourseListSelected();
                ShowDetailLayout(false);
                FirstLoadLocalCourseList();
            }
            ChangeCourseListBoxSelectionMode(false);
            ChangedButtonStateByEditState(false);
        }

        /// <summary>
        /// Refresh and incremental loading are off while editing, so the rows picked for deletion
        /// stay in place.
        /// </summary>
        void CourseNewEditBar_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            if (state == NewEditBar.ToolbarState.Editing)
            {
                CourseIncrementalViewer.CanRefresh = false;
                CourseIncrementalViewer.CanIncrease = false;
                ChangedButtonStateByEditState(true);
            }
            else
            {
                CourseIncrementalViewer.CanRefresh = true;
                CourseIncrementalViewer.CanIncrease = true;
                ChangedButtonStateByEditState(false);
            }
        }

        /// <summary>
        /// Locks or unlocks the edit grid, the query button and the keyword box together, so search
        /// cannot change the list during a multi-select.
        /// </summary>
        void ChangedButtonStateByEditState(bool editing)
        {
           
            if (!editing)
            {
                QueryButton.Visibility = Visibility.Visible;
                EditGrid.IsEnabled = true;
                KeywordTextBox.IsEnabled = true;
            }
            else
            {
                EditGrid.IsEnabled = false;
                QueryButton.Visibility = Visibility.Collapsed;
                KeywordTextBox.IsEnabled = false;
            }
           
        }

        /// <summary>
        /// Acts only in the Normal state, because clicks while editing are selections for deletion.
        /// Guest and teacher-local rows show the name editor in display mode and fill the detail
        /// from the local course. Teacher-cloud rows hide name editing and start the delayed cloud
        /// load.
        /// </summary>
        void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            if (CourseNewEditBar.State != NewEditBar.ToolbarState.Normal) return;
            var index = CourseIncrementalViewer.IncreaseListBox.SelectedIndex;
            if (index < 0) return;
            ShowDetailLayout(true);
            if (_clientType == DradarelClientType.Guest || (_clientType == DradarelClientType.Teacher && _sourceType == CourseSourceType.Local))
            {
                ModifyNameButton.Visibility = Visibility.Visible;
                CompleteNameButton.Visibility = Visibility.Collapsed;
                EditNameGrid.Visibility = Visibility.Visible;
                NameTextBlock.Visibility = Visibility.Visible;
                NameKeyboardTextBox.Visibility = Visibility.Collapsed;
                OnSelectLocalCourse(index);
            }
            else
            {
                EditNameGrid.Visibility = Visibility.Collapsed;
                OnSelectOnlineCourse(index);
            }
            // For local rows this runs after the detail is filled, because it reads
            // CourseContentType.
            ShowExportVideoButton();
        }

        void ShowExportVideoButton()
        {
            if ((_clientType == DradarelClientType.Guest || _clientType == DradarelClientType.Teacher) && _sourceType == CourseSourceType.Local)
            {
                // Only local Dradarel courses can be exported to video; all other cases hide the
                // button.
                if (_detailsViewModel.CourseContentType == DradarelCourseContentType.Dradarel)
                {
                    ExportVideoButton.Visibility = Visibility.Visible;
                    return;
                }
            }
            ExportVideoButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// While editing, the edit bar's delete count stays equal to the number of selected rows.
        /// </summary>
        void CourseIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CourseNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                CourseNewEditBar.WillDeleteCount = CourseIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }

        void CourseIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    CourseIncrement_OnRefresh();
                    break;
                case LoadAction.Increase:
                    CourseIncrement_OnIncrease();
                    break;
            }
        }

        /// <summary>
        /// Hides the detail pane, then reloads the current source without its waiting layout.
        /// </summary>
        void CourseIncrement_OnRefresh()
        {
            ShowDetailLayout(false);
            if (_sourceType == CourseSourceType.Local)
            {
                RefreshLoadLocalCourseList();
            }
            else if (_sourceType == CourseSourceType.Cloud)
            {
                RefreshLoadCloudCourseList();
            }
        }

        void CourseIncrement_OnIncrease()
        {
            if (_sourceType == CourseSourceType.Local)
            {
                IncreaseLoadLocalCourseList();
            }
            else if (_sourceType == CourseSourceType.Cloud)
            {
                IncreaseLoadCloudCourseList();
            }
        }

        /// <summary>
        /// Resets the detail, fills it from the row's local course, and for teachers loads that
        /// course's published classes by guid. Exceptions, for example an index outside Items, are
        /// logged and swallowed, and the detail is left as filled so far.
        /// </summary>
        void OnSelectLocalCourse(int index)
        {
            try
            {
                _detailsViewModel.Reset();
                CourseInfosViewModel viewModel = _localCourseListViewModel.Items[index];
                DradarelCourse course = viewModel.DradarelCourse;
                SetCourseInfo(ref course);
                if (_clientType == DradarelClientType.Teacher)
                {
                    ShowLoadStateLayout(2, LoadState.Loading);
                    PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Cloud rows carry no detail data, so only the id is set and step 1 shows Loading until
        /// the timer posts the request.
        /// </summary>
        void OnSelectOnlineCourse(int index)
        {
            _detailsViewModel.Reset();
            CourseInfosViewModel viewModel = _onlineCourseListViewModel.Items[index];
            _detailsViewModel.Id = viewModel.Id;
            ShowLoadStateLayout(1, LoadState.Loading);
            _delayTimer.Start();
        }

        public void UpdateQuestionCount(int count)
        {
            _detailsViewModel.QuestionCount = count;
        }

        public void UpdateRelatedInfoCount(int count)
        {
            _detailsViewModel.RelatedInfoCount = count;
        }

        /// <summary>
        /// Updates the list entry, and refills the detail when it shows the same guid.
        /// </summary>
        public void UpdateCourseInfo(ref DradarelCourse course)
        {
            _localCourseListViewModel.UpdateCourse(ref course);
            if (_detailsViewModel.DradarelCourse != null && _detailsViewModel.DradarelCourse.CourseGuid() == course.CourseGuid())
            {
                SetCourseInfo(ref course);
            }
        }

        /// <summary>
        /// Teachers only. The published-class list is always cleared and reloaded for the detail
        /// guid. For local EditDradarel or Publish on the course shown in the detail, the
        /// modified-time text is refreshed. Other local publish types hide the detail pane.
        /// </summary>
        public void UpdateClassList(CourseSourceType sourceType, ref DradarelCourse dradarelCourse, int courseId, IntoPublishType type, int count)
        {
            if (_clientType != DradarelClientType.Teacher)
                return;
            _detailsViewModel.ResetPublishClassList();
            if (_sourceType == CourseSourceType.Local)
            {
                if (type == IntoPublishType.EditDradarel || type == IntoPublishType.Publish)
                {
                    if (_detailsViewModel.DradarelCourse != null && _detailsViewModel.DradarelCourse.CourseGuid() == dradarelCourse.CourseGuid())
                    {
                        DradarelCourseInfo info1 = dradarelCourse.CourseInfo();
                        _detailsViewModel.CreateTime = "最近修改时间" + info1.last_modify_time;
                    }
                }
                else
                {
                    ShowDetailLayout(false);
                    ShowLoadStateLayout(2, LoadState.Loading);
                }
            }
            ShowLoadStateLayout(2, LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }

        /// <summary>
        /// Fills every detail field from the local course info. Duration is integer-divided by
        /// 1000, so 125400 becomes 125. A blank tag is shown as SiteConst.NullTagStr.
        /// RelatedInfoCount is 0 when ExtInfo returns null.
        /// </summary>
        void SetCourseInfo(ref DradarelCourse course)
        {
            DradarelCourseInfo info = course.CourseInfo();
            _detailsViewModel.Id = (int)info.id;
            _detailsViewModel.Name = info.name;
            _detailsViewModel.Duration = info.duration / 1000;
            _detailsViewModel.Guid = info.guid;
            _detailsViewModel.SubjectId = info.subject_type;
            _detailsViewModel.StageId = info.study_stage;
            _detailsViewModel.GradeId = info.grade;
            _detailsViewModel.StageName = info.study_stage_name;
            _detailsViewModel.GradeName = info.grade_name;
            _detailsViewModel.SubjectName = info.subject_name;
            _detailsViewModel.CategoryName = info.study_stage_name + info.grade_name + info.subject_name;
            _detailsViewModel.CourseContentType = info.content_type;
            _detailsViewModel.RelatedInfoCount = course.ExtInfo() != null ? course.ExtInfo().Count() : 0;
            _detailsViewModel.QuestionCount = course.QuestionCount();
            _detailsViewModel.DradarelCourse = course;
            _detailsViewModel.CreateTime = "最近修改时间：" + info.last_modify_time;
            _detailsViewModel.SetTag(string.IsNullOrWhiteSpace(info.tag) ? SiteConst.NullTagStr : info.tag);
            _detailsViewModel.ImageTask = ImageTask.CreateImageTask(info.content_type, info.thumbnail_file_name, true);
            ImageLoader.LoadImage(_detailsViewModel.ImageTask);
        }

        void ToastMessage(string message)
        {
            VeldaRel.Common.Toaster.Toast(message);
        }

        void ShowCourseListLayout(bool visible)
        {
            CourseIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null loading argument leaves the waiting layout's inner state alone and changes only
        /// its visibility.
        /// </summary>
        void ShowCourseListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                CourseListWaiting.SetLayoutState(loading.Value);
            }
            CourseListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        void ShowDetailLayout(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        void ShowCourseDetailLayout(bool visible)
        {
            CourseDetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        void ShowCourseDetailWaiting(bool visible, bool? loading)
        {
            if (loading != null)
            {
                CourseDetailWaiting.SetLayoutState(loading.Value);
            }
            CourseDetailWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        void ShowPublishClassListLayout(bool visible)
        {
            PublishClassListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        void ShowPublishClassListWaiting(bool visible, bool? loading)
        {
            if (loading != null)
            {
                PublishClassListWaiting.SetLayoutState(loading.Value);
            }
            PublishClassListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 3 disables the whole control while Loading and re-enables it on Failed or Success.
        /// Step values other than 0 to 3 do nothing.
        /// </summary>
        void ShowLoadStateLayout(int step, LoadState state)
        {
            //0：表示左侧列表
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowCourseListLayout(false);
                        ShowCourseListWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowCourseListLayout(false);
                        ShowCourseListWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowCourseListLayout(true);
                        ShowCourseListWaiting(false);
                        break;
                }
            }
            //1：表示右侧详情
            else if (step == 1)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowCourseDetailLayout(false);
                        ShowCourseDetailWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowCourseDetailLayout(false);
                        ShowCourseDetailWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowCourseDetailLayout(true);
                        ShowCourseDetailWaiting(false, null);
                        break;
                }
            }
            //2：表示发布列表
            else if (step == 2)
            {
                // Any class-list state, failure included, leaves the detail section shown and its
                // waiting layout hidden.
                ShowCourseDetailLayout(true);
                ShowCourseDetailWaiting(false, null);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowPublishClassListLayout(false);
                        ShowPublishClassListWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowPublishClassListLayout(false);
                        ShowPublishClassListWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowPublishClassListLayout(true);
                        ShowPublishClassListWaiting(false, null);
                        break;
                }
            }
            else if (step == 3)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        IsEnabled = false;
                        break;
                    case LoadState.Failed:
                        IsEnabled = true;
                        break;
                    case LoadState.Success:
                        IsEnabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Retry for the list: hides the detail and reloads page one of the current source.
        /// </summary>
        void OnTryLoadCourseList()
        {
            ShowDetailLayout(false);
            if (_sourceType == CourseSourceType.Cloud)
            {
                FirstLoadCloudCourseList();
            }
            else
            {
                FirstLoadLocalCourseList();
            }
        }

        /// <summary>
        /// Guests have no cloud detail. Only the cloud source posts a request, after step 1 is set
        /// to Loading.
        /// </summary>
        void OnTryLoadCourseDetail()
        {
            if (_clientType == DradarelClientType.Guest) return;

            ShowLoadStateLayout(1, LoadState.Loading);
            if (_sourceType == CourseSourceType.Cloud)
            {
                PostNewGetCloudCourseDetailCommand(_detailsViewModel.Id);
            }
        }


        void OnTryLoadPublishClassList()
        {
            ShowLoadStateLayout(2, LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }


        #endregion

        #region 白板录制

        /// <summary>
        /// A non-blank keyword is cleared and the local filter applied again first. A new Dradarel
        /// course is created in the local manager, given the placeholder name, and recorded in new
        /// mode, not edit mode.
        /// </summary>
        void OnNewCourse(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_keyword))
            {
                ResetQuery();
                _localCourseListViewModel.Search(_keyword, (DradarelCourseContentType)_localQuery.DradarelType);
            }
            DradarelCourse dradarelCourse = App.LocalDradarelCourseManager().CreateCourse(null, DradarelCourseContentType.Dradarel);
            dradarelCourse.SetName("未命名");
            ShowWhiteboardRecorder();
            _whiteboardRecorder.StartRecord(dradarelCourse, false, null);
        }

        /// <summary>
        /// Teacher only. Picks a file, asks for confirmation, rejects files larger than
        /// SiteConst.MaxVideoFileLenth, then imports. A successful import that returns a course
        /// opens publishing as ImportVideo, with only the course and the placeholder name set.
        /// </summary>
        void OnImportVideo(object sender, RoutedEventArgs e)
        {
            if (_clientType != DradarelClientType.Teacher)
            {
                if (MessageBox.Show(Application.Current.MainWindow, "请先使用教师账号进行登录。\n确定要登录吗？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    App.ViewContainer().Replace(new LoginPage());
                }
                return;
            }

            string videoPath = FileFilterDialog.ImortVideo("导入视频", "视频文件|*.m3u8;*.asf;*.wmv;*.avi;*.flv;*.mkv;*.mov;*.mp4;*.3gp;*.mgp;*.ts;*.mpg;*.mpeg;");
            if (string.IsNullOrWhiteSpace(videoPath))
            {
                return;
            }

            if (MessageBoxResult.No == MessageBox.Show(Application.Current.MainWindow, "确定要导入\"" + videoPath + "\"视频文件吗？开始导入后将不能取消", "", MessageBoxButton.YesNo))
            {
                return;
            }

            // The size check reads the file length in bytes and runs after the confirmation
            // dialog.
            System.IO.FileInfo info = new System.IO.FileInfo(videoPath);
            if (info.Length > SiteConst.MaxVideoFileLenth)
            {
                MessageBox.Show(Application.Current.MainWindow, "导入失败：视频文件不能超过50MB。", "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ImportResult result = ImportVideoWindow.Import(videoPath);
            if (result.Suc)
            {
                if (result.DradarelCourse == null)
                {
                    ToastMessage("视频的WktCourse为null");
                    return;
                }

                var courseAboutPublishInfo = new CourseAboutPublishInfo
                {
                    Course = result.DradarelCourse,
                    CourseName = "未命名",
                };

                OnPublishCourse(_sourceType, IntoPublishType.ImportVideo, courseAboutPublishInfo, null);
            }
        }

        /// <summary>
        /// Creates a homework and registers it with the local manager. A null course or a non-zero
        /// Append result toasts and stops. The question editor then opens in new-homework mode, and
        /// its Complete leads to TestQuestionsControl_Complete, which starts publishing.
        /// </summary>
        void OnNewHomework(object sender, RoutedEventArgs e)
        {
            DradarelCourse dradarelCourse = App.LocalDradarelCourseManager().CreateCourse(null, DradarelCourseContentType.Homework);
            if (dradarelCourse == null)
            {
                ToastMessage("新建作业单失败。");
                return;
            }

            dradarelCourse.SetName("未命名作业单");

            if (App.LocalDradarelCourseManager().Append(dradarelCourse) != 0)
            {
                ToastMessage("新建作业单失败。");
                return;
            }

            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(ref dradarelCourse, _clientType, DradarelCourseContentType.Homework, true);
        }

        #endregion

        #region 云课件列表相关

        /// <summary>
        /// Cloud pages start at 1. First load and refresh both ask for page 1. The filters come
        /// from _query and _keyword, with the content type turned into the request value by
        /// FunConst.DradarelCourseTypeToEnum.
        /// </summary>
        void FirstLoadCloudCourseList()
        {
            CourseIncrementalViewer.Reset();
            ShowLoadStateLayout(0, LoadState.Loading);
            PostNewGetCloudCourseListCommand(HandleType.FirstLoad, 1, _onlineCourseListViewModel.OnePageSize,
                _keyword, _query.StageId, _query.GradeId, _query.SubjectId,
                FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        void RefreshLoadCloudCourseList()
        {
            PostNewGetCloudCourseListCommand(HandleType.Refresh, 1, _onlineCourseListViewModel.OnePageSize,
                _keyword, _query.StageId, _query.GradeId, _query.SubjectId,
                FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        void IncreaseLoadCloudCourseList()
        {
            // Asks for the page after PageIndex, so with PageIndex 2 the request is for page 3.
            PostNewGetCloudCourseListCommand(HandleType.IncreaseLoad, _onlineCourseListViewModel.PageIndex + 1, _onlineCourseListViewModel.OnePageSize,
                _keyword, _query.StageId, _query.GradeId, _query.SubjectId,
                FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        /// <summary>
        /// HandleType travels with the command, so the shared result handler knows whether to
        /// replace the list or append to it.
        /// </summary>
        private void PostNewGetCloudCourseListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int stageId, int gradeId, int subjectId, int courseTypes)
        {
            CommandOfGetCloudCourseList get = new CommandOfGetCloudCourseList
            {
                HandleType = type,
                DeliveryParam = new CloudCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = App.UserConfigInfos().Id,
                    KeyWord = keyword,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    CourseTypes = courseTypes
                }
            };
            get.NotifyResult += CloudCourseList_NotifyResult;
            BusinessCommandManager.Start(get);
        }

        /// <summary>
        /// The viewer is told the raw result first. On failure, only a first load switches the list
        /// to its failed layout, while refresh and increase failures just toast. On success,
        /// FirstLoad and Refresh clear the model before adding, and IncreaseLoad appends. An empty
        /// first page toasts and leaves the list empty.
        /// </summary>
        void CloudCourseList_NotifyResult(Command cmd)
        {
            CourseIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            PagedList<CloudCourseListItemModel> pageInfo = (PagedList<CloudCourseListItemModel>)cmd.Model;
            IList<CloudCourseListItemModel> items = pageInfo.Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(0, LoadState.Success);
                    _onlineCourseListViewModel.Reset();
                    if (items == null || items.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        return;
                    }
                    _onlineCourseListViewModel.AddCourseList(items, CourseTemplateType.Cloud);
                    break;
                case HandleType.Refresh:
                    _onlineCourseListViewModel.Reset();
                    _onlineCourseListViewModel.AddCourseList(items, CourseTemplateType.Cloud);
                    break;
                case HandleType.IncreaseLoad:
                    _onlineCourseListViewModel.AddCourseList(items, CourseTemplateType.Cloud);
                    break;
            }
        }

        /// <summary>
        /// Deletes all given ids for the current teacher in a single request.
        /// </summary>
        private void PostNewDeleteCloudCourseCommand(IList<int> courseIdList)
        {
            CommandOfDeleteCloudCourse deleteCourse = new CommandOfDeleteCloudCourse()
            {
                DeliveryParam = new DeleteCloudCourseParams
                {
                    CourseIdList = courseIdList,
                    TeacherId = App.UserConfigInfos().Id
                }
            };
            deleteCourse.NotifyResult += DeleteCloudCourse_NotifyResult;
            BusinessCommandManager.Start(deleteCourse);
        }

        /// <summary>
        /// Selection and single mode are reset in both outcomes. On success the control is
        /// re-enabled, the detail is hidden and cloud page one is reloaded.
        /// </summary>
        void DeleteCloudCourse_NotifyResult(Command cmd)
        {
            ClearCourseListSelected();
            ChangeCourseListBoxSelectionMode(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(3, LoadState.Failed);
                return;
            }
            ShowLoadStateLayout(3, LoadState.Success);
            ShowDetailLayout(false);
            FirstLoadCloudCourseList();
        }

        #endregion

        /// <summary>
        /// Related-info plays go through the same video-or-player switch as list plays.
        /// </summary>
        void RelevantInfoControl_OnPlayCourse(CoursePlayInfo info)
        {
            OnPlayCourse(info);
        }

        void RelevantInfoControl_OnRelatedInfoCountChanged(int count)
        {
            UpdateRelatedInfoCount(count);
        }

        #region 查询与关键字
        /// <summary>
        /// The query window opens with the current filter. Only a confirmed result replaces the
        /// query and reloads page one, and the keyword is kept.
        /// </summary>
        void OnQuery(object sender, RoutedEventArgs e)
        {
            if (_sourceType == CourseSourceType.Cloud)
            {
                var result = CloudCourseQueryWindow.Show(Application.Current.MainWindow, _query.StageId, _query.GradeId, _query.SubjectId, (DradarelCourseContentType)_query.DradarelType);
                if (result.Suc)
                {
                    _query = result;
                    FirstLoadCloudCourseList();
                }
            }
            else
            {
                var result = LocalCourseQueryWindow.Show(Application.Current.MainWindow, (DradarelCourseContentType)_localQuery.DradarelType);
                if (result.Suc)
                {
                    _localQuery = result;
                    FirstLoadLocalCourseList();
                }
            }
        }

        /// <summary>
        /// Returning from the question factory always lands on the local list. For teachers
        /// SelectChanged already loads it and the final call loads it once more. For guests
        /// SelectChanged returns early, so only the final load runs.
        /// </summary>
        private void QuestionFactoryControl_OnGotoCourseView()
        {
            ResetQuery();
            SelectChanged(false);
            CourseViewGrid.Visibility = Visibility.Visible;
            QuestionFactoryControl.Visibility = Visibility.Collapsed;
            LocalCourseButton.IsChecked = true;
            FirstLoadLocalCourseList();
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        /// <summary>
        /// The keyword is trimmed, the list is put into Loading, and page one of the current source
        /// is loaded.
        /// </summary>
        private void ToSearch()
        {
            _keyword = KeywordTextBox.Text.Trim();
            ShowLoadStateLayout(0, LoadState.Loading);
            if (_sourceType == CourseSourceType.Local)
            {
                FirstLoadLocalCourseList();
            }
            else
            {
                FirstLoadCloudCourseList();
            }
        }
        #endregion

        #region 设置课件科目

        /// <summary>
        /// The picker opens with the detail's category. On confirm the detail shows the choice, a
        /// local course (non-null DradarelCourse) saves it into its info and refreshes its list
        /// entry, and the choice is stored as the teacher's last category in both cases.
        /// </summary>
        void OnFilterCourseAttribute(object sender, RoutedEventArgs e)
        {
            var category = CategorySelectionWindow.Show(Application.Current.MainWindow, _detailsViewModel.StageId, _detailsViewModel.GradeId, _detailsViewModel.SubjectId);
            if (category.Suc)
            {
                //更新界面显示内容
                _detailsViewModel.StageId = category.StageId;
                _detailsViewModel.StageName = category.StageName;
                _detailsViewModel.GradeId = category.GradeId;
                _detailsViewModel.GradeName = category.GradeName;
                _detailsViewModel.SubjectId = category.SubjectId;
                _detailsViewModel.SubjectName = category.SubjectName;
                _detailsViewModel.CategoryName = category.StageName + category.GradeName + category.SubjectName;

                //如果是本地课件，选择后立即修改课件信息
                if (_detailsViewModel.DradarelCourse != null)
                {
                    DradarelCourseInfo info = _detailsViewModel.DradarelCourse.CourseInfo();
                    info.subject_type = category.SubjectId;
                    info.subject_name = category.SubjectName;
                    info.grade = category.GradeId;
                    info.grade_name = category.GradeName;
                    info.study_stage = category.StageId;
                    info.study_stage_name = category.StageName;
                    _detailsViewModel.DradarelCourse.SetCourseInfo(info);
                    _detailsViewModel.DradarelCourse.SaveCourseInfo();
                    UpdateLocalCourseShowInfo();
                }

                SaveTeacherCategory(category.StageId, category.GradeId, category.SubjectId);
            }

        }

        /// <summary>
        /// Writes the three ids into the user config and persists them through
        /// SaveTeacherLastCategory.
        /// </summary>
        private void SaveTeacherCategory(int stageId, int gradeId, int subjectId)
        {
            App.UserConfigInfos().StageId = stageId;
            App.UserConfigInfos().GradeId = gradeId;
            App.UserConfigInfos().SubjectId = subjectId;
            App.UserConfigInfos().SaveTeacherLastCategory();
        }
        #endregion

        #region 标签

        /// <summary>
        /// First takes every tag shown out of delete mode, then opens tag selection with the
        /// course's current tag. On confirm the detail shows the result, or NullTagStr when it is
        /// blank, the course saves the raw result, and the list entry is updated.
        /// </summary>
        private void AddTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            var tagItems = _detailsViewModel.TagItems;
            foreach (var item in tagItems)
            {
                item.CanDelete = false;
            }
            string tag = _detailsViewModel.DradarelCourse.Tag();
            TagResult result = TagSelectWindow.Show(tag, _clientType);
            if (!result.Suc)
            {
                return;
            }
            _detailsViewModel.SetTag(string.IsNullOrWhiteSpace(result.Tag) ? SiteConst.NullTagStr : result.Tag);
            _detailsViewModel.DradarelCourse.SaveTag(result.Tag);
            UpdateLocalCourseShowInfo();
        }

        /// <summary>
        /// Does nothing for cloud courses or untagged courses. Otherwise each tag's delete mode is
        /// toggled, so a second click turns it off again.
        /// </summary>
        private void DeleteTagButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_detailsViewModel.IsCloudCourse) return;
            DradarelCourseInfo info = _detailsViewModel.DradarelCourse.CourseInfo();
            string tag = info.tag;
            if (string.IsNullOrWhiteSpace(tag))
                return;
            var tagItems = _detailsViewModel.TagItems;
            foreach (var item in tagItems)
            {
                item.CanDelete = !item.CanDelete;
            }
        }

        /// <summary>
        /// Outside delete mode, a click only toasts the tag text. In delete mode the tag is
        /// removed, the remaining tags are joined by FunConst.TagListToString, and the result is
        /// saved and pushed to the list entry.
        /// </summary>
        void OnDeleteTag(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            var tagModel = button.Tag as CourseTag;
            if (tagModel == null)
            {
                return;
            }
            if (!tagModel.CanDelete)
            {
                ToastMessage(tagModel.Tag);
                return;
            }
            _detailsViewModel.TagItems.Remove(tagModel);

            var tags = _detailsViewModel.TagItems.Select(t => t.Tag).ToList();
            var tag = FunConst.TagListToString(tags);
            _detailsViewModel.DradarelCourse.SaveTag(tag);
            UpdateLocalCourseShowInfo();
        }

        #endregion

        #region 课件名称
        /// <summary>
        /// Blank names, and names longer than SiteConst.MaxCourseNameCount characters, are refused
        /// while the editor stays open. Count() counts UTF-16 characters. A valid name switches
        /// back to display mode, is saved to the course, and updates the list entry.
        /// </summary>
        private void OnCompleteName(object sender, RoutedEventArgs e)
        {
            string name = NameKeyboardTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                ToastMessage("课件名称不能为空.");
                return;
            }
            if (name.Count() > SiteConst.MaxCourseNameCount)
            {
                ToastMessage("课件名称字数不符合要求.");
                return;
            }
            ModifyNameButton.Visibility = Visibility.Visible;
            CompleteNameButton.Visibility = Visibility.Collapsed;
            NameKeyboardTextBox.Visibility = Visibility.Collapsed;
            NameTextBlock.Visibility = Visibility.Visible;
            _detailsViewModel.Name = name;
            _detailsViewModel.DradarelCourse.SaveCourseName(_detailsViewModel.Name);
            UpdateLocalCourseShowInfo();
        }

        /// <summary>
        /// Reads the saved info back, so the detail time and the list entry show what was stored. A
        /// blank tag resets the detail tag to NullTagStr. Only the first list entry with the detail
        /// guid is updated, because the loop breaks after it.
        /// </summary>
        private void UpdateLocalCourseShowInfo()
        {
            DradarelCourseInfo info = _detailsViewModel.DradarelCourse.CourseInfo();
            _detailsViewModel.CreateTime = "最近修改时间：" + info.last_modify_time;
            if (string.IsNullOrWhiteSpace(info.tag))
            {
                _detailsViewModel.SetTag(SiteConst.NullTagStr);
            }
            foreach (var item in _localCourseListViewModel.Items.Where(t => t.Guid == _detailsViewModel.Guid))
            {
                item.Name = _detailsViewModel.Name;
                item.PublishTime = info.last_modify_time;
                item.Tag = info.tag;
                break;
            }
        }

        /// <summary>
        /// Switches to edit mode with the text box holding the current name.
        /// </summary>
        private void OnModifyName(object sender, RoutedEventArgs e)
        {
            ModifyNameButton.Visibility = Visibility.Collapsed;
            CompleteNameButton.Visibility = Visibility.Visible;
            NameKeyboardTextBox.Visibility = Visibility.Visible;
            NameKeyboardTextBox.Text = _detailsViewModel.Name;
            NameTextBlock.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region 白板录制

        /// <summary>
        /// Created on first use, with four events wired once, and added to the view container.
        /// Callers use _whiteboardRecorder right after this.
        /// </summary>
        void ShowWhiteboardRecorder()
        {
            if (_whiteboardRecorder == null)
            {
                _whiteboardRecorder = new WhiteboardRecorder();
                _whiteboardRecorder.IsVisibleChanged += WhiteboardRecorder_OnIsVisibleChanged;
                _whiteboardRecorder.SaveCourse += WhiteboardRecorder_OnSaveCourse;
                _whiteboardRecorder.AddQuestion += WhiteboardRecorder_OnAddQuestion;
                _whiteboardRecorder.PreviewCourse += WhiteboardRecorder_OnPreviewCourse;
                App.ViewContainer().Add(_whiteboardRecorder);
            }
        }

        void HideWhiteboardRecorder()
        {
            if (_whiteboardRecorder != null)
            {
                App.ViewContainer().Remove(_whiteboardRecorder);
                _whiteboardRecorder.IsVisibleChanged -= WhiteboardRecorder_OnIsVisibleChanged;
                _whiteboardRecorder.SaveCourse -= WhiteboardRecorder_OnSaveCourse;
                _whiteboardRecorder.AddQuestion -= WhiteboardRecorder_OnAddQuestion;
                _whiteboardRecorder.PreviewCourse -= WhiteboardRecorder_OnPreviewCourse;
                _whiteboardRecorder = null;
            }
        }

        void WhiteboardRecorder_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Saving from the recorder opens the publish control for the local course and hands over
        /// the live recorder and the class list, so publishing can finish or resume recording.
        /// </summary>
        void WhiteboardRecorder_OnSaveCourse(ref DradarelRecorder recorder, DradarelCourse course, bool isEdit, ref ObservableCollection<PublishClassInfos> classList)
        {
            ShowPublishCourseControl();
            _publishCourseControl.SetTeacherPublish(_clientType == DradarelClientType.Teacher, true);
            DradarelCourseInfo info = course.CourseInfo();
            CourseAboutPublishInfo publishInfo = new CourseAboutPublishInfo
            {
                Course = course,
                CourseName = info.name,
                SubjectId = info.subject_type,
                SubjectName = info.subject_name,
                Guid = info.guid,
                StageId = info.study_stage,
                StageName = info.study_stage_name,
                GradeId = info.grade,
                GradeName = info.grade_name,
                Tag = info.tag
            };

            // isEdit picks EditDradarel over Record. PublishCourseControl_OnComplete uses that type to
            // decide whether the recorder is resumed.
            _publishCourseControl.Config(CourseSourceType.Local, recorder, isEdit ? IntoPublishType.EditDradarel : IntoPublishType.Record, publishInfo, classList);
        }

        /// <summary>
        /// Questions for the course being recorded, as Dradarel content and not as a new homework.
        /// </summary>
        void WhiteboardRecorder_OnAddQuestion(ref DradarelCourse dradarelCourse)
        {
            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(ref dradarelCourse, _clientType, DradarelCourseContentType.Dradarel, false);
        }

        /// <summary>
        /// Preview plays the recorded course locally, in preview mode and without a watch log.
        /// PlayerViewer_OnFinishRecord and PlayerViewer_OnContinueRecord then hand control back to
        /// the recorder.
        /// </summary>
        void WhiteboardRecorder_OnPreviewCourse(DradarelCourse course)
        {
            DradarelCourseInfo info = course.CourseInfo();
            CoursePlayInfo coursePlayInfo = new CoursePlayInfo
            {
                PlayType = PlayType.Local,
                ContentType = DradarelCourseContentType.Dradarel,
                Name = info.name,
                Course = course,
                NeedWatchLog = false,
            };
            ShowPlayerViewer(true, false, false);
            _playerViewer.OpenCourse(_clientType, coursePlayInfo);
        }

        /// <summary>
        /// The mode is set on every call, so a reused viewer switches between preview and normal
        /// play.
        /// </summary>
        void ShowPlayerViewer(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            if (_playerViewer == null)
            {
                _playerViewer = new PlayerViewer();
                _playerViewer.FinishRecord += PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord += PlayerViewer_OnContinueRecord;
                _playerViewer.Goback += PlayerViewer_OnGoback;
                App.ViewContainer().Add(_playerViewer);
            }
            _playerViewer.SetPlayerMode(isPreview, canHasQuestion, isRelevantCourse);
        }

        /// <summary>
        /// The player is removed before the recorder finishes, so the recorder is what remains on
        /// screen.
        /// </summary>
        void PlayerViewer_OnFinishRecord()
        {
            RemovePlayer();
            _whiteboardRecorder.FinishRecord();
        }

        /// <summary>
        /// The player's time value is passed to the recorder, which continues recording from there.
        /// </summary>
        void PlayerViewer_OnContinueRecord(int time)
        {
            RemovePlayer();
            _whiteboardRecorder.ContinueRecord(time);
        }

        void PlayerViewer_OnGoback(int courseId, bool isWacthLog)
        {
            RemovePlayer();
        }

        void RemovePlayer()
        {
            if (_playerViewer != null)
            {
                App.ViewContainer().Remove(_playerViewer);
                _playerViewer.FinishRecord -= PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord -= PlayerViewer_OnContinueRecord;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }
        #endregion

        /// <summary>
        /// Created on first use with only Goback wired. Its handler unhooks, removes and clears the
        /// viewer, so the next video play builds a new one.
        /// </summary>
        void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = new BaiduVideoPlayerViewer();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
                App.ViewContainer().Add(_baiduVideoPlayerViewer);
            }
        }

        void _baiduVideoPlayerViewer_Goback(int courseId, bool isWacthLog)
        {
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            App.ViewContainer().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        //另关联内容不能响应触屏键盘更换
        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Marking the stylus press as handled stops it travelling further up the visual tree.
            e.Handled = true;
        }

    }
}
